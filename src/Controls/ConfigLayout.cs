using System.Windows.Forms;

namespace UC.Addins.Windows.Controls
{
  internal static class ConfigLayout
  {
    /// <summary>
    /// Lays the inputs out one per row, each after its label.
    /// </summary>
    public static void AddRows(UserControl owner, params (string Label, Control Input)[] rows)
    {
      TableLayoutPanel panel = new TableLayoutPanel() { ColumnCount = 2, Dock = DockStyle.Fill };
      foreach ((string label, Control input) in rows)
      {
        panel.Controls.Add(new Label() { Text = label, AutoSize = true });
        panel.Controls.Add(input);
      }
      owner.Controls.Add(panel);
    }
  }
}
