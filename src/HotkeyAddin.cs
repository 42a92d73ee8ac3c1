/*
 * Watches global key presses and turns three configured key combinations into telephony actions on
 * the add-in host: placing a call to text taken via the clipboard, answering a ringing call, and
 * hanging up the first call. Load reads the three key definitions from JSON, then creates the
 * keyboard hook on the UI context and subscribes OnKeyDown; Unload detaches and disposes it on the
 * UI context as well. OnKeyDown matches each key press against the definitions and passes the
 * matching action to DoActionAsync, which runs it on the UI context.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Forms;
using Newtonsoft.Json;
using UC.AddinHost;
using UC.Common;
using UC.Common.Addin;
using UC.Common.Analytics;
using UC.Common.Extensions;
using UC.Common.Logging;
using UC.Common.Platform;
using UC.Common.Utils;
using UC.Common.Windows.Misc;
using UC.Common.Windows.Native;
using UC.Common.Windows.Native.Hooks;
using UC.Addins.Windows.Controls;

namespace UC.Addins.Windows
{
  [AddinDescription("HotkeyAddin", Description = "Hot keys")]
  public class HotkeyAddin : AddinBase
  {
    private readonly IAddinHost _addinHost;
    private const string AddinDescription = "Hot keys";
    /// <summary>
    /// Created only in Load when a configuration is given, and disposed in Unload; both steps run
    /// through UiContext.Execute.
    /// </summary>
    private KeyboardHook _keyboardHook;
    /// <summary>
    /// Set by Hotkey.Find from the configuration in Load; OnKeyDown checks the three hotkeys in the
    /// order make call, answer, hang up.
    /// </summary>
    private Hotkey _makeCallHotkey;
    private Hotkey _answerHotkey;
    private Hotkey _hangupHotkey;

    public HotkeyAddin(IAddinHost addinHost)
      : base("HotkeyAddin", AddinDescription)
    {
      this._addinHost = addinHost;
    }

    public override Task Load(string cfg)
    {
      // With no configuration the hook is never created, so OnKeyDown never runs and the unset
      // hotkey fields are never read.
      if (cfg.IsNullOrEmpty())
        return Task.CompletedTask;
      Configuration configuration = JsonConvert.DeserializeObject<Configuration>(cfg);
      this._makeCallHotkey = Hotkey.Find(configuration.MakeCallHotkey);
      this._answerHotkey = Hotkey.Find(configuration.AnswerHotkey);
      this._hangupHotkey = Hotkey.Find(configuration.HangupHotkey);
      // Reports, for each of the three actions, whether its hotkey has a non-empty key id, as the
      // strings "True" or "False".
      Analyst.Current.TrackEvent("Addin.Hotkeys", DictionaryUtils.CreateStringDictionary().AddInline("MakeCall", (!this._makeCallHotkey.KeyId.IsNullOrEmpty()).ToString()).AddInline("Answer", (!this._answerHotkey.KeyId.IsNullOrEmpty()).ToString()).AddInline("Hangup", (!this._hangupHotkey.KeyId.IsNullOrEmpty()).ToString()));
      UiContext.Execute(() =>
      {
        this._keyboardHook = new KeyboardHook();
        this._keyboardHook.KeyDown += this.OnKeyDown;
      });
      return Task.CompletedTask;
    }

    public override Task Unload()
    {
      UiContext.Execute(() =>
      {
        if (this._keyboardHook == null)
          return;
        this._keyboardHook.KeyDown -= this.OnKeyDown;
        this._keyboardHook.Dispose();
      });
      return Task.CompletedTask;
    }

    public override IAddinConfigControl CreateConfigControl()
    {
      return new HotkeyConfigControl(this);
    }

    /// <summary>
    /// Runs the action on the UI context without blocking the hook callback. The handler is
    /// detached while the action runs and attached again afterwards, so keystrokes the action
    /// itself produces do not re-trigger a hotkey.
    /// </summary>
    private void DoActionAsync(Action action)
    {
      UiContext.ExecuteUiNonblockingAsync(() =>
      {
        this._keyboardHook.KeyDown -= new EventHandler<KeyboardHook.KeyDownEventArgs>(this.OnKeyDown);
        try
        {
          action();
        }
        finally
        {
          this._keyboardHook.KeyDown += new EventHandler<KeyboardHook.KeyDownEventArgs>(this.OnKeyDown);
        }
        return Task.FromResult<bool>(true);
      });
    }

    private void OnKeyDown(object sender, KeyboardHook.KeyDownEventArgs e)
    {
      // Modifier state is read when the callback runs, and only Shift and Control are passed to
      // IsPressed; Alt takes no part in matching.
      bool shift = (Control.ModifierKeys & Keys.Shift) == Keys.Shift;
      bool control = (Control.ModifierKeys & Keys.Control) == Keys.Control;
      string keyId = e.Key.ToString();
      // The event is marked handled up front and cleared at the end only when none of the three
      // hotkeys matched; the first match wins, so one key press triggers at most one action.
      e.Handled = true;
      if (this._makeCallHotkey.IsPressed(control, shift, keyId))
      {
        this.DoActionAsync(new Action(this.OnMakeCall));
      }
      else
      {
        if (this._answerHotkey.IsPressed(control, shift, keyId))
        {
          this.DoActionAsync(new Action(this.OnAnswer));
          return;
        }
        if (this._hangupHotkey.IsPressed(control, shift, keyId))
        {
          this.DoActionAsync(new Action(this.OnHangup));
          return;
        }
        e.Handled = false;
      }
    }

    private void OnHangup()
    {
      Logger.Trace();
      this._addinHost.HangupFirstCall();
    }

    private void OnAnswer()
    {
      Logger.Trace();
      this._addinHost.AnswerRingingCall();
    }

    private void OnRecordSuspend()
    {
      Logger.Trace();
      this._addinHost.RecordSuspend();
    }

    private void OnRecordResume()
    {
      Logger.Trace();
      this._addinHost.RecordResume();
    }

    private void OnMakeCall()
    {
      Logger.Trace();
      // A null or empty result only logs a debug message, and no call is placed.
      string textViaClipboard = Utils.GetTextViaClipboard(true);
      if (!string.IsNullOrEmpty(textViaClipboard))
      {
        try
        {
          // Failures from MakeCall are logged and swallowed, so the exception does not leave the
          // UI action started by DoActionAsync.
          this._addinHost.MakeCall(textViaClipboard, false);
          return;
        }
        catch (Exception ex)
        {
          Logger.Exception(ex, nameof (OnMakeCall));
          return;
        }
      }
      Logger.Debug("Clipboard text is empty", nameof (OnMakeCall));
    }

    public class Configuration
    {
      public string MakeCallHotkey { get; set; }

      public string AnswerHotkey { get; set; }

      public string HangupHotkey { get; set; }
    }
  }
}
