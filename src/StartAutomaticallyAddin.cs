/*
 * Adds or removes the application's entry assembly in the current user's Windows Run key,
 * according to a boolean in the JSON configuration, so the process starts at sign-in or does not.
 * Load does nothing for an empty configuration or when the environment reports no UI or TAPI
 * configuration mode. Unload leaves the registry unchanged.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.Win32;
using UC.AddinHost;
using UC.Common;
using UC.Common.Addin;
using UC.Common.Analytics;
using UC.Common.Extensions;
using UC.Common.Utils;
using UC.Addins.Windows.Controls;

namespace UC.Addins.Windows
{
  [AddinDescription("StartAutomaticallyAddin", Description = "Automatic start")]
  public class StartAutomaticallyAddin : AddinBase
  {
    private const string AddinDescription = "Automatic start";
    private const string AddinId = "StartAutomaticallyAddin";

    public StartAutomaticallyAddin()
      : base("StartAutomaticallyAddin", "Automatic start")
    {
    }

    public override Task Load(string cfg)
    {
      if (cfg.IsNullOrEmpty())
        return Task.CompletedTask;
      if (UcEnvironment.NoUi || UcEnvironment.TapiConfiguration)
        return Task.CompletedTask;
      StartAutomaticallyAddin.Configuration configuration = cfg.DeserializeFromJson<StartAutomaticallyAddin.Configuration>();
      // Analytics are sent only when automatic start is on, so the Enabled value reported is
      // always "True".
      if (configuration.StartAutomatically)
        Analyst.Current.TrackEvent("Addin.StartAutomatically", (IDictionary<string, string>) DictionaryUtils.CreateStringDictionaryAndAdd("Enabled", configuration.StartAutomatically.ToString()));
      this.UpdateRegistry(configuration.StartAutomatically);
      return Task.CompletedTask;
    }

    public override Task Unload()
    {
      return Task.CompletedTask;
    }

    private void UpdateRegistry(bool start)
    {
      // Opened writable; if the Run key is missing, OpenSubKey returns null and nothing is
      // changed.
      using (RegistryKey registryKey = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run", true))
      {
        if (registryKey == null)
          return;
        // True stores the entry assembly's file path under the value name Integrator. False
        // deletes that value, and passing false to DeleteValue means a value that is already
        // missing is not an error.
        if (start)
        {
          string entryAssembly = Assembly.GetEntryAssembly().Location;
          registryKey.SetValue("Integrator", (object) entryAssembly);
        }
        else
          registryKey.DeleteValue("Integrator", false);
        registryKey.Close();
      }
    }

    public override IAddinConfigControl CreateConfigControl()
    {
      return new StartAutomaticallyConfigControl();
    }

    [Serializable]
    public class Configuration
    {
      public bool StartAutomatically { get; set; }
    }
  }
}
