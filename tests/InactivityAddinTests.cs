/*
 * Sets the timeout to zero through the settings control, loads the add-in from the resulting JSON,
 * and waits until the host's presence becomes Inactive; the add-in is unloaded even when the wait
 * fails.
 */
using System.Threading.Tasks;
using System.Windows.Forms;
using UC.Addins.Windows.Example;
using UC.Common;
using UC.Common.Addin;
using Xunit;

namespace UC.Addins.Windows.Tests
{
  public class InactivityAddinTests
  {
    [Fact]
    public async Task IdlePastTheTimeoutSetsInactive()
    {
      ExampleHost host = new ExampleHost();
      InactivityAddin addin = new InactivityAddin(host);
      IAddinConfigControl control = addin.CreateConfigControl();
      TestSupport.Inputs<NumericUpDown>(control)[0].Value = 0;
      await addin.Load(control.Configuration);
      try
      {
        Assert.True(TestSupport.WaitUntil(() => host.Availability.Availability == Availability.Inactive));
      }
      finally
      {
        await addin.Unload();
      }
    }
  }
}
