// Stands in for the client's user32 wrappers (UC.Common.Windows.Native) on X11: idle time from the
// X screen-saver extension, and the window list from Xlib, each on a display connection of its own.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace UC.Common.Windows.Native
{
  [StructLayout(LayoutKind.Sequential)]
  public struct LASTINPUTINFO
  {
    public uint cbSize;
    public uint dwTime;
  }

  public static class User32
  {
    private static IntPtr _display;

    /// <summary>
    /// dwTime is the tick count of the last input: now less the display's idle time. False when
    /// there is no display or the query fails.
    /// </summary>
    public static bool GetLastInputInfo(ref LASTINPUTINFO plii)
    {
      if (User32._display == IntPtr.Zero)
        User32._display = Xlib.XOpenDisplay(IntPtr.Zero);
      XScreenSaverInfo info = new XScreenSaverInfo();
      if (User32._display == IntPtr.Zero || XScreenSaverQueryInfo(User32._display, Xlib.XDefaultRootWindow(User32._display), ref info) == 0)
        return false;
      plii.dwTime = unchecked((uint) Environment.TickCount - (uint) info.idle);
      return true;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct XScreenSaverInfo
    {
      public IntPtr window;
      public int state;
      public int kind;
      public ulong tilOrSince;
      public ulong idle;
      public ulong eventMask;
    }

    [DllImport("libXss.so.1")]
    private static extern int XScreenSaverQueryInfo(IntPtr display, IntPtr drawable, ref XScreenSaverInfo info);
  }

  /// <summary>
  /// A top-level window and its children, as the X server lists them.
  /// </summary>
  public class Window
  {
    private const int IsViewable = 2;
    private static IntPtr _display;
    private readonly IntPtr _handle;

    private Window(IntPtr handle)
    {
      this._handle = handle;
    }

    private static IntPtr Display
    {
      get
      {
        if (Window._display == IntPtr.Zero)
          Window._display = Xlib.XOpenDisplay(IntPtr.Zero);
        return Window._display;
      }
    }

    public static List<Window> EnumWindows()
    {
      return Window.Display == IntPtr.Zero ? new List<Window>() : Window.Children(Xlib.XDefaultRootWindow(Window.Display));
    }

    public bool IsVisible()
    {
      XWindowAttributes attributes = new XWindowAttributes();
      return XGetWindowAttributes(Window.Display, this._handle, ref attributes) != 0 && attributes.map_state == IsViewable;
    }

    /// <summary>
    /// The class part of WM_CLASS, "" when none.
    /// </summary>
    public string GetClassName()
    {
      XClassHint hint = new XClassHint();
      if (XGetClassHint(Window.Display, this._handle, ref hint) == 0)
        return "";
      string className = Marshal.PtrToStringAnsi(hint.res_class) ?? "";
      Xlib.XFree(hint.res_name);
      Xlib.XFree(hint.res_class);
      return className;
    }

    /// <summary>
    /// WM_NAME, "" when none.
    /// </summary>
    public string GetText()
    {
      if (XFetchName(Window.Display, this._handle, out IntPtr name) == 0 || name == IntPtr.Zero)
        return "";
      string text = Marshal.PtrToStringAnsi(name);
      Xlib.XFree(name);
      return text;
    }

    /// <summary>
    /// The first child after the given one (from the first when null) whose class and, when given,
    /// text match; null when none.
    /// </summary>
    public Window FindWindowEx(Window after, string className, string windowName = null)
    {
      List<Window> children = Window.Children(this._handle);
      int start = after == null ? 0 : children.FindIndex((Window w) => w._handle == after._handle) + 1;
      return children.Skip(start).FirstOrDefault((Window w) => w.GetClassName().Equals(className, StringComparison.OrdinalIgnoreCase) && (windowName == null || w.GetText() == windowName));
    }

    private static List<Window> Children(IntPtr parent)
    {
      List<Window> list = new List<Window>();
      if (XQueryTree(Window.Display, parent, out IntPtr root, out IntPtr parentReturn, out IntPtr children, out uint count) == 0 || children == IntPtr.Zero)
        return list;
      for (int i = 0; i < count; i++)
        list.Add(new Window(Marshal.ReadIntPtr(children, i * IntPtr.Size)));
      Xlib.XFree(children);
      return list;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct XClassHint
    {
      public IntPtr res_name;
      public IntPtr res_class;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct XWindowAttributes
    {
      public int x, y, width, height, border_width, depth;
      public IntPtr visual, root;
      public int c_class, bit_gravity, win_gravity, backing_store;
      public IntPtr backing_planes, backing_pixel;
      public int save_under;
      public IntPtr colormap;
      public int map_installed, map_state;
      public IntPtr all_event_masks, your_event_mask, do_not_propagate_mask;
      public int override_redirect;
      public IntPtr screen;
    }

    [DllImport("libX11.so.6")]
    private static extern int XQueryTree(IntPtr display, IntPtr window, out IntPtr root, out IntPtr parent, out IntPtr children, out uint count);

    [DllImport("libX11.so.6")]
    private static extern int XGetWindowAttributes(IntPtr display, IntPtr window, ref XWindowAttributes attributes);

    [DllImport("libX11.so.6")]
    private static extern int XGetClassHint(IntPtr display, IntPtr window, ref XClassHint hint);

    [DllImport("libX11.so.6")]
    private static extern int XFetchName(IntPtr display, IntPtr window, out IntPtr name);
  }

  /// <summary>
  /// The Xlib calls that User32 and Window share.
  /// </summary>
  internal static class Xlib
  {
    [DllImport("libX11.so.6")]
    public static extern IntPtr XOpenDisplay(IntPtr name);

    [DllImport("libX11.so.6")]
    public static extern IntPtr XDefaultRootWindow(IntPtr display);

    [DllImport("libX11.so.6")]
    public static extern int XFree(IntPtr data);
  }
}
