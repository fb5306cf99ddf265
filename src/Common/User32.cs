/*
 * Declares the user32.dll functions the program calls, plus the callback delegates and the RECT
 * struct they need. Desktop and Window use them to list windows, read their bounds and find the
 * foreground window. GlobalHooks uses them to register shell notifications and to install
 * low-level hooks.
 */
using System;
using System.Runtime.InteropServices;

namespace Common
{
    /// <summary>
    /// The Windows calls of the program: windows, z-order, foreground, shell and low-level hooks.
    /// </summary>
    public static class User32
    {
        /// <summary>
        /// Returning true asks EnumWindows for the next top-level window; returning false stops the
        /// walk early.
        /// </summary>
        public delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);
        /// <summary>
        /// Windows calls this for each hooked event; a negative nCode means the event must be
        /// passed on unprocessed.
        /// </summary>
        public delegate IntPtr HookProc(int nCode, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// The struct is marshalled by position, so the four fields must keep the Win32 order:
        /// left, top, right, bottom.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        [DllImport("user32.dll")]
        public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

        [DllImport("user32.dll")]
        public static extern bool AllowSetForegroundWindow(int dwProcessId);

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern void SwitchToThisWindow(IntPtr hWnd, bool fAltTab);

        [DllImport("user32.dll")]
        public static extern bool EnumWindows(EnumWindowsProc lpEnumFunc, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern bool IsWindowVisible(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool IsIconic(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern int GetWindowTextLength(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);

        [DllImport("user32.dll")]
        public static extern IntPtr GetForegroundWindow();

        /// <summary>
        /// After this call the shell posts the window a message whose ID comes from
        /// RegisterWindowMessage("SHELLHOOK"); its wParam holds the event code and its lParam the
        /// window handle.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool RegisterShellHookWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool DeregisterShellHookWindow(IntPtr hWnd);

        /// <summary>
        /// The same string yields the same message ID in every process on the session; a failed
        /// call returns 0.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int RegisterWindowMessage(string lpString);

        /// <summary>
        /// A thread ID of 0 makes the hook global; the return value is the hook handle, zero on
        /// failure.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr SetWindowsHookEx(int idHook, HookProc lpfn, IntPtr hMod, uint dwThreadId);

        [DllImport("user32.dll")]
        public static extern bool UnhookWindowsHookEx(IntPtr hhk);

        [DllImport("user32.dll")]
        public static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);
    }
}
