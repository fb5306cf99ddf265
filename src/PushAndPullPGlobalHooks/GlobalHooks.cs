/*
 * Turns Windows notifications into .NET events. The owning form's handle receives shell messages,
 * so the form must pass each window message to ProcessWindowMessage. The low-level hooks are
 * called by Windows directly and read raw structs from lParam. Nothing is installed until each
 * hook's Start is called, and Stop undoes it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using Common;

namespace PushAndPullPGlobalHooks
{
    /// <summary>
    /// The form's global hooks: shell notifications, which come to the form's handle as window
    /// messages, and the low-level keyboard and mouse hooks.
    /// </summary>
    public class GlobalHooks
    {
        public delegate void WindowEventHandler(IntPtr Handle);

        public ShellHook Shell { get; private set; }
        public KeyboardLLHook KeyboardLL { get; private set; }
        public MouseLLHook MouseLL { get; private set; }

        /// <summary>
        /// Builds the three hooks without installing any; the caller starts the ones it needs.
        /// </summary>
        public GlobalHooks(IntPtr handle)
        {
            Shell = new ShellHook(handle);
            KeyboardLL = new KeyboardLLHook();
            MouseLL = new MouseLLHook();
        }

        /// <summary>
        /// Only the shell hook consumes window messages; the low-level hooks need no forwarding.
        /// </summary>
        public void ProcessWindowMessage(ref Message m)
        {
            Shell.ProcessWindowMessage(ref m);
        }

        public class ShellHook
        {
            private const long HSHELL_WINDOWACTIVATED = 4;
            /// <summary>
            /// This is the activation code with the 0x8000 high bit set, which the shell uses in
            /// place of 4 for some activations; both codes are handled as one.
            /// </summary>
            private const long HSHELL_RUDEAPPACTIVATED = 0x8004;

            private readonly IntPtr m_Handle;
            /// <summary>
            /// Holds the shell's message ID, which Start sets.
            /// </summary>
            private int m_ShellHookMessage;

            public event WindowEventHandler WindowActivated;

            internal ShellHook(IntPtr handle)
            {
                m_Handle = handle;
            }

            public void Start()
            {
                // The ID is fetched before registering, so the first shell message can already be
                // recognised.
                m_ShellHookMessage = User32.RegisterWindowMessage("SHELLHOOK");
                User32.RegisterShellHookWindow(m_Handle);
            }

            public void Stop()
            {
                User32.DeregisterShellHookWindow(m_Handle);
            }

            internal void ProcessWindowMessage(ref Message m)
            {
                // Listeners are checked first, so unmatched or unobserved messages cost only a
                // comparison.
                if (m.Msg == m_ShellHookMessage && WindowActivated != null)
                {
                    long code = m.WParam.ToInt64();
                    if (code == HSHELL_WINDOWACTIVATED || code == HSHELL_RUDEAPPACTIVATED)
                    {
                        WindowActivated(m.LParam);
                    }
                }
            }
        }

        /// <summary>
        /// A low-level hook of the whole desktop; it always hands on to the next hook.
        /// </summary>
        public abstract class LowLevelHook
        {
            private readonly int m_HookType;
            /// <summary>
            /// Kept in a field so that the delegate Windows calls is not collected.
            /// </summary>
            private readonly User32.HookProc m_HookProc;
            /// <summary>
            /// Zero until Start succeeds; Stop sets it back to zero.
            /// </summary>
            private IntPtr m_HookHandle = IntPtr.Zero;

            protected LowLevelHook(int hookType)
            {
                m_HookType = hookType;
                m_HookProc = HookCallback;
            }

            public void Start()
            {
                // Passes the field, not a new delegate, so Windows keeps calling an object this
                // class holds; a failed install leaves the handle at zero.
                m_HookHandle = User32.SetWindowsHookEx(m_HookType, m_HookProc, Marshal.GetHINSTANCE(typeof(GlobalHooks).Module), 0);
            }

            public void Stop()
            {
                User32.UnhookWindowsHookEx(m_HookHandle);
                m_HookHandle = IntPtr.Zero;
            }

            private IntPtr HookCallback(int nCode, IntPtr wParam, IntPtr lParam)
            {
                if (nCode >= 0)
                {
                    OnHookEvent(wParam.ToInt32(), lParam);
                }
                // Every event goes on to the next hook, so the hook observes input and never
                // swallows it.
                return User32.CallNextHookEx(m_HookHandle, nCode, wParam, lParam);
            }

            protected abstract void OnHookEvent(int message, IntPtr lParam);
        }

        public class KeyboardLLHook : LowLevelHook
        {
            private const int WH_KEYBOARD_LL = 13;
            private const int WM_KEYDOWN = 0x0100;
            private const int WM_SYSKEYDOWN = 0x0104;

            /// <summary>
            /// The keys that are down, from the events this hook has seen.
            /// </summary>
            private readonly List<Keys> m_HeldKeys = new List<Keys>();

            public event KeyEventHandler KeyDownEvent;
            public event KeyEventHandler KeyUpEvent;

            internal KeyboardLLHook() : base(WH_KEYBOARD_LL)
            {
            }

            /// <summary>
            /// lParam points to a KBDLLHOOKSTRUCT, whose first field is the virtual-key code.
            /// </summary>
            protected override void OnHookEvent(int message, IntPtr lParam)
            {
                Keys key = (Keys)Marshal.ReadInt32(lParam);
                // Every other message, such as WM_KEYUP or WM_SYSKEYUP, counts as a release.
                bool down = message == WM_KEYDOWN || message == WM_SYSKEYDOWN;
                // Removing before adding keeps each key in the list once despite auto-repeat
                // downs, and removes it on release.
                m_HeldKeys.Remove(key);
                if (down)
                {
                    m_HeldKeys.Add(key);
                }
                // Example: with LControlKey held, an Up key-down gives Keys.Up | Keys.Control.
                // Releasing LControlKey removes it first, so that event reports LControlKey
                // without the Control flag.
                Keys keyData = key
                    | Held(Keys.Control, Keys.ControlKey, Keys.LControlKey, Keys.RControlKey)
                    | Held(Keys.Shift, Keys.ShiftKey, Keys.LShiftKey, Keys.RShiftKey)
                    | Held(Keys.Alt, Keys.Menu, Keys.LMenu, Keys.RMenu);
                KeyEventHandler handler = down ? KeyDownEvent : KeyUpEvent;
                if (handler != null)
                {
                    handler(this, new KeyEventArgs(keyData));
                }
            }

            /// <summary>
            /// Returns the flag if the generic, left or right key is held, else Keys.None, so it
            /// can be OR-ed in unconditionally.
            /// </summary>
            private Keys Held(Keys modifier, params Keys[] keys)
            {
                foreach (Keys key in keys)
                {
                    if (m_HeldKeys.Contains(key))
                    {
                        return modifier;
                    }
                }
                return Keys.None;
            }
        }

        public class MouseLLHook : LowLevelHook
        {
            private const int WH_MOUSE_LL = 14;
            private const int WM_MOUSEWHEEL = 0x020A;

            public event MouseEventHandler MouseWheel;

            internal MouseLLHook() : base(WH_MOUSE_LL)
            {
            }

            /// <summary>
            /// lParam points to an MSLLHOOKSTRUCT: the point (x, y), then mouseData, whose high
            /// word is the signed wheel delta.
            /// </summary>
            protected override void OnHookEvent(int message, IntPtr lParam)
            {
                if (message == WM_MOUSEWHEEL && MouseWheel != null)
                {
                    // Offset 8 skips the 8-byte point. The arithmetic shift keeps the sign, so a
                    // mouseData of 0xFF880000 gives -120 and 0x00780000 gives 120.
                    short delta = (short)(Marshal.ReadInt32(lParam, 8) >> 16);
                    // Offsets 0 and 4 are the screen x and y; the click count is 0.
                    MouseWheel(this, new MouseEventArgs(MouseButtons.None, 0, Marshal.ReadInt32(lParam, 0), Marshal.ReadInt32(lParam, 4), delta));
                }
            }
        }
    }
}
