using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using DesktopWindows;

namespace WindowsGroups
{
    /// <summary>
    /// Divides the desktop's windows by screen, or into silhouette clusters.
    /// </summary>
    public class Cluster
    {
        /// <summary>
        /// Adds one list per screen, in the order of screens, of the windows whose centre lies in
        /// that screen, top window first.
        /// </summary>
        public void DivideWindowsByScreen(Screen[] screens, ref ArrayList res)
        {
            Desktop desktop = Desktop.DesktopWindows;
            foreach (Screen screen in screens)
            {
                ArrayList windows = new ArrayList();
                for (int i = 0; i < desktop.Count; i++)
                {
                    Rectangle bounds = desktop[i].Bounds;
                    if (screen.Bounds.Contains(bounds.Left + bounds.Width / 2, bounds.Top + bounds.Height / 2))
                    {
                        windows.Add(desktop[i]);
                    }
                }
                res.Add(windows);
            }
        }

        /// <summary>
        /// Adds the clusters of windows joined through chains of intersecting windows, each in
        /// z-order, ordered by their top window's place in the z-order.
        /// </summary>
        public void DivideCluster(ref ArrayList res)
        {
            Desktop desktop = Desktop.DesktopWindows;
            // 0 for a window in no cluster yet, else the number of its cluster.
            int[] clusterOf = new int[desktop.Count];
            int clusters = 0;
            for (int i = 0; i < desktop.Count; i++)
            {
                if (clusterOf[i] != 0)
                {
                    continue;
                }
                clusters++;
                clusterOf[i] = clusters;
                Stack<int> open = new Stack<int>();
                open.Push(i);
                while (open.Count > 0)
                {
                    Rectangle bounds = desktop[open.Pop()].Bounds;
                    for (int j = i + 1; j < desktop.Count; j++)
                    {
                        if (clusterOf[j] == 0 && bounds.IntersectsWith(desktop[j].Bounds))
                        {
                            clusterOf[j] = clusters;
                            open.Push(j);
                        }
                    }
                }
                ArrayList windows = new ArrayList();
                for (int j = i; j < desktop.Count; j++)
                {
                    if (clusterOf[j] == clusters)
                    {
                        windows.Add(desktop[j]);
                    }
                }
                res.Add(windows);
            }
        }
    }
}
