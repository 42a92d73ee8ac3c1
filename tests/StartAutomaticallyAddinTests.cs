/*
 * Tests that the start-automatically addin writes the entry assembly's path as the "Integrator"
 * value under the current user's Run key, removes it when unchecked, and leaves it untouched when
 * UcEnvironment.NoUi is set. Each load builds a settings control, sets its first checkbox and
 * loads the addin from that control's configuration.
 */
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Win32;
using UC.Common;
using UC.Common.Addin;
using Xunit;

namespace UC.Addins.Windows.Tests
{
  public class StartAutomaticallyAddinTests
  {
    private readonly StartAutomaticallyAddin _addin = new StartAutomaticallyAddin();
    private const string RunKey = "Software\\Microsoft\\Windows\\CurrentVersion\\Run";

    public StartAutomaticallyAddinTests()
    {
      // Runs before each test so no test sees a leftover value; passing false to DeleteValue means
      // an absent value doesn't throw.
      using (RegistryKey runKey = Registry.CurrentUser.CreateSubKey(StartAutomaticallyAddinTests.RunKey))
        runKey.DeleteValue("Integrator", false);
    }

    [Fact]
    public async Task WritesAndRemovesTheRunValue()
    {
      await this.LoadAsync(true);
      Assert.Equal(Assembly.GetEntryAssembly().Location, StartAutomaticallyAddinTests.RunValue());
      await this.LoadAsync(false);
      Assert.Null(StartAutomaticallyAddinTests.RunValue());
    }

    [Fact]
    public async Task WithoutUiTheRegistryStaysAsItIs()
    {
      UcEnvironment.NoUi = true;
      try
      {
        await this.LoadAsync(true);
        Assert.Null(StartAutomaticallyAddinTests.RunValue());
      }
      finally
      {
        // NoUi is static, so it is reset here even on failure to keep later tests running with a
        // UI.
        UcEnvironment.NoUi = false;
      }
    }

    /// <summary>
    /// Read through a key of its own: Mono's registry shows a key's values as they were when it
    /// was opened.
    /// </summary>
    private static object RunValue()
    {
      using (RegistryKey runKey = Registry.CurrentUser.OpenSubKey(StartAutomaticallyAddinTests.RunKey))
        return runKey.GetValue("Integrator");
    }

    private Task LoadAsync(bool start)
    {
      IAddinConfigControl control = this._addin.CreateConfigControl();
      // The first checkbox in layout order is the start option.
      TestSupport.Inputs<CheckBox>(control)[0].Checked = start;
      return this._addin.Load(control.Configuration);
    }
  }
}
