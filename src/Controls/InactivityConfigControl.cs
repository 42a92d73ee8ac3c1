/*
 * Offers every Availability value in a drop-down and a whole-second timeout. Both start at the
 * defaults of a fresh InactivityConfiguration, and the current choice is serialized into that
 * type's JSON on each read of Configuration.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json;
using UC.Common;
using UC.Common.Addin;

namespace UC.Addins.Windows.Controls
{
  /// <summary>
  /// The presence set on session lock (Unknown leaves it alone) and the idle timeout.
  /// </summary>
  public class InactivityConfigControl : UserControl, IAddinConfigControl
  {
    private readonly ComboBox _userAvailabilityComboBox = new ComboBox() { DropDownStyle = ComboBoxStyle.DropDownList };
    /// <summary>
    /// Minimum keeps its default of 0 and Maximum is int.MaxValue, so reading the value casts to
    /// int without overflow.
    /// </summary>
    private readonly NumericUpDown _timeoutNumericUpDown = new NumericUpDown() { Maximum = int.MaxValue };

    public InactivityConfigControl(InactivityAddin addin)
    {
      InactivityAddin.InactivityConfiguration defaults = new InactivityAddin.InactivityConfiguration();
      // The items are the boxed enum values, so the default is selected by equality and
      // SelectedItem casts straight back to Availability.
      this._userAvailabilityComboBox.Items.AddRange(Enum.GetValues(typeof(Availability)).Cast<object>().ToArray());
      this._userAvailabilityComboBox.SelectedItem = defaults.UserAvailability;
      this._timeoutNumericUpDown.Value = defaults.TimeoutSeconds;
      ConfigLayout.AddRows(this, ("Presence on lock", this._userAvailabilityComboBox), ("Timeout (seconds)", this._timeoutNumericUpDown));
    }

    public string Configuration
    {
      get
      {
        return JsonConvert.SerializeObject(new InactivityAddin.InactivityConfiguration()
        {
          UserAvailability = (Availability) this._userAvailabilityComboBox.SelectedItem,
          TimeoutSeconds = (int) this._timeoutNumericUpDown.Value
        });
      }
    }
  }
}
