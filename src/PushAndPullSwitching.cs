/*
 * A hidden tray form watches global keyboard and mouse-wheel hooks and uses them to restack groups
 * of top-level windows, then brings a chosen window to the foreground when the gesture's modifier
 * key is released. The constructor starts shell, low-level keyboard and mouse hooks, and WndProc
 * hands every message to them. Shell activations are passed on to Desktop.SetActiveWindows. Four
 * fields each hold an ArrayList of groups, one per gesture kind (Ctrl, Ctrl+Shift, Alt wheel,
 * Alt+Shift wheel); a group is divided on the first press of a gesture and reused by later
 * presses. Each later step finds the group holding the active window and moves its windows in the
 * Z order with SetWindowPos relative to a neighbouring group, then updates the list through
 * SwitchGroup, or for the wheel by removing and reinserting the group. Releasing Ctrl or Alt
 * resets the counters so the next gesture divides again, and may activate the first window of
 * group 0.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Collections;

using DesktopWindows;
using WindowsGroups;
using PushAndPullPGlobalHooks;
using Common;
using System.Threading; 
using System.Drawing.Imaging;
using System.Runtime;

namespace PushAndPullSwitching
{
    public class PushAndPullSwitching : System.Windows.Forms.Form
    {
        /// <summary>
        /// SWP_NOACTIVATE: the window changes its Z position without being activated, so the
        /// gesture's active window is not changed by the restacking calls.
        /// </summary>
        private const uint SwpNoActivate = 0x0010;
        /// <summary>
        /// No flags, so SetWindowPos also activates the window; it is used only where a group's
        /// first window is raised to the very top as the new first group.
        /// </summary>
        private const uint SwpDefault = 0;

        /// <summary>
        /// Designer container that owns the context menu and the tray icon, so Dispose frees both.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ContextMenuStrip PushAndPullcontextMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
        private System.Windows.Forms.NotifyIcon PushAndPullnotifyIcon;
        private System.Windows.Forms.ToolStripMenuItem pushAndPullSwitchingSettingToolStripMenuItem;

        /// <summary>
        /// Assigned in the constructor after the window handle exists; messages can reach WndProc
        /// while it is still null, which is why WndProc checks it.
        /// </summary>
        private GlobalHooks m_GlobalHooks = null;
        //Push And Pull Ctrl Windows
        private int restackingtime;
        /// <summary>
        /// Ctrl+Up presses since Ctrl went down; only the first divides PushAndPullGroup, later
        /// ones reuse it, and Ctrl release puts it back to 0 (restackingtime does the same for
        /// Ctrl+Shift+Up and Restacking).
        /// </summary>
        private int pushandpulltime;
        //Push And Pull wheel
        bool isaltshiftpress;
        /// <summary>
        /// Set by any key down that carries Alt and cleared by every other key down; the wheel
        /// handler does nothing while it is false.
        /// </summary>
        bool isaltpress;
        /// <summary>
        /// Notches in the latest wheel event; integer division drops partial notches, so a delta of
        /// 60 gives 0 and 240 gives 2.
        /// </summary>
        private int wheelnumber;
        /// <summary>
        /// Running notch sum since Alt went down; turns of +1, +1, -1 give 1, 2, 1, so the third
        /// turn pulls because 1 is less than 2.
        /// </summary>
        private int rotatednumber;
        /// <summary>
        /// Value of rotatednumber after the last wheel step; a larger new sum means push, a
        /// smaller one means pull, equal does nothing.
        /// </summary>
        private int lastwheelstate;
        /// <summary>
        /// Key downs under Alt without Shift, auto-repeat included; only the first divides
        /// PPMWPushAndPull, and Alt release resets it to 0.
        /// </summary>
        private int altpushandpulltime;
        /// <summary>
        /// Same as altpushandpulltime but for Alt+Shift and PPMWRestacking.
        /// </summary>
        private int altrestackingtime;

        /// <summary>
        /// Read once at construction and passed to every group division; a later change of the
        /// setting is not seen until the next start.
        /// </summary>
        private double overlappingratio;

        /// <summary>
        /// Each list holds groups that are ArrayLists of Window; the first window of group 0 is the
        /// one ReleasePushAndPull activates. These two serve the Alt+Shift and the Alt wheel
        /// gestures.
        /// </summary>
        private ArrayList PPMWRestacking = new ArrayList();
        private ArrayList PPMWPushAndPull = new ArrayList();
        /// <summary>
        /// PushAndPullGroup serves Ctrl+Up/Down and Restacking serves Ctrl+Shift+Up/Down; all four
        /// keep their content between gestures until divided again.
        /// </summary>
        private ArrayList PushAndPullGroup = new ArrayList();
        private ArrayList Restacking = new ArrayList();

        /// <summary>
        /// Frees the designer components (menu and tray icon) only on explicit disposal, then lets
        /// the base form release its handle.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the tray icon with its context menu; the form starts minimized and off the
        /// taskbar and the Load handler hides it, so the tray icon is the only visible interface.
        /// Exit is also bound to Ctrl+E.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PushAndPullSwitching));
            this.PushAndPullcontextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.pushAndPullSwitchingSettingToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.PushAndPullnotifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.PushAndPullcontextMenuStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // PushAndPullcontextMenuStrip
            // 
            this.PushAndPullcontextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.exitToolStripMenuItem,
            this.pushAndPullSwitchingSettingToolStripMenuItem});
            this.PushAndPullcontextMenuStrip.Name = "PushAndPullcontextMenuStrip";
            this.PushAndPullcontextMenuStrip.Size = new System.Drawing.Size(226, 48);
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.E | System.Windows.Forms.Keys.Control)));
            this.exitToolStripMenuItem.Size = new System.Drawing.Size(225, 22);
            this.exitToolStripMenuItem.Text = "Exit";
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // pushAndPullSwitchingSettingToolStripMenuItem
            // 
            this.pushAndPullSwitchingSettingToolStripMenuItem.Name = "pushAndPullSwitchingSettingToolStripMenuItem";
            this.pushAndPullSwitchingSettingToolStripMenuItem.Size = new System.Drawing.Size(225, 22);
            this.pushAndPullSwitchingSettingToolStripMenuItem.Text = "Push-And-Pull Switching Setting";
            // 
            // PushAndPullnotifyIcon
            // 
            this.PushAndPullnotifyIcon.ContextMenuStrip = this.PushAndPullcontextMenuStrip;
            this.PushAndPullnotifyIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("PushAndPullnotifyIcon.Icon")));
            this.PushAndPullnotifyIcon.Text = "PushAndPullSwitching";
            this.PushAndPullnotifyIcon.Visible = true;
            // 
            // PushAndPullSwitching
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(292, 288);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PushAndPullSwitching";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "PushAndPullSwitching";
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            this.Load += new System.EventHandler(this.PushAndPullSwitching_Load);
            this.PushAndPullcontextMenuStrip.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        /// <summary>
        /// Wires the shell, keyboard and wheel hooks to the handlers and starts them; the form
        /// itself only serves as the window whose messages feed the hooks.
        /// </summary>
        public PushAndPullSwitching()
        {
            InitializeComponent();

            // Reading this.Handle creates the window handle at this point, so its first messages
            // pass through WndProc before m_GlobalHooks is assigned.
            m_GlobalHooks = new GlobalHooks(this.Handle);
            m_GlobalHooks.Shell.WindowActivated += new GlobalHooks.WindowEventHandler(_GlobalHooks_ShellWindowActivated);
            m_GlobalHooks.KeyboardLL.KeyDownEvent += new System.Windows.Forms.KeyEventHandler(this.KeyBoardLL_KeyDown);
            m_GlobalHooks.KeyboardLL.KeyUpEvent += new System.Windows.Forms.KeyEventHandler(this.KeyBoardLL_KeyUp);
            m_GlobalHooks.MouseLL.MouseWheel += new System.Windows.Forms.MouseEventHandler(this.MouseLL_MouseWheel);

            // Started only after all four handlers are attached.
            m_GlobalHooks.Shell.Start();
            m_GlobalHooks.KeyboardLL.Start();
            m_GlobalHooks.MouseLL.Start();

            overlappingratio = global::PushAndPullSwitching.Properties.Settings.Default.overlappingratio;
 
        }
        #region OVERRIDES

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
        }

        /// <summary>
        /// Every message goes to the hooks first and then to the default handling, so both see it.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
             
            // IMPORTANT: Pass messages along
            if (m_GlobalHooks != null)
               m_GlobalHooks.ProcessWindowMessage(ref m);

            base.WndProc(ref m);
        }
        #endregion OVERRIDES
        #region EVENT HANDLERS
        /// <summary>
        /// Listen to the acitvated Shell message
        /// </summary>
        /// <param name="Handle"></param>
        private void _GlobalHooks_ShellWindowActivated(IntPtr Handle)
        {
            // Zero handles are ignored; any other activated window is handed to SetActiveWindows
            // on Desktop.Empty.
            if (Handle != IntPtr.Zero)
            {
                Desktop desktopwindows = Desktop.Empty;
                desktopwindows.SetActiveWindows(Handle);
            }
        }
        /// <summary>
        /// key down hook
        /// </summary>
        private void KeyBoardLL_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // Cleared on every key down, and isaltpress on Alt release, so a wheel turn after Alt
            // is released is ignored.
            isaltshiftpress = false;
            isaltpress = false;
            //restacking use ctrl+shift+up, ctrl+shift+down; push-and-pull use ctrl+up,ctrl+down
            if (e.Control)
            {
                //restacking
                if (e.Shift)
                {
                    //up
                    if (e.KeyCode == System.Windows.Forms.Keys.Up)
                    {
                        restackingtime++;
                        // Only the first Up of a Ctrl+Shift gesture divides, so later presses keep
                        // working on the list they have already reordered; ReStackingKeyUp runs on
                        // every Up, the first one included.
                        if (restackingtime == 1)
                        {
                            DivideClusterGroups(ref Restacking, overlappingratio);
                        }
                        ReStackingKeyUp(ref Restacking);
                    }
                    //down
                    else if (e.KeyCode == System.Windows.Forms.Keys.Down)
                    {
                        
                        //down not need to divide groups
                        ReStackingKeyDown(ref Restacking);
  
                    }
                }
                //push and pull
                else
                {
                    //push
                    if (e.KeyCode == System.Windows.Forms.Keys.Up)
                    {
                        pushandpulltime++;
                        // Same pattern for Ctrl+Up: divide once per gesture, then push on each
                        // press, the first included.
                        if (pushandpulltime == 1)
                        {
                             DivideWindowsGroups(ref PushAndPullGroup, overlappingratio);                           
                        }
                        PushGroup(ref PushAndPullGroup);
                    }
                    //pull
                    else if (e.KeyCode == System.Windows.Forms.Keys.Down)
                    {
                        //pull down not need to divide groups
                        PullGroup(ref PushAndPullGroup);
                    }
                    
                }
            }
            // Checked apart from the Ctrl branch, so a key down carrying both Ctrl and Alt runs
            // both parts. Alt key downs only divide; the moves happen in the wheel handler.
            if (e.Alt)
            {
                isaltpress = true;
                // Shift picks which list the wheel will move; isaltshiftpress then stays true
                // until the next key down clears it or Alt is released.
                if (e.Shift)
                {
                    isaltshiftpress = true;
                    altrestackingtime++;
                    if (altrestackingtime == 1)
                    {
                        DivideClusterGroups(ref PPMWRestacking, overlappingratio);
                    }
                }
                else
                {
                    altpushandpulltime++;
                    if (altpushandpulltime == 1)
                    {
                        DivideWindowsGroups(ref PPMWPushAndPull, overlappingratio);
                    }
                }
              

            }

        }
        /// <summary>
        /// key up hook to checke wheter the keys are pressed
        /// </summary>
        private void KeyBoardLL_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // Releasing Ctrl ends both Ctrl gestures: the top group's first window of each list
            // that an Up divided since Ctrl went down is activated, so another Ctrl shortcut
            // activates nothing, and counters go back to 0 so the next gesture divides again.
            if (e.KeyCode == Keys.RControlKey || e.KeyCode == Keys.LControlKey)
            {
                if (restackingtime > 0 && Restacking.Count > 0)
                {
                    ReleasePushAndPull(ref Restacking);
                }
                restackingtime = 0;
                if (pushandpulltime > 0 && PushAndPullGroup.Count > 0)
                {
                    ReleasePushAndPull(ref PushAndPullGroup);
                }
                pushandpulltime = 0;
            }
            // Releasing Alt ends both wheel gestures, so a later wheel turn is ignored, resets the
            // wheel tally so the next gesture starts from 0, and releases the list that the wheel
            // takes while Alt is held, the Alt+Shift one after Shift was pressed.
            if (e.KeyCode == Keys.LMenu || e.KeyCode == System.Windows.Forms.Keys.RMenu)
            {
                isaltpress = false;
                rotatednumber = 0;
                lastwheelstate = 0;
                altrestackingtime = 0;
                // Only one of the two wheel lists is released, chosen by the last key down; the
                // other keeps its content unchanged.
                if (isaltshiftpress && PPMWRestacking.Count > 0)
                {
                    ReleasePushAndPull(ref PPMWRestacking);
                }
                altpushandpulltime = 0;
                if (!isaltshiftpress && PPMWPushAndPull.Count > 0)
                {
                    ReleasePushAndPull(ref PPMWPushAndPull);
                }
            }
            
        }
        /// <summary>
        /// mouse wheel to deal with push and pull event
        /// </summary>
        private void MouseLL_MouseWheel(object sender, System.Windows.Forms.MouseEventArgs e)
        {

            wheelnumber = e.Delta / 120;
            // Wheel events outside an Alt gesture change nothing, not even the running sum.
            if (isaltpress)
            {
                // The sum grows only while Alt is held; it is reset on Alt release.
                rotatednumber = rotatednumber + wheelnumber;
                //Restacking
                if (isaltshiftpress)
                {
                    // The whole running sum is passed, not the step; MouseWheelPushAndPull
                    // compares it with lastwheelstate, so a zero-notch event moves nothing.
                    MouseWheelPushAndPull(ref PPMWRestacking, rotatednumber);
                }
                //push and pull
                else
                {
                    MouseWheelPushAndPull(ref PPMWPushAndPull, rotatednumber);
                }

            }
            
        }

        #endregion EVENT HANDLERS

        #region Window groups

        /// <summary>
        /// Divides the windows of the foreground window's screen into groups, starting from the
        /// foreground window, and puts them into resGroups.
        /// </summary>
        private void DivideWindowsGroups(ref ArrayList resGroups, double overlappingratio)
        {
            WindowsGroup wg = new WindowsGroup();
            Desktop desktopwindows = Desktop.DesktopWindows;

            // With no desktop or no foreground window resGroups is left untouched, so the next
            // press works on the previous gesture's list.
            if (desktopwindows != null && desktopwindows.ForegroundWindow != null)
            {
                // Cleared before the screen lookup, so a screen index out of range leaves
                // resGroups empty and every later press does nothing.
                resGroups.Clear();
                Cluster pc = new Cluster();
                ArrayList screenWindows = new ArrayList();
                // screenWindows gets one list of windows per screen; the foreground window's list
                // is picked next.
                pc.DivideWindowsByScreen(Screen.AllScreens, ref screenWindows);
                // A result outside 0 to screenWindows.Count - 1, such as -1, skips the division.
                int index = wg.GetDefinitionActiveWindowGroupIndex(desktopwindows.ForegroundWindow.Handle, screenWindows);

                if (index >= 0 && index < screenWindows.Count)
                {
                    ArrayList lastestGroup = (ArrayList)screenWindows[index];
                    wg.DivideGroups(desktopwindows.ForegroundWindow, lastestGroup, resGroups, overlappingratio);
                }
            }
        }
        #endregion Window groups

        #region silhouette clusters groups
        /// <summary>
        /// Divides the first cluster returned by DivideCluster, starting from that cluster's first
        /// window, and then trims group 0 to that window alone.
        /// </summary>
        private void DivideClusterGroups(ref ArrayList resGroups, double overlappingratio)
        {
            Cluster pc = new Cluster();
            ArrayList res = new ArrayList();
            pc.DivideCluster(ref res);
            int silNumber = res.Count;
            if (silNumber > 0)
            {
                ArrayList siClGroup = (ArrayList)res[0];
                // A cluster of zero or one window leaves resGroups unchanged, with the previous
                // gesture's groups.
                if (siClGroup.Count > 1)
                {
                    Window lastestActWin = (Window)siClGroup[0];
                    resGroups.Clear();
                    WindowsGroup pg = new WindowsGroup();
                    pg.DivideGroups(lastestActWin, siClGroup, resGroups, overlappingratio);
         
                    // Group 0 is cut to its first window, so for a first group [A, B, C] only [A]
                    // stays and B and C belong to no group in resGroups.
                    ArrayList temp = (ArrayList)resGroups[0];
                    int size = temp.Count;
                    if (size > 1)
                    {
                        temp.RemoveRange(1, size - 1);
                    }
                }
            }
        }

        #endregion silhouette clusters groups




        //Pop Groups
        #region pop groups
        private void ReStackingKeyUp(ref ArrayList oplayers)
        {
            // Moves only the first window of the active group below the last window of the next
            // group, then calls SwitchGroup with the current and next index.
            Desktop mdesktop = Desktop.DesktopWindows;
            Window act_win = mdesktop.GetDefinitionActiveWindow();
            WindowsGroup pg = new WindowsGroup();
            int currentIndex = -1;
            // With no active window, group 0's first window is activated and group 0 is treated as
            // the current one.
            if (act_win != null)
            {
                currentIndex = pg.GetDefinitionActiveWindowGroupIndex(act_win.Handle, oplayers);
            }
            else
            {
                if (oplayers.Count > 0)
                {
                    ArrayList sta = (ArrayList)oplayers[0];
                    mdesktop.SetActiveWindows(((Window)(sta[0])).Handle);
                }
                currentIndex = 0;
            }


            int totalGroups = oplayers.Count;
            //when window has been deleted or closed
            if (totalGroups > 0 && currentIndex > -1 && currentIndex < oplayers.Count - 1)
            {
                ArrayList cstartup = (ArrayList)oplayers[currentIndex];
                ArrayList nwstartup = (ArrayList)oplayers[currentIndex + 1];
                int size2 = nwstartup.Count;
                Window nwstack = (Window)nwstartup[size2 - 1];
                Window csreposition = (Window)cstartup[0];
                // Passing the window's own Left, Top, Width and Height keeps its place and size;
                // only its Z position changes, to just below nwstack.
                User32.SetWindowPos(csreposition.Handle, nwstack.Handle, csreposition.Left, csreposition.Top, csreposition.Width, csreposition.Height, SwpNoActivate);

                pg.SwitchGroup(currentIndex, currentIndex + 1, ref oplayers);

            }
        }
        /// <summary>
        /// Mirror of ReStackingKeyUp that moves the first window of the active group one place up
        /// instead, then calls SwitchGroup with the current and previous index.
        /// </summary>
        private void ReStackingKeyDown(ref ArrayList oplayers)
        {
            Desktop mdesktop = Desktop.DesktopWindows;
            Window act_win = mdesktop.GetDefinitionActiveWindow();

            WindowsGroup pg = new WindowsGroup();
            int currentIndex = -1;
            if (act_win != null)
            {
                currentIndex = pg.GetDefinitionActiveWindowGroupIndex(act_win.Handle, oplayers);
            }
            else
            {
                if (oplayers.Count > 0)
                {
                    ArrayList sta = (ArrayList)oplayers[0];
                    mdesktop.SetActiveWindows(((Window)(sta[0])).Handle);
                }
                currentIndex = 0;
            }

            int totalGroups = oplayers.Count;
            //when window has been deleted or closed
            if (totalGroups > 0 && currentIndex > 0 && currentIndex <= oplayers.Count - 1)
            {
                ArrayList cstartup = (ArrayList)oplayers[currentIndex];
                if (currentIndex == 1)
                {
                    Window csreposition = (Window)cstartup[0];
                    // IntPtr.Zero as insert-after handle raises the window to the top, and the
                    // empty flag set also activates it.
                    User32.SetWindowPos(csreposition.Handle, IntPtr.Zero, csreposition.Left, csreposition.Top, csreposition.Width, csreposition.Height, SwpDefault);
                }
                else
                {
                    // For currentIndex 3 the window goes just below the last window of group 1,
                    // which puts it between groups 1 and 2.
                    ArrayList lastStackGroup = (ArrayList)oplayers[currentIndex - 2];
                    int lsize = lastStackGroup.Count;
                    Window lastStack = (Window)lastStackGroup[lsize - 1];
                    Window csreposition = (Window)cstartup[0];
                    User32.SetWindowPos(csreposition.Handle, lastStack.Handle, csreposition.Left, csreposition.Top, csreposition.Width, csreposition.Height, SwpNoActivate);
                }
                pg.SwitchGroup(currentIndex, currentIndex - 1, ref    oplayers);

            }
        }

        //push
        private void PushGroup(ref ArrayList opGroup)
        {
            // Pushes the whole active group: its first window goes below the next group's last
            // window, and each further window below the one before it, keeping the group's inner
            // order. For group [A, B] with next group [C, D] the Z order becomes C, D, A, B.
            Desktop mdesktop = Desktop.DesktopWindows;
            if (mdesktop != null)
            {
                WindowsGroup pg = new WindowsGroup();
                Window act_win = mdesktop.GetDefinitionActiveWindow();

                int currentIndex = -1;
                if (act_win != null)
                {
                    currentIndex = pg.GetDefinitionActiveWindowGroupIndex(act_win.Handle, opGroup);
                }
                else
                {
                    if (opGroup.Count > 0)
                    {
                        ArrayList sta = (ArrayList)opGroup[0];
                        mdesktop.SetActiveWindows(((Window)(sta[0])).Handle);
                    }
                    currentIndex = 0;
                }

                // At least two groups are needed, and the last group cannot be pushed further;
                // unlike the wheel, Ctrl+Up does not wrap around.
                if (opGroup.Count > 1 && currentIndex > -1 && currentIndex < opGroup.Count - 1)
                {
                    ArrayList  cstartup = (ArrayList)opGroup[currentIndex];
                    int size0 = cstartup.Count;
                    ArrayList nwstartup = (ArrayList)opGroup[currentIndex + 1];
                    int size1 = nwstartup.Count;
                    Window csreposition, nwstack;
                    nwstack = (Window)nwstartup[size1 - 1];
                    csreposition = (Window)cstartup[0];
                    User32.SetWindowPos(csreposition.Handle, nwstack.Handle, csreposition.Left, csreposition.Top, csreposition.Width, csreposition.Height, SwpNoActivate);

                    if (size0 > 1)
                    {
                        for (var j = 1; j < size0; j++)
                        {
                            // Chains each window under its predecessor, so the group stays
                            // together in its own order.
                            csreposition = (Window)cstartup[j];
                            Window scstack = (Window)cstartup[j - 1];
                            User32.SetWindowPos(csreposition.Handle, scstack.Handle, csreposition.Left, csreposition.Top, csreposition.Width, csreposition.Height, SwpNoActivate);
                        }
                    }
                    // SwitchGroup is called only after every window of the group has been moved.
                    pg.SwitchGroup(currentIndex, currentIndex + 1, ref opGroup);

                }
            }
        }


        //pull
        private void PullGroup(ref ArrayList opGroup)
        {
            // Pulls the whole active group one place up, keeping its inner order; group 0 cannot
            // be pulled further and Ctrl+Down does not wrap around.
            Desktop mdesktop = Desktop.DesktopWindows;
            if (mdesktop != null)
            {
                WindowsGroup pg = new WindowsGroup();
                Window act_win = mdesktop.GetDefinitionActiveWindow();

                int currentIndex = -1;
                if (act_win != null)
                {
                    currentIndex = pg.GetDefinitionActiveWindowGroupIndex(act_win.Handle, opGroup);
                }
                else
                {
                    if (opGroup.Count > 0)
                    {
                        ArrayList sta = (ArrayList)opGroup[0];
                        mdesktop.SetActiveWindows(((Window)(sta[0])).Handle);
                    }
                    currentIndex = 0;
                }

                if (opGroup.Count > 1 && currentIndex > 0 && currentIndex <= opGroup.Count - 1)
                {

                    ArrayList cstartup = (ArrayList)opGroup[currentIndex];
                    int size0 = cstartup.Count;

                    Window csreposition, lastStack;
                    // Pulling group 1 makes it first, so its first window is raised to the top and
                    // activated, and the rest follow below it.
                    if (currentIndex == 1)
                    {
                        csreposition = (Window)cstartup[0];
                        User32.SetWindowPos(csreposition.Handle, IntPtr.Zero, csreposition.Left, csreposition.Top, csreposition.Width, csreposition.Height, SwpDefault);
                        if (size0 > 1)
                        {
                            for (var j = 1; j < size0; j++)
                            {
                                csreposition = (Window)cstartup[j];
                                Window cstack = (Window)cstartup[j - 1];
                                User32.SetWindowPos(csreposition.Handle, cstack.Handle, csreposition.Left, csreposition.Top, csreposition.Width, csreposition.Height, SwpNoActivate);
                            }
                        }
                    }
                    else
                    {
                        // For currentIndex 2 with groups [A], [B] and [C, D], C goes below A and D
                        // below C, giving A, C, D, B.
                        ArrayList lastStackGroup = (ArrayList)opGroup[currentIndex - 2];
                        int lsize = lastStackGroup.Count;
                        lastStack = (Window)lastStackGroup[lsize - 1];
                        csreposition = (Window)cstartup[0];
                        User32.SetWindowPos(csreposition.Handle, lastStack.Handle, csreposition.Left, csreposition.Top, csreposition.Width, csreposition.Height, SwpNoActivate);
                        for (var j = 1; j < size0; j++)
                        {
                            csreposition = (Window)cstartup[j];
                            Window cstack = (Window)cstartup[j - 1];
                            User32.SetWindowPos(csreposition.Handle, cstack.Handle, csreposition.Left, csreposition.Top, csreposition.Width, csreposition.Height, SwpNoActivate);
                        }
                    }
                    pg.SwitchGroup(currentIndex, currentIndex - 1, ref opGroup);

                }
            }
        }

        /// <summary>
        /// Raises the next group to the top, then groups currentIndex - 1 down to 0, leaving the
        /// current group where it is. Within each group the windows are raised from last to first,
        /// so the first one ends highest; for groups [A], [B], [C] with current group 1, C is
        /// raised and then A, giving A, C above B.
        /// </summary>
        private void FixPushGroup(ref ArrayList opGroup)
        {
            Desktop mdesktop = Desktop.DesktopWindows;
            if (mdesktop != null)
            {
                WindowsGroup pg = new WindowsGroup();
                Window act_win = mdesktop.GetDefinitionActiveWindow();

                int currentIndex = -1;
                if (act_win != null)
                {
                    currentIndex = pg.GetDefinitionActiveWindowGroupIndex(act_win.Handle, opGroup);
                }
                else
                {
                    if (opGroup.Count > 0)
                    {
                        ArrayList sta = (ArrayList)opGroup[0];
                        mdesktop.SetActiveWindows(((Window)(sta[0])).Handle);
                    }
                    currentIndex = 0;
                }

                if (opGroup.Count > 1 && currentIndex > -1 && currentIndex < opGroup.Count - 1)
                {
                    ArrayList cstartup = (ArrayList)opGroup[currentIndex + 1];
                    int size = cstartup.Count;
                    // Each call puts the window on top, so walking backwards leaves cstartup[0]
                    // highest.
                    for (var j = size - 1; j >= 0; j--)
                    {
                        Window csreposition = (Window)cstartup[j];
                        User32.SetWindowPos(csreposition.Handle, IntPtr.Zero, csreposition.Left, csreposition.Top, csreposition.Width, csreposition.Height, SwpNoActivate);
                    }
                    if (currentIndex > 0)
                    {
                        for (var n = currentIndex - 1; n >= 0; n--)
                        {
                            ArrayList cstartup1 = (ArrayList)opGroup[n];
                            for (var j = cstartup1.Count - 1; j >= 0; j--)
                            {
                                Window csreposition = (Window)cstartup1[j];
                                User32.SetWindowPos(csreposition.Handle, IntPtr.Zero, csreposition.Left, csreposition.Top, csreposition.Width, csreposition.Height, SwpNoActivate);
                            }
                        }
                    }


                    pg.SwitchGroup(currentIndex, currentIndex + 1, ref opGroup);

                }

            }

        }
        #endregion //pop groups

        //push and pull using mouse wheels
        #region Mouse wheel push and pull
        private void MouseWheelPushAndPull(ref ArrayList oplayers, int numberrotatedwheel)
        {
            // Wheel form of push and pull that moves the whole active group one place per event,
            // even for a multi-notch turn such as a delta of 360. Unlike the key paths it wraps at
            // both ends of the list.
            Desktop mdesktop = Desktop.DesktopWindows;
            Window act_win = mdesktop.GetDefinitionActiveWindow();

            WindowsGroup pg = new WindowsGroup();
            int currentIndex = -1;
            if (act_win != null)
            {
                currentIndex = pg.GetDefinitionActiveWindowGroupIndex(act_win.Handle, oplayers);
            }
            else
            {
                if (oplayers.Count > 0)
                {
                    ArrayList sta = (ArrayList)oplayers[0];
                    mdesktop.SetActiveWindows(((Window)(sta[0])).Handle);
                }
                currentIndex = 0;
            }

            int totalGroups = oplayers.Count;
            // A currentIndex of -1 (active window in no group) moves nothing, as in the other paths.
            if (totalGroups > 0 && currentIndex > -1)
            {
                ArrayList cstartup = (ArrayList)oplayers[currentIndex];
                int size = cstartup.Count;
                if (numberrotatedwheel > lastwheelstate)
                {
                    // The last group has no group below it in the list, so it is raised to the top
                    // instead, which matches its move to index 0 below.
                    if (currentIndex == (oplayers.Count - 1))
                    {
                        Window nwstack, csreposition;
                        csreposition = (Window)cstartup[0];
                        User32.SetWindowPos(csreposition.Handle, IntPtr.Zero, csreposition.Left, csreposition.Top, csreposition.Width, csreposition.Height, SwpNoActivate);
                        if (size > 1)
                        {
                            for (var j = 1; j < size; j++)
                            {
                                csreposition = (Window)cstartup[j];
                                nwstack = (Window)cstartup[j - 1];
                                User32.SetWindowPos(csreposition.Handle, nwstack.Handle, csreposition.Left, csreposition.Top, csreposition.Width, csreposition.Height, SwpNoActivate);
                            }
                        }
                    }
                    else if (currentIndex > -1 && currentIndex < oplayers.Count - 1)
                    {
                        // Same restacking as PushGroup: below the next group's last window, then
                        // chained.
                        ArrayList cstartup1 = (ArrayList)oplayers[currentIndex + 1];
                        int size0 = cstartup1.Count;
                        Window nwstack, csreposition;
                        nwstack = (Window)cstartup1[size0 - 1];
                        csreposition = (Window)cstartup[0];
                        User32.SetWindowPos(csreposition.Handle, nwstack.Handle, csreposition.Left, csreposition.Top, csreposition.Width, csreposition.Height, SwpNoActivate);
                        if (size > 1)
                        {
                            for (var j = 1; j < size; j++)
                            {
                                csreposition = (Window)cstartup[j];
                                Window cstack = (Window)cstartup[j - 1];
                                User32.SetWindowPos(csreposition.Handle, cstack.Handle, csreposition.Left, csreposition.Top, csreposition.Width, csreposition.Height, SwpNoActivate);
                            }
                        }
                    }
                    // The group moves one place down; the modulo takes the last group to the top,
                    // e.g. with 3 groups index 2 goes to 0 and the other two move down one place.
                    oplayers.RemoveAt(currentIndex);
                    oplayers.Insert((currentIndex + 1) % totalGroups, cstartup);

                }
                else if (numberrotatedwheel < lastwheelstate)
                {
                    // Group 0 wraps to the end: its first window goes below the last window of the
                    // last group, and the rest are chained under it.
                    if (currentIndex == 0)
                    {
                        ArrayList lastStackGroup = (ArrayList)oplayers[totalGroups - 1];
                        int lsize = lastStackGroup.Count;

                        Window lastStack, csreposition;
                        lastStack = (Window)lastStackGroup[lsize - 1];
                        csreposition = (Window)cstartup[0];
                        User32.SetWindowPos(csreposition.Handle, lastStack.Handle, csreposition.Left, csreposition.Top, csreposition.Width, csreposition.Height, SwpNoActivate);
                        for (var j = 1; j < size; j++)
                        {
                            csreposition = (Window)cstartup[j];
                            lastStack = (Window)cstartup[j - 1];
                            User32.SetWindowPos(csreposition.Handle, lastStack.Handle, csreposition.Left, csreposition.Top, csreposition.Width, csreposition.Height, SwpNoActivate);
                        }
                    }
                    else if (currentIndex == 1)
                    {
                        Window csreposition;
                        csreposition = (Window)cstartup[0];
                        User32.SetWindowPos(csreposition.Handle, IntPtr.Zero, csreposition.Left, csreposition.Top, csreposition.Width, csreposition.Height, SwpDefault);
                        if (size > 1)
                        {
                            for (var j = 1; j < size; j++)
                            {
                                csreposition = (Window)cstartup[j];
                                Window nwstack = (Window)cstartup[j - 1];
                                User32.SetWindowPos(csreposition.Handle, nwstack.Handle, csreposition.Left, csreposition.Top, csreposition.Width, csreposition.Height, SwpNoActivate);
                            }
                        }
                    }
                    else if (currentIndex > 1 && currentIndex <= oplayers.Count - 1)
                    {
                        // Same as PullGroup for deeper groups: placed below the last window of the
                        // group two places above.
                        ArrayList cstartup1 = (ArrayList)oplayers[currentIndex - 2];
                        int size0 = cstartup1.Count;
                        Window nwstack, csreposition;
                        nwstack = (Window)cstartup1[size0 - 1];
                        csreposition = (Window)cstartup[0];
                        User32.SetWindowPos(csreposition.Handle, nwstack.Handle, csreposition.Left, csreposition.Top, csreposition.Width, csreposition.Height, SwpNoActivate);
                        for (var j = 1; j < size; j++)
                        {
                            csreposition = (Window)cstartup[j];
                            nwstack = (Window)cstartup[j - 1];
                            User32.SetWindowPos(csreposition.Handle, nwstack.Handle, csreposition.Left, csreposition.Top, csreposition.Width, csreposition.Height, SwpNoActivate);
                        }
                    }
                    // Adding totalGroups keeps the index non-negative, e.g. with 3 groups index 0
                    // goes to 2, below the other two.
                    oplayers.RemoveAt(currentIndex);
                    oplayers.Insert((currentIndex - 1 + totalGroups) % totalGroups, cstartup);

                }
                // Updated only when groups exist and hold the active window, so a wheel turn over
                // an empty list is still measured against the older sum.
                lastwheelstate = numberrotatedwheel;
            }

        }
        #endregion //Mouse wheel push and pull

        #region release the operations by setting active windows
        /// <summary>
        /// Brings the first window of group 0 to the foreground unless it is already there; an
        /// empty list does nothing.
        /// </summary>
        private void ReleasePushAndPull(ref ArrayList oplayers)
        {
            if (oplayers.Count > 0)
            {
                ArrayList cstartup = (ArrayList)oplayers[0];
                Window currentAcWin = (Window)cstartup[0];
                Desktop mdesktop = Desktop.DesktopWindows;
                Window foregroundWin = mdesktop.ForegroundWindow;

                // When the foreground window is already that window, the calls are skipped.
                if (mdesktop != null && currentAcWin != null && mdesktop.Count > 0 && (foregroundWin == null || foregroundWin.Handle != currentAcWin.Handle))
                {
                    // -1 is ASFW_ANY, which lets any process set the foreground window; this
                    // thread then sleeps 100 ms and sends "^" through SendKeys before the
                    // foreground calls.
                    User32.AllowSetForegroundWindow(-1);
                    System.Threading.Thread.Sleep(100);
                    SendKeys.Send("^");

                    // Both calls target the same window, and SetActiveWindows then gets its
                    // handle, as the shell hook handler does for activations.
                    User32.SetForegroundWindow(currentAcWin.Handle);
                    User32.SwitchToThisWindow(currentAcWin.Handle, true);
                    mdesktop.SetActiveWindows(currentAcWin.Handle);
                }
            }
        }
        #endregion


        #region Control events
        /// <summary>
        /// Runs only after OK is confirmed; the icon is hidden first so it leaves the tray, then
        /// the three hooks are stopped before the message loop ends.
        /// </summary>
        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("Are you sure you want to exit Push-And-Pull Switching?", "Push-And-Pull Switching", MessageBoxButtons.OKCancel) == DialogResult.OK)
            {
                PushAndPullnotifyIcon.Visible = false;
                m_GlobalHooks.Shell.Stop();
                m_GlobalHooks.KeyboardLL.Stop();
                m_GlobalHooks.MouseLL.Stop();
                Application.Exit();
            }
        }

        /// <summary>
        /// Hides the form on load so that only the tray icon stays visible.
        /// </summary>
        private void PushAndPullSwitching_Load(object sender, EventArgs e)
        {
            this.Hide();
        }
        #endregion
    }
}
