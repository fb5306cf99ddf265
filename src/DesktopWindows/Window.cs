/*
 * Holds one window's handle and the screen rectangle read when the object is built. The values are
 * never refreshed, so a window that moves later keeps its old bounds.
 */
using System;
using System.Drawing;

using Common;

namespace DesktopWindows
{
    /// <summary>
    /// One top-level window, with the rectangle it had when the desktop was read.
    /// </summary>
    public class Window
    {
        public IntPtr Handle { get; private set; }
        public int Left { get; private set; }
        public int Top { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }

        internal Window(IntPtr handle)
        {
            User32.RECT rect;
            User32.GetWindowRect(handle, out rect);
            Handle = handle;
            Left = rect.Left;
            Top = rect.Top;
            // The RECT's right edge lies just outside the window, so a window spanning 100 to 500
            // is 400 wide.
            Width = rect.Right - rect.Left;
            Height = rect.Bottom - rect.Top;
        }

        internal Rectangle Bounds
        {
            get { return new Rectangle(Left, Top, Width, Height); }
        }
    }
}
