// Replaces the client's library UC.Common.Windows (which no registry serves): hot keys, the
// clipboard and the keyboard hook. KeyboardHook stands in for the system-wide keyboard hook: it
// sees only the keys that reach this program's own windows.
using System;
using System.Linq;
using System.Windows.Forms;
using UC.Common.Extensions;

namespace UC.Common.Windows.Misc
{
  /// <summary>
  /// A hot key typed as text, e.g. Ctrl+Shift+F9: Ctrl and Shift, then a key named as Keys names it.
  /// </summary>
  public class Hotkey
  {
    private bool _control;
    private bool _shift;

    public string KeyId { get; private set; }

    /// <summary>
    /// Null or empty text gives a hot key with no key, which is never pressed.
    /// </summary>
    public static Hotkey Find(string id)
    {
      Hotkey hotkey = new Hotkey();
      if (id.IsNullOrEmpty())
        return hotkey;
      string[] parts = id.Split('+').Select((string part) => part.Trim()).ToArray();
      string[] modifiers = parts.Take(parts.Length - 1).ToArray();
      hotkey._control = modifiers.Contains("Ctrl", StringComparer.OrdinalIgnoreCase);
      hotkey._shift = modifiers.Contains("Shift", StringComparer.OrdinalIgnoreCase);
      hotkey.KeyId = parts[parts.Length - 1];
      return hotkey;
    }

    public bool IsPressed(bool control, bool shift, string keyId)
    {
      return !this.KeyId.IsNullOrEmpty() && this.KeyId.Equals(keyId, StringComparison.OrdinalIgnoreCase) && control == this._control && shift == this._shift;
    }
  }

  public static class Utils
  {
    /// <summary>
    /// With copySelection, the focused window's selection is copied (Ctrl+C) to the clipboard first.
    /// </summary>
    public static string GetTextViaClipboard(bool copySelection)
    {
      if (copySelection)
        SendKeys.SendWait("^c");
      return Clipboard.GetText();
    }
  }
}

namespace UC.Common.Windows.Native.Hooks
{
  /// <summary>
  /// Raises KeyDown for each key pressed in this program's windows; a handled key is swallowed.
  /// </summary>
  public class KeyboardHook : IMessageFilter, IDisposable
  {
    private const int WM_KEYDOWN = 0x100;
    private const int WM_SYSKEYDOWN = 0x104;

    public KeyboardHook()
    {
      Application.AddMessageFilter(this);
    }

    public event EventHandler<KeyboardHook.KeyDownEventArgs> KeyDown;

    public bool PreFilterMessage(ref Message m)
    {
      if (m.Msg != WM_KEYDOWN && m.Msg != WM_SYSKEYDOWN)
        return false;
      KeyboardHook.KeyDownEventArgs e = new KeyboardHook.KeyDownEventArgs((Keys) (int) m.WParam & Keys.KeyCode);
      this.KeyDown?.Invoke(this, e);
      return e.Handled;
    }

    public void Dispose()
    {
      Application.RemoveMessageFilter(this);
    }

    public class KeyDownEventArgs : EventArgs
    {
      public KeyDownEventArgs(Keys key)
      {
        this.Key = key;
      }

      public Keys Key { get; }

      public bool Handled { get; set; }
    }
  }
}
