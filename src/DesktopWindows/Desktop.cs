using System;
using System.Collections.Generic;

using Common;

namespace DesktopWindows
{
    /// <summary>
    /// The user's top-level windows in z-order, top window first, and the record of the windows
    /// that were activated, which all Desktop objects share.
    /// </summary>
    public class Desktop
    {
        /// <summary>
        /// Activated windows, newest first, each handle once.
        /// </summary>
        private static readonly List<IntPtr> ActiveWindows = new List<IntPtr>();

        private readonly List<Window> m_Windows = new List<Window>();

        /// <summary>
        /// Read afresh on each get: the windows a user sees, visible, not minimized, with a title.
        /// </summary>
        public static Desktop DesktopWindows
        {
            get
            {
                Desktop desktop = new Desktop();
                User32.EnumWindows(delegate (IntPtr hWnd, IntPtr lParam)
                {
                    if (User32.IsWindowVisible(hWnd) && !User32.IsIconic(hWnd) && User32.GetWindowTextLength(hWnd) > 0)
                    {
                        desktop.m_Windows.Add(new Window(hWnd));
                    }
                    return true;
                }, IntPtr.Zero);
                return desktop;
            }
        }

        public static Desktop Empty
        {
            get { return new Desktop(); }
        }

        public int Count
        {
            get { return m_Windows.Count; }
        }

        public Window this[int index]
        {
            get { return m_Windows[index]; }
        }

        public void SetActiveWindows(IntPtr handle)
        {
            ActiveWindows.Remove(handle);
            ActiveWindows.Insert(0, handle);
        }

        /// <summary>
        /// This desktop's window for the newest recorded handle that it still holds, else null.
        /// </summary>
        public Window GetDefinitionActiveWindow()
        {
            foreach (IntPtr handle in ActiveWindows)
            {
                Window window = Find(handle);
                if (window != null)
                {
                    return window;
                }
            }
            return null;
        }

        public Window ForegroundWindow
        {
            get
            {
                IntPtr handle = User32.GetForegroundWindow();
                if (handle == IntPtr.Zero)
                {
                    return null;
                }
                return Find(handle) ?? new Window(handle);
            }
        }

        private Window Find(IntPtr handle)
        {
            return m_Windows.Find(window => window.Handle == handle);
        }
    }
}
