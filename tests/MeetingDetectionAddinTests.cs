/*
 * Drives MeetingDetectionAddin with real X11 windows: each test loads the add-in through its
 * settings control, opens its own display connection, maps a window of class ZPContentViewWndClass
 * and watches the host's presence. With smart busy on, presence goes to InMeeting and then back to
 * the status set before; with it off, presence stays Available.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using UC.Addins.Windows.Example;
using UC.Common;
using UC.Common.Addin;
using Xunit;

namespace UC.Addins.Windows.Tests
{
  public class MeetingDetectionAddinTests
  {
    /// <summary>
    /// xUnit creates a fresh instance for each test, so each test gets a new ExampleHost whose
    /// presence starts Available unless the test sets it.
    /// </summary>
    private readonly ExampleHost _host = new ExampleHost();

    [Fact]
    public async Task AMeetingWindowSetsInMeetingUntilItClosesThenTheUsersStatus()
    {
      // Busy differs from the host's initial Available, so the final check proves that the user's
      // own status is restored.
      this._host.Availability.Availability = Availability.Busy;
      MeetingDetectionAddin addin = await this.LoadAsync(true);
      IntPtr display = XOpenDisplay(IntPtr.Zero);
      try
      {
        IntPtr window = MeetingDetectionAddinTests.ShowZoomWindow(display);
        Assert.True(TestSupport.WaitUntil(() => this._host.Availability.Availability == Availability.InMeeting));
        XDestroyWindow(display, window);
        // Xlib buffers requests, so the flush is needed for the destroy to reach the server before
        // the wait starts.
        XFlush(display);
        Assert.True(TestSupport.WaitUntil(() => this._host.Availability.Availability == Availability.Busy));
      }
      finally
      {
        XCloseDisplay(display);
        await addin.Unload();
      }
    }

    [Fact]
    public async Task WithoutSmartBusyAMeetingWindowSetsNothing()
    {
      MeetingDetectionAddin addin = await this.LoadAsync(false);
      IntPtr display = XOpenDisplay(IntPtr.Zero);
      try
      {
        MeetingDetectionAddinTests.ShowZoomWindow(display);
        // This is a fixed wait because there is no change to wait for; afterwards, presence must
        // still be ExampleHost's initial Available.
        Thread.Sleep(5000);
        Assert.Equal(Availability.Available, this._host.Availability.Availability);
      }
      finally
      {
        XCloseDisplay(display);
        await addin.Unload();
      }
    }

    private async Task<MeetingDetectionAddin> LoadAsync(bool smartBusy)
    {
      MeetingDetectionAddin addin = new MeetingDetectionAddin(this._host);
      IAddinConfigControl control = addin.CreateConfigControl();
      TestSupport.Inputs<CheckBox>(control)[0].Checked = smartBusy;
      TestSupport.Inputs<TextBox>(control)[0].Text = "200";
      await addin.Load(control.Configuration);
      return addin;
    }

    /// <summary>
    /// Maps a top-level window of the class that a Zoom meeting shows; it lasts until the display
    /// is closed.
    /// </summary>
    private static IntPtr ShowZoomWindow(IntPtr display)
    {
      IntPtr window = XCreateSimpleWindow(display, XDefaultRootWindow(display), 0, 0, 100, 100, 0, IntPtr.Zero, IntPtr.Zero);
      // Strings in this struct marshal as ANSI char pointers, unlike Window.GetClassName's IntPtr
      // version, whose strings Xlib allocates and the caller frees.
      XClassHint hint = new XClassHint() { res_name = "zoom", res_class = "ZPContentViewWndClass" };
      XSetClassHint(display, window, ref hint);
      // Mapping makes the window viewable, and XFlush then sends the buffered requests so the
      // add-in's own connection can see the window.
      XMapWindow(display, window);
      XFlush(display);
      return window;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct XClassHint
    {
      public string res_name;
      public string res_class;
    }

    [DllImport("libX11.so.6")]
    private static extern IntPtr XOpenDisplay(IntPtr name);

    [DllImport("libX11.so.6")]
    private static extern int XCloseDisplay(IntPtr display);

    [DllImport("libX11.so.6")]
    private static extern IntPtr XDefaultRootWindow(IntPtr display);

    [DllImport("libX11.so.6")]
    private static extern IntPtr XCreateSimpleWindow(IntPtr display, IntPtr parent, int x, int y, uint width, uint height, uint borderWidth, IntPtr border, IntPtr background);

    [DllImport("libX11.so.6")]
    private static extern int XSetClassHint(IntPtr display, IntPtr window, ref XClassHint hint);

    [DllImport("libX11.so.6")]
    private static extern int XMapWindow(IntPtr display, IntPtr window);

    [DllImport("libX11.so.6")]
    private static extern int XDestroyWindow(IntPtr display, IntPtr window);

    [DllImport("libX11.so.6")]
    private static extern int XFlush(IntPtr display);
  }
}
