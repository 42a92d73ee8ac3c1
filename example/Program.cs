/*
 * Shows one tab per add-in with its settings control and an Apply button that reloads the add-in
 * from the JSON the control holds. It then runs the message loop until the window closes, and at
 * that point every add-in is unloaded.
 */
using System;
using System.Windows.Forms;
using UC.Common.Addin;
using UC.Common.Platform;

namespace UC.Addins.Windows.Example
{
  public static class Program
  {
    /// <summary>
    /// The client's part: one window with a tab per add-in, whose Apply button loads the add-in
    /// with the settings its control holds.
    /// </summary>
    [STAThread]
    public static void Main()
    {
      Form form = new Form() { Text = "UC.Addins.Windows example", Width = 480, Height = 240 };
      // The form is created first because constructing a WinForms control installs the UI
      // synchronization context that Initialize captures here.
      UiContext.Initialize();
      ExampleHost host = new ExampleHost();
      AddinBase[] addins = { new HotkeyAddin(host), new InactivityAddin(host), new MeetingDetectionAddin(host), new StartAutomaticallyAddin() };
      TabControl tabs = new TabControl() { Dock = DockStyle.Fill };
      foreach (AddinBase addin in addins)
      {
        IAddinConfigControl control = addin.CreateConfigControl();
        Button apply = new Button() { Text = "Apply", Dock = DockStyle.Bottom };
        apply.Click += async (object sender, EventArgs e) =>
        {
          await addin.Unload();
          await addin.Load(control.Configuration);
        };
        TabPage page = new TabPage(addin.Description);
        page.Controls.Add((Control) control);
        ((Control) control).Dock = DockStyle.Fill;
        // The button is added after the filled control so WinForms docks it to the bottom first,
        // and the settings control fills whatever space remains.
        page.Controls.Add(apply);
        tabs.TabPages.Add(page);
      }
      form.Controls.Add(tabs);
      form.FormClosed += (object sender, FormClosedEventArgs e) =>
      {
        foreach (AddinBase addin in addins)
          addin.Unload();
      };
      Application.Run(form);
    }
  }
}
