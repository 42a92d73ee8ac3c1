/*
 * Switches the user's availability on the add-in host according to input idle time and session
 * locking. A one-second, non-repeating timer polls the time since the last input and flips between
 * active and Inactive when idle time crosses the configured timeout. The timer restarts itself
 * after each tick under _timerLock, so ticks never overlap, and Unload stops further ticks by
 * clearing the field. Session lock and unlock events separately set the configured lock
 * availability or Available.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Timers;
using Microsoft.Win32;
using Newtonsoft.Json;
using UC.AddinHost;
using UC.Common;
using UC.Common.Addin;
using UC.Common.Analytics;
using UC.Common.Extensions;
using UC.Common.Logging;
using UC.Common.Windows.Native;
using UC.Addins.Windows.Controls;

namespace UC.Addins.Windows
{
  [AddinDescription("InactivityAddin", Description = "Inactivity addin", Author = "Sample Author")]
  public class InactivityAddin : AddinBase
  {
    private readonly IAddinHost _addinHost;
    private const string AddinDescription = "Inactivity addin";
    private const string AddinId = "InactivityAddin";
    private Timer _timer;
    private readonly object _timerLock = new object();
    private InactivityAddin.InactivityConfiguration _loadedConfiguration;
    /// <summary>
    /// True while the user counts as active; starting true means the first tick changes nothing
    /// until idle time reaches the timeout.
    /// </summary>
    private bool _currentState = true;
    /// <summary>
    /// Availability restored when activity resumes; replaced by the value the host returns from the
    /// switch to Inactive.
    /// </summary>
    private Availability _activeAvailability = Availability.Available;

    public InactivityAddin(IAddinHost addinHost)
      : base(AddinId, AddinDescription)
    {
      this._addinHost = addinHost;
    }

    private async void OnTimerElapsed(object sender, ElapsedEventArgs e)
    {
      try
      {
        TimeSpan? inactiveTime = InactivityAddin.GetInactiveTime();
        // The < binds tighter than !=, so the state changes only when "idle below timeout" differs
        // from _currentState. With the default 600 s, an active user idle for 601 s gives false !=
        // true and flips to inactive; idle 2 s later gives true != false and flips back. A null
        // idle time changes nothing.
        if (inactiveTime.HasValue && inactiveTime.Value.TotalSeconds < this._loadedConfiguration.TimeoutSeconds != this._currentState)
        {
          this._currentState = !this._currentState;
          Availability availability = await this._addinHost.ChangeAvailability(this._currentState ? this._activeAvailability : Availability.Inactive);
          if (!this._currentState)
            this._activeAvailability = availability;
        }
      }
      finally
      {
        // Because the timer does not repeat, it is restarted here even when the change throws;
        // once Unload has cleared the field, no restart happens.
        lock (this._timerLock)
          this._timer?.Start();
      }
    }

    public override Task Load(string cfg)
    {
      Logger.Trace("cfg: " + cfg);
      this._loadedConfiguration = cfg.IsNullOrEmpty() ? new InactivityAddin.InactivityConfiguration() : JsonConvert.DeserializeObject<InactivityAddin.InactivityConfiguration>(cfg);
      Analyst.Current.TrackEvent("Addin.Inactivity");
      lock (this._timerLock)
      {
        this._timer = new Timer();
        this._timer.Interval = 1000.0;
        this._timer.AutoReset = false;
        this._timer.Elapsed += new ElapsedEventHandler(this.OnTimerElapsed);
        this._timer.Start();
      }
      SystemEvents.SessionSwitch += new SessionSwitchEventHandler(this.OnSessionSwitch);
      return Task.CompletedTask;
    }

    public override Task Unload()
    {
      Logger.Trace();
      lock (this._timerLock)
      {
        Timer timer = this._timer;
        if (timer != null)
          timer.Stop();
        this._timer = (Timer) null;
      }
      SystemEvents.SessionSwitch -= new SessionSwitchEventHandler(this.OnSessionSwitch);
      return Task.CompletedTask;
    }

    public override IAddinConfigControl CreateConfigControl()
    {
      return new InactivityConfigControl(this);
    }

    public static TimeSpan? GetInactiveTime()
    {
      LASTINPUTINFO lpInfo = new LASTINPUTINFO();
      lpInfo.cbSize = (uint) Marshal.SizeOf<LASTINPUTINFO>(lpInfo);
      // Both values are millisecond tick counters, and the unchecked uint subtraction stays
      // correct across wraparound: a tick count of 100 and dwTime of 4294967000 give 396 ms.
      // Returns null when GetLastInputInfo fails.
      return User32.GetLastInputInfo(ref lpInfo) ? new TimeSpan?(TimeSpan.FromMilliseconds((double) unchecked((uint) Environment.TickCount - lpInfo.dwTime))) : new TimeSpan?();
    }

    private void OnSessionSwitch(object sender, SessionSwitchEventArgs e)
    {
      // Locking applies the configured availability unless it is Unknown; unlocking always sets
      // Available. The returned tasks are not awaited.
      if (e.Reason == SessionSwitchReason.SessionLock && this._loadedConfiguration.UserAvailability != Availability.Unknown)
        this._addinHost.ChangeAvailability(this._loadedConfiguration.UserAvailability);
      else if (e.Reason == SessionSwitchReason.SessionUnlock)
        this._addinHost.ChangeAvailability(Availability.Available);
    }

    public class InactivityConfiguration
    {
      /// <summary>
      /// These defaults apply when the configuration is empty or a property is missing from the
      /// JSON: Busy on lock and a 600-second timeout.
      /// </summary>
      public Availability UserAvailability { get; set; } = Availability.Busy;

      public int TimeoutSeconds { get; set; } = 600;
    }
  }
}
