/*
 * Serializes the check box state and the destination text, as they stand at each read of
 * Configuration, into MeetingDetectionAddin.Configuration JSON.
 */
using System.Windows.Forms;
using Newtonsoft.Json;
using UC.Common.Addin;

namespace UC.Addins.Windows.Controls
{
  /// <summary>
  /// Smart busy: whether calls are diverted during a meeting, and where to.
  /// </summary>
  public class MeetingDetectionConfigControl : UserControl, IAddinConfigControl
  {
    private readonly CheckBox _whenAMeetingIsInProgressCheckBox = new CheckBox();
    private readonly TextBox _destinationTextBox = new TextBox();

    public MeetingDetectionConfigControl()
    {
      // Tests pick the first check box and the first text box, so adding inputs ahead of these
      // would change what the tests set.
      ConfigLayout.AddRows(this, ("Divert calls during a meeting", this._whenAMeetingIsInProgressCheckBox), ("Destination", this._destinationTextBox));
    }

    public string Configuration
    {
      get
      {
        return JsonConvert.SerializeObject(new MeetingDetectionAddin.Configuration()
        {
          WhenAMeetingIsInProgress = this._whenAMeetingIsInProgressCheckBox.Checked,
          Destination = this._destinationTextBox.Text
        });
      }
    }
  }
}
