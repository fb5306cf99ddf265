using System;
using System.Collections;
using System.Drawing;

using DesktopWindows;

namespace WindowsGroups
{
    /// <summary>
    /// Divides windows into groups, the layers of windows that cover each other; a list of groups
    /// is an ArrayList of ArrayLists of Window, index 0 the group on top.
    /// </summary>
    public class WindowsGroup
    {
        /// <summary>
        /// The index of the first list that holds a window with this handle, -1 when none does.
        /// </summary>
        public int GetDefinitionActiveWindowGroupIndex(IntPtr handle, ArrayList groups)
        {
            for (int i = 0; i < groups.Count; i++)
            {
                foreach (Window window in (ArrayList)groups[i])
                {
                    if (window.Handle == handle)
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        public void SwitchGroup(int a, int b, ref ArrayList groups)
        {
            object temp = groups[a];
            groups[a] = groups[b];
            groups[b] = temp;
        }

        /// <summary>
        /// Group 0 starts with the anchor; every other window, in z-order, joins the first group in
        /// which it overlaps no window, or starts a new group when it overlaps one in each.
        /// </summary>
        public void DivideGroups(Window anchor, ArrayList windows, ArrayList resGroups, double overlappingratio)
        {
            resGroups.Add(new ArrayList { anchor });
            foreach (Window window in windows)
            {
                if (window.Handle == anchor.Handle)
                {
                    continue;
                }
                ArrayList target = null;
                foreach (ArrayList group in resGroups)
                {
                    if (!OverlapsAny(window, group, overlappingratio))
                    {
                        target = group;
                        break;
                    }
                }
                if (target == null)
                {
                    target = new ArrayList();
                    resGroups.Add(target);
                }
                target.Add(window);
            }
        }

        /// <summary>
        /// Two windows overlap when their intersection is more than overlappingratio times the
        /// area of the smaller one.
        /// </summary>
        private static bool OverlapsAny(Window window, ArrayList group, double overlappingratio)
        {
            foreach (Window other in group)
            {
                Rectangle intersection = Rectangle.Intersect(window.Bounds, other.Bounds);
                double smaller = Math.Min((double)window.Width * window.Height, (double)other.Width * other.Height);
                if ((double)intersection.Width * intersection.Height > overlappingratio * smaller)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
