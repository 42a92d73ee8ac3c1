/*
 * Lays out three text boxes and, each time Configuration is read, serializes their current text
 * unchanged into the JSON that HotkeyAddin.Load takes.
 */
using System.Windows.Forms;
using Newtonsoft.Json;
using UC.Common.Addin;

namespace UC.Addins.Windows.Controls
{
  /// <summary>
  /// The three hot keys, each typed as text such as Ctrl+Shift+F9.
  /// </summary>
  public class HotkeyConfigControl : UserControl, IAddinConfigControl
  {
    private readonly TextBox _makeCallTextBox = new TextBox();
    private readonly TextBox _answerTextBox = new TextBox();
    private readonly TextBox _hangupTextBox = new TextBox();

    public HotkeyConfigControl(HotkeyAddin addin)
    {
      // Row order is relied on, because tests set the boxes by index: 0 for the call key, 1 for
      // answer and 2 for hang up.
      ConfigLayout.AddRows(this, ("Call the selected text", this._makeCallTextBox), ("Answer", this._answerTextBox), ("Hang up", this._hangupTextBox));
    }

    public string Configuration
    {
      get
      {
        return JsonConvert.SerializeObject(new HotkeyAddin.Configuration()
        {
          MakeCallHotkey = this._makeCallTextBox.Text,
          AnswerHotkey = this._answerTextBox.Text,
          HangupHotkey = this._hangupTextBox.Text
        });
      }
    }
  }
}
