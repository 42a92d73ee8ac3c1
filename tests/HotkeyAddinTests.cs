/*
 * Loads a HotkeyAddin through its settings control with F8, F9 and F10, feeds it key-down messages
 * through the WinForms message filters, and checks what the host printed. Console output is
 * captured per test instance, and log lines are filtered out so that only the host's own lines are
 * compared.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using UC.AddinHost;
using UC.Addins.Windows.Example;
using UC.Common.Addin;
using Xunit;

namespace UC.Addins.Windows.Tests
{
  public class HotkeyAddinTests
  {
    private readonly StringWriter _console = new StringWriter();

    public HotkeyAddinTests()
    {
      // Console.SetOut is process-wide, and xUnit builds a new instance per test, so each test
      // reads a fresh writer.
      Console.SetOut(this._console);
    }

    [Fact]
    public async Task KeysAnswerHangUpAndCallTheClipboardText()
    {
      HotkeyAddin addin = await HotkeyAddinTests.LoadAsync(new ExampleHost());
      try
      {
        Clipboard.SetText("5551234");
        Assert.True(HotkeyAddinTests.Press(Keys.F9));
        Assert.True(HotkeyAddinTests.Press(Keys.F10));
        Assert.True(HotkeyAddinTests.Press(Keys.F8));
        Assert.Equal(new[] { "Answer the ringing call", "Hang up the first call", "Make call: 5551234" }, this.HostLines());
      }
      finally
      {
        await addin.Unload();
      }
    }

    [Fact]
    public async Task OtherKeysPassAndAnEmptyClipboardMakesNoCall()
    {
      HotkeyAddin addin = await HotkeyAddinTests.LoadAsync(new ExampleHost());
      try
      {
        Clipboard.Clear();
        Assert.False(HotkeyAddinTests.Press(Keys.A));
        Assert.True(HotkeyAddinTests.Press(Keys.F8));
        Assert.Empty(this.HostLines());
      }
      finally
      {
        await addin.Unload();
      }
    }

    [Fact]
    public async Task KeysStillWorkAfterAnActionThrows()
    {
      HotkeyAddin addin = await HotkeyAddinTests.LoadAsync(new FailingAnswerHost());
      try
      {
        // The first press reaches the throwing host and its result is not checked; the second
        // press must still be handled and must answer the call.
        HotkeyAddinTests.Press(Keys.F9);
        Assert.True(HotkeyAddinTests.Press(Keys.F9));
        Assert.Equal(new[] { "Answer the ringing call" }, this.HostLines());
      }
      finally
      {
        await addin.Unload();
      }
    }

    /// <summary>
    /// Loads the add-in as the client does, from its settings control: F8 calls, F9 answers, F10
    /// hangs up.
    /// </summary>
    private static async Task<HotkeyAddin> LoadAsync(IAddinHost host)
    {
      HotkeyAddin addin = new HotkeyAddin(host);
      IAddinConfigControl control = addin.CreateConfigControl();
      TextBox[] inputs = TestSupport.Inputs<TextBox>(control);
      inputs[0].Text = "F8";
      inputs[1].Text = "F9";
      inputs[2].Text = "F10";
      await addin.Load(control.Configuration);
      return addin;
    }

    /// <summary>
    /// Hands a key press to the message filters, as the message loop does; true when swallowed.
    /// </summary>
    private static bool Press(Keys key)
    {
      // 0x100 is WM_KEYDOWN, and the key code rides in WParam, so Keys.F9 is 120; KeyboardHook
      // reads only Msg and WParam.
      Message message = Message.Create(IntPtr.Zero, 0x100, (IntPtr) (int) key, IntPtr.Zero);
      return Application.FilterMessage(ref message);
    }

    /// <summary>
    /// What the host wrote: the console less the log lines.
    /// </summary>
    private string[] HostLines()
    {
      // Lines that start with a space are dropped too, which covers the indented stack-trace lines
      // that Logger.Exception prints after its ERROR line.
      return this._console.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).Where((string line) => !line.StartsWith("TRACE") && !line.StartsWith("DEBUG") && !line.StartsWith("ERROR") && !line.StartsWith(" ")).ToArray();
    }

    private class FailingAnswerHost : ExampleHost, IAddinHost
    {
      private bool _failed;

      /// <summary>
      /// This is an explicit re-implementation: calls through IAddinHost land here, while
      /// this.AnswerRingingCall binds to ExampleHost's public method, so the second call prints
      /// without recursing.
      /// </summary>
      void IAddinHost.AnswerRingingCall()
      {
        if (!this._failed)
        {
          this._failed = true;
          throw new InvalidOperationException("No ringing call");
        }
        this.AnswerRingingCall();
      }
    }
  }
}
