/*
 * Checks the grouping, clustering and screen rules by building desktops with GestureTests.Start,
 * running WindowsGroup or Cluster on Desktop.DesktopWindows, and comparing the handles in the
 * resulting lists.
 */
using System;
using System.Collections;
using System.Linq;
using System.Windows.Forms;

using DesktopWindows;
using WindowsGroups;
using Xunit;

namespace PushAndPullSwitching.Tests
{
    /// <summary>
    /// The rules the gestures rest on, on desktops the stand-in holds.
    /// </summary>
    public class RuleTests
    {
        /// <summary>
        /// Turns each list of windows into an array of handles, keeping order, so assertions
        /// compare plain numbers.
        /// </summary>
        private static int[][] Handles(ArrayList groups)
        {
            return groups.Cast<ArrayList>().Select(group => group.Cast<Window>().Select(window => (int)window.Handle).ToArray()).ToArray();
        }

        /// <summary>
        /// At left 91 the windows share 9 columns and 2 joins group 0; at 89 they share 11, exceed
        /// the ratio and start group 1.
        /// </summary>
        [Theory]
        [InlineData(91, 0)]
        [InlineData(89, 1)]
        public void WindowsOverlapWhenTheirIntersectionIsMoreThanTheRatioOfTheSmallerOne(int left, int groupOfSecond)
        {
            // 100x100 windows: the intersection is 900 or 1100 beside 0.1 of 10000.
            using (GestureTests.Start("1 0 0 100 100", "2 " + left + " 0 100 100"))
            {
                Desktop desktop = Desktop.DesktopWindows;
                // The anchor is in the list too; DivideGroups skips it by handle, so it is added
                // only once.
                ArrayList windows = new ArrayList { desktop[0], desktop[1] };
                ArrayList groups = new ArrayList();
                WindowsGroup wg = new WindowsGroup();
                wg.DivideGroups(desktop[0], windows, groups, 0.1);
                Assert.Equal(groupOfSecond + 1, groups.Count);
                Assert.Equal(groupOfSecond, wg.GetDefinitionActiveWindowGroupIndex((IntPtr)2, groups));
                Assert.Equal(-1, wg.GetDefinitionActiveWindowGroupIndex((IntPtr)3, groups));
            }
        }

        [Fact]
        public void ClustersJoinThroughChainsAndStartWithTheTopWindowsCluster()
        {
            // 4 touches 3 and 3 touches 1, but 4 not 1; 2 touches nothing and is on top.
            using (GestureTests.Start("2 500 500 100 100", "4 180 180 100 100", "3 90 90 100 100", "1 0 0 100 100"))
            {
                ArrayList clusters = new ArrayList();
                new Cluster().DivideCluster(ref clusters);
                // 2 opens the first cluster alone. 4 starts the second; 3 overlaps 4 on 180–190
                // and joins, then 1 overlaps 3 on 90–100 and joins through 3.
                Assert.Equal(new[] { new[] { 2 }, new[] { 4, 3, 1 } }, Handles(clusters));
            }
        }

        [Fact]
        public void WindowsAreDividedByTheScreenThatHoldsTheirCentre()
        {
            // The screen is 1280x1024: the centre of 2 lies right of it, that of 3 above it.
            using (GestureTests.Start("1 0 0 100 100", "2 1200 0 200 100", "3 0 -80 100 100"))
            {
                ArrayList screens = new ArrayList();
                new Cluster().DivideWindowsByScreen(Screen.AllScreens, ref screens);
                // The centre of 2 is at x 1300, past the right edge, and that of 3 at y -30, above
                // the top, so one screen yields one list holding only 1.
                Assert.Equal(new[] { new[] { 1 } }, Handles(screens));
            }
        }
    }
}
