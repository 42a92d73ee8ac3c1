/*
 * Detects running meetings or calls by polling top-level windows every two seconds and mapping
 * their class names to a status label. While a label is found, the host's availability is set to
 * InMeeting, and it returns to the prior availability once the label is gone. ActionMap holds, per
 * window class, a check that returns a label or null; OnTimerElapsed takes the first visible
 * window that yields a label and acts only when the label differs from the previous tick. Each
 * change goes to the host and then to SmartBusyLogic, whose settings Load copies from the
 * configuration and which decides whether the timer runs at all.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using UC.AddinHost;
using UC.AddinHost.Misc;
using UC.Common;
using UC.Common.Addin;
using UC.Common.Analytics;
using UC.Common.Extensions;
using UC.Common.Logging;
using UC.Common.Windows.Native;
using UC.Addins.Windows.Controls;

namespace UC.Addins.Windows
{
  [AddinDescription("MeetingDetectionAddin", Description = "Meeting detection")]
  public class MeetingDetectionAddin : AddinBase
  {
    /// <summary>
    /// Keys are window class names compared case-insensitively. Each function returns a label built
    /// from MeetingFmt or CallFmt, or null when the window does not show an active session; some
    /// entries also require a given window title or particular child windows. An entry that returns
    /// null behaves the same as a class missing from the map.
    /// </summary>
    private static readonly Dictionary<string, Func<Window, string>> ActionMap = new Dictionary<string, Func<Window, string>>(StringComparer.OrdinalIgnoreCase)
    {
      {
        "QWIDGET",
        (w => !w.GetText().ToSafeString().Equals("Mikogo", StringComparison.OrdinalIgnoreCase) ? null : MeetingFmt.FormatWith("Mikogo"))
      },
      {
        "LYNCCONVERSATIONWINDOWCLASS",
        (w => CallFmt.FormatWith("Lync"))
      },
      {
        "TV_CONTROLWIN",
        (w =>
        {
          Window window = w.FindWindowEx(null, "TVWidget");
          if (window == null)
            return null;
          // Needs two child windows of this class: the second search starts after the first match,
          // so a single child yields null.
          return w.FindWindowEx(window, "TVWidget") == null ? null : MeetingFmt.FormatWith("TeamViewer");
        })
      },
      {
        "TV_CCLIENTWINDOWCLASS",
        (w => null)
      },
      {
        "TSKMAINFORM",
        (w =>
        {
          Window after = null;
          // Walks each child of the conversation class in turn, passing the previous match as the
          // start point, and reports a meeting on the first one that contains the live panel.
          while ((after = w.FindWindowEx(after, "TConversationForm")) != null)
          {
            if (after.FindWindowEx(null, "TLiveConversationPanel") != null)
              return MeetingFmt.FormatWith("Skype");
          }
          return null;
        })
      },
      {
        "ZPCONTENTVIEWWNDCLASS",
        (w => MeetingFmt.FormatWith("Zoom"))
      },
      {
        "CPFWMAINFRAME",
        (w => MeetingFmt.FormatWith("WebEx"))
      },
      {
        "G2WTALKERS",
        (w => MeetingFmt.FormatWith("GotoMeeting"))
      },
      {
        "G2WATTENDEEVIEWER",
        (w => MeetingFmt.FormatWith("GotoMeeting"))
      },
      {
        "G2WSSCONTROLS",
        (w => MeetingFmt.FormatWith("GotoMeeting"))
      },
      {
        "G2WHEADPANE",
        (w => MeetingFmt.FormatWith("GotoWebinar"))
      },
      {
        "CHROME_WIDGETWIN_1",
        (w => !w.GetText().ToSafeString().Equals("Google+ Hangouts", StringComparison.OrdinalIgnoreCase) ? null : MeetingFmt.FormatWith("Google+ Hangouts"))
      },
      {
        "QT5QWINDOWTOOLSAVEBITS",
        (w => !w.GetText().ToSafeString().Equals("NPDialog", StringComparison.OrdinalIgnoreCase) ? null : MeetingFmt.FormatWith("Join.me"))
      },
      {
        "QTOOL",
        (w => MeetingFmt.FormatWith("Join.me"))
      }
    };
    private readonly IAddinHost _addinHost;
    private const string AddinDescription = "Meeting detection";
    /// <summary>
    /// FormatWith("X") gives X - "Meeting"; CallFmt works the same way with "Call".
    /// </summary>
    private const string MeetingFmt = "{0} - \"Meeting\"";
    private const string CallFmt = "{0} - \"Call\"";
    /// <summary>
    /// Repeats every two seconds once started; it is started only from Load and stopped in Unload.
    /// </summary>
    private readonly Timer _timer = new Timer()
    {
      Interval = 2000.0,
      AutoReset = true
    };
    private readonly SmartBusyLogic _smartBusyLogic;
    private string _prevState;
    private Availability _availabilityBeforeMeeting = Availability.Available;

    public MeetingDetectionAddin(IAddinHost addinHost)
      : base("MeetingDetectionAddin", AddinDescription)
    {
      this._addinHost = addinHost;
      // Subscribed once here rather than in Load, so reloading does not add duplicate handlers.
      this._timer.Elapsed += new ElapsedEventHandler(this.OnTimerElapsed);
      this._smartBusyLogic = new SmartBusyLogic(this._addinHost);
    }

    public override Task Load(string cfg)
    {
      Logger.Trace("cfg: " + cfg);
      // Cleared so the first tick after a load compares against no session; if no session is
      // found, that tick changes nothing.
      this._prevState = null;
      Analyst.Current.TrackEvent("Addin.MeetingDetection");
      if (cfg.IsNullOrEmpty())
        return Task.CompletedTask;
      MeetingDetectionAddin.Configuration configuration = cfg.DeserializeFromJson<MeetingDetectionAddin.Configuration>();
      this._smartBusyLogic.WhenOnMeeting = configuration.WhenAMeetingIsInProgress;
      this._smartBusyLogic.Destination = configuration.Destination;
      // The timer runs only when SmartBusyLogic is enabled and valid. Otherwise, if it was busy
      // before, Disable runs on a background task so Load returns at once. An empty configuration
      // returns earlier and leaves the timer stopped.
      if (this._smartBusyLogic.IsEnabled && this._smartBusyLogic.IsValid)
        this._timer.Start();
      else if (this._smartBusyLogic.WasBusy)
        Task.Run(() => this._smartBusyLogic.Disable());
      return Task.CompletedTask;
    }

    public override IAddinConfigControl CreateConfigControl()
    {
      return new MeetingDetectionConfigControl();
    }

    public override Task Unload()
    {
      this._timer.Stop();
      Logger.Trace();
      return Task.CompletedTask;
    }

    private void OnTimerElapsed(object sender, ElapsedEventArgs e)
    {
      Stopwatch stopwatch = Stopwatch.StartNew();
      List<Window> windows = Window.EnumWindows();
      Logger.Trace(string.Format("Got {0} windows, took: {1} milliseconds", windows.Count, stopwatch.ElapsedMilliseconds));
      // Windows are checked in the order EnumWindows returns them, and classes missing from the
      // map give null. The first non-null label wins, so with two sessions open only one label is
      // reported.
      string state = windows.Where(w => w.IsVisible()).Select(window => ActionMap.GetValueOrDefault(window.GetClassName(), null)?.Invoke(window)).FirstOrDefault(f => f != null);
      // Acts only on changes: the same label, or null twice in a row, returns without touching
      // availability.
      if (this._prevState == state)
        return;
      Logger.Trace("New state: " + state + " (old state: " + this._prevState + ")");
      this._prevState = state;
      Availability availability = this._addinHost.Availability.Availability;
      // Any non-empty label sets InMeeting, and none sets the last availability read that was not
      // InMeeting (Available at first), so a status the user chose is kept.
      if (availability != Availability.InMeeting)
        this._availabilityBeforeMeeting = availability;
      Availability av = !string.IsNullOrEmpty(this._prevState) ? Availability.InMeeting : this._availabilityBeforeMeeting;
      // The host change and the SmartBusyLogic update run in that order on a background task, so
      // the timer thread does not wait for either.
      Task.Run(async () =>
      {
        await this._addinHost.ChangeAvailability(av);
        await this._smartBusyLogic.Update(av);
      });
    }

    [Serializable]
    public class Configuration
    {
      public bool WhenAMeetingIsInProgress { get; set; }

      public string Destination { get; set; }
    }
  }
}
