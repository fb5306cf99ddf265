using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

using DesktopWindows;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PushAndPullSwitching.Tests
{
    /// <summary>
    /// Drives the program through the stand-in of user32.dll: its commands reach the form's
    /// handlers through GlobalHooks, and the result is read back through Desktop.
    /// </summary>
    public class GestureTests
    {
        [DllImport("user32.dll")]
        private static extern void StubCommand(string line);

        private const int LControl = 0xA2, LShift = 0xA0, LAlt = 0xA4, Up = 0x26, Down = 0x28, C = 0x43;

        /// <summary>
        /// A new desktop of windows "HANDLE LEFT TOP WIDTH HEIGHT", the first one active, and a
        /// new form whose hooks the stand-in calls.
        /// </summary>
        internal static Form Start(params string[] windows)
        {
            StubCommand("reset");
            foreach (string window in windows)
            {
                StubCommand("window " + window + " w" + window.Split(' ')[0]);
            }
            Form form = new PushAndPullSwitching();
            Activate(int.Parse(windows[0].Split(' ')[0]));
            return form;
        }

        /// <summary>
        /// Activates the window and pumps the form's messages until the shell hook has recorded it.
        /// </summary>
        private static void Activate(int handle)
        {
            StubCommand("activate " + handle);
            Stopwatch time = Stopwatch.StartNew();
            while (ActiveWindow() != handle && time.ElapsedMilliseconds < 5000)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        private static int ActiveWindow()
        {
            Window window = Desktop.DesktopWindows.GetDefinitionActiveWindow();
            return window == null ? 0 : (int)window.Handle;
        }

        private static int[] ZOrder()
        {
            Desktop desktop = Desktop.DesktopWindows;
            return Enumerable.Range(0, desktop.Count).Select(i => (int)desktop[i].Handle).ToArray();
        }

        private static void Keys(string command, params int[] keys)
        {
            foreach (int key in keys)
            {
                StubCommand(command + " " + key);
            }
        }

        [Fact]
        public void ShellHookRecordsTheActivatedWindow()
        {
            using (Start("1 0 0 400 300", "2 100 100 400 300"))
            {
                Activate(2);
                Assert.Equal(2, ActiveWindow());
            }
        }

        [Fact]
        public void CtrlUpPushesTheActiveGroupAndCtrlDownPullsItBack()
        {
            // Groups: [1, 3] (3 lies beside 1) and [2], which covers 1.
            using (Start("1 0 0 400 300", "2 100 100 400 300", "3 800 0 200 200"))
            {
                Keys("keydown", LControl, Up);
                Assert.Equal(new[] { 2, 1, 3 }, ZOrder());
                Keys("keydown", Down);
                Assert.Equal(new[] { 1, 3, 2 }, ZOrder());
                Keys("keyup", LControl);
            }
        }

        [Fact]
        public void CtrlShiftUpRestacksTheTopWindowThroughItsClusterAndCtrlShiftDownBringsItBack()
        {
            // One cluster of three layers; 4 is a cluster of its own and stays at the bottom.
            using (Start("1 0 0 400 300", "2 100 100 400 300", "3 200 200 400 300", "4 900 600 200 200"))
            {
                Keys("keydown", LControl, LShift, Up);
                Assert.Equal(new[] { 2, 1, 3, 4 }, ZOrder());
                Keys("keydown", Up);
                Assert.Equal(new[] { 2, 3, 1, 4 }, ZOrder());
                Keys("keydown", Down);
                Assert.Equal(new[] { 2, 1, 3, 4 }, ZOrder());
                Keys("keydown", Down);
                Assert.Equal(new[] { 1, 2, 3, 4 }, ZOrder());
                Keys("keyup", LShift, LControl);
            }
        }

        [Fact]
        public void AltWheelPushesAndPullsAndWrapsAtBothEnds()
        {
            using (Start("1 0 0 400 300", "2 100 100 400 300", "3 800 0 200 200"))
            {
                // Scrolling before Alt is pressed does not count toward the gesture.
                StubCommand("wheel -120");
                Keys("keydown", LAlt);
                StubCommand("wheel 120");
                Assert.Equal(new[] { 2, 1, 3 }, ZOrder());
                // The active group is the last one: a push brings it back to the top.
                StubCommand("wheel 120");
                Assert.Equal(new[] { 1, 3, 2 }, ZOrder());
                // The active group is the first one: a pull sends it below the last one.
                StubCommand("wheel -120");
                Assert.Equal(new[] { 2, 1, 3 }, ZOrder());
                StubCommand("wheel -120");
                Assert.Equal(new[] { 1, 3, 2 }, ZOrder());
                Keys("keyup", LAlt);
                // Once Alt is released the wheel scrolls and moves no window.
                StubCommand("wheel 120");
                Assert.Equal(new[] { 1, 3, 2 }, ZOrder());
            }
            // Three groups: after a wrap the next step still moves the group past one group.
            using (Start("1 0 0 400 300", "2 100 100 400 300", "3 200 200 400 300"))
            {
                Keys("keydown", LAlt);
                StubCommand("wheel -120");
                Assert.Equal(new[] { 2, 3, 1 }, ZOrder());
                StubCommand("wheel -120");
                Assert.Equal(new[] { 2, 1, 3 }, ZOrder());
                StubCommand("wheel 120");
                StubCommand("wheel 120");
                Assert.Equal(new[] { 1, 2, 3 }, ZOrder());
                StubCommand("wheel 120");
                Assert.Equal(new[] { 2, 1, 3 }, ZOrder());
                Keys("keyup", LAlt);
            }
        }

        [Fact]
        public void AltShiftWheelRestacksTheTopWindow()
        {
            using (Start("1 0 0 400 300", "2 100 100 400 300", "3 200 200 400 300", "4 900 600 200 200"))
            {
                Keys("keydown", LAlt, LShift);
                StubCommand("wheel 120");
                Assert.Equal(new[] { 2, 1, 3, 4 }, ZOrder());
                Keys("keyup", LShift, LAlt);
                // The release activates the new top window, not the top of the Alt list, 1.
                Assert.Equal(2, (int)Desktop.DesktopWindows.ForegroundWindow.Handle);
            }
        }

        [Fact]
        public void AltShiftWheelLeavesTheDesktopWhenTheActiveWindowIsNotInTheTopCluster()
        {
            // 1 and 2 are the top cluster; the active window 3 lies in the other one.
            using (Start("1 0 0 400 300", "2 100 100 400 300", "3 800 600 200 200", "4 850 650 200 200"))
            {
                Desktop.Empty.SetActiveWindows((IntPtr)3);
                Keys("keydown", LAlt, LShift);
                StubCommand("wheel 120");
                Assert.Equal(new[] { 1, 2, 3, 4 }, ZOrder());
                Keys("keyup", LShift, LAlt);
            }
        }

        [Fact]
        public void ReleasingCtrlOrAltActivatesTheFirstWindowOfTheTopGroup()
        {
            using (Start("1 0 0 400 300", "2 100 100 400 300", "3 800 0 200 200"))
            {
                Keys("keydown", LControl, Up);
                Keys("keyup", LControl);
                Assert.Equal(2, (int)Desktop.DesktopWindows.ForegroundWindow.Handle);
                Assert.Equal(2, ActiveWindow());

                Keys("keydown", LAlt);
                StubCommand("wheel 120");
                Keys("keyup", LAlt);
                Assert.Equal(1, (int)Desktop.DesktopWindows.ForegroundWindow.Handle);
                Assert.Equal(1, ActiveWindow());

                // With no foreground window at all, the release still activates it.
                Keys("keydown", LControl, Up);
                StubCommand("activate 0");
                Keys("keyup", LControl);
                Assert.Equal(2, (int)Desktop.DesktopWindows.ForegroundWindow.Handle);

                // A later Ctrl shortcut, Ctrl+C, in another window leaves that window active.
                StubCommand("activate 3");
                Keys("keydown", LControl, C);
                Keys("keyup", C, LControl);
                Assert.Equal(3, (int)Desktop.DesktopWindows.ForegroundWindow.Handle);
            }
        }
    }
}
