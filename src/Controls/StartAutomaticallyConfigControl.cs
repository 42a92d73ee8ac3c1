/*
 * Holds a single check box, unchecked until the user ticks it, and serializes its state into
 * StartAutomaticallyAddin.Configuration JSON whenever Configuration is read. It takes no add-in,
 * matching StartAutomaticallyAddin, which Program builds without a host.
 */
using System.Windows.Forms;
using Newtonsoft.Json;
using UC.Common.Addin;

namespace UC.Addins.Windows.Controls
{
  /// <summary>
  /// Whether the client starts with Windows.
  /// </summary>
  public class StartAutomaticallyConfigControl : UserControl, IAddinConfigControl
  {
    private readonly CheckBox _startAutomaticallyCheckBox = new CheckBox();

    public StartAutomaticallyConfigControl()
    {
      ConfigLayout.AddRows(this, ("Start automatically", this._startAutomaticallyCheckBox));
    }

    public string Configuration
    {
      get
      {
        return JsonConvert.SerializeObject(new StartAutomaticallyAddin.Configuration()
        {
          StartAutomatically = this._startAutomaticallyCheckBox.Checked
        });
      }
    }
  }
}
