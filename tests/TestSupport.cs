using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using UC.Common.Addin;
using Xunit;

// The tests share the clipboard, the message filters, the registry and the X display.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace UC.Addins.Windows.Tests
{
  internal static class TestSupport
  {
    /// <summary>
    /// The inputs of a settings control, in the order they are laid out.
    /// </summary>
    public static T[] Inputs<T>(IAddinConfigControl control)
    {
      return ((Control) control).Controls[0].Controls.OfType<T>().ToArray();
    }

    /// <summary>
    /// Polls the condition for up to ten seconds.
    /// </summary>
    public static bool WaitUntil(Func<bool> condition)
    {
      Stopwatch stopwatch = Stopwatch.StartNew();
      while (!condition() && stopwatch.Elapsed < TimeSpan.FromSeconds(10))
        Thread.Sleep(100);
      return condition();
    }
  }
}
