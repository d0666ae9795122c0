/*
 * Stacks user controls vertically inside panel1 with a 3-pixel gap, scrolled by its own scroll bar
 * instead of panel autoscroll. _controlList and panel1.Controls are changed together. After each
 * change, scroll bar visibility is checked first, then the panel width, then the positions,
 * because the panel width depends on whether the bar is shown. Most layout steps are routed to the
 * UI thread, so callers on other threads can use them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace UserControls
{
    public partial class UserControlList : UserControl
    {
        const int WM_SETREDRAW = 11;
        /// <summary>
        /// Pixels the stack is shifted upward, taken from the scroll bar value by SetOffset.
        /// </summary>
        int offset = 0;

        [DllImport("user32.dll")]
        public static extern int SendMessage(IntPtr hWnd, Int32 wMsg, bool wParam, Int32 lParam);

        public bool ScrollBarVisible
        {
            get { return vScrollBar1.Visible; }
            set { vScrollBar1.Visible = value; }
        }

        public int PanelHeight
        {
            get { return this.panel1.Height; }
        }

        public int PanelWidth
        {
            get { return this.panel1.Width; }
        }

        /// <summary>
        /// The new control is placed last in the stack.
        /// </summary>
        public void AddControl(UserControl c)
        {
            _controlList.Add(c);

            this.panel1.Controls.Add(c);
            this.CheckScrollBarVisibility();
            this.PanelSizeCheck();

            this.SetControlLocations();
        }

        public void RemoveControl(UserControl c)
        {
            // Can be called from any thread. The changes to the lists and the layout are
            // marshalled to the UI thread.
            InvokeAction(new System.Action(() => {
                _controlList.Remove(c);
                this.panel1.Controls.Remove(c);
            }));

            this.CheckScrollBarVisibility();
            this.PanelSizeCheck();

            this.SetControlLocations();
        }

        public void Clear()
        {
            _controlList.Clear();

            InvokeAction(new System.Action(() =>
            {
                this.panel1.Controls.Clear();
            }));

            this.CheckScrollBarVisibility();
            this.PanelSizeCheck();

            this.SetControlLocations();
        }

        /// <summary>
        /// Shared with subclasses, which read it directly; it should list the same controls as
        /// panel1.Controls.
        /// </summary>
        public List<UserControl> _controlList = new List<UserControl>();

        public UserControlList()
        {
            InitializeComponent();

            this.vScrollBar1.Visible = false;
        }

        internal void SetControlLocations()
        {
            if (this.InvokeRequired)
                this.InvokeAction(new System.Action(() => {
                    ControlLocations();
                }));
            else
                ControlLocations();
        }

        /// <summary>
        /// Places each control 3 pixels below the one before it, the first at 3 minus offset: with
        /// an offset of 20 and heights of 65, the first goes to -17 and the second to 51.
        /// </summary>
        private void ControlLocations()
        {
            for (int index = 0; index < this.panel1.Controls.Count; index++)
            {
                int locY = -this.offset + 3;
                if (index > 0)
                    locY = this.panel1.Controls[index - 1].Location.Y + this.panel1.Controls[index - 1].Height + 3;

                this.panel1.Controls[index].Location = new System.Drawing.Point(3, locY);
            }
        }

        public void CheckScrollBarVisibility()
        {
            if (this.InvokeRequired)
                InvokeAction(new System.Action(() => { ScrollBarVisibility(); }));
            else
                ScrollBarVisibility();
        }

        private void ScrollBarVisibility()
        {
            // Content height is the sum of heights plus one 3-pixel gap per control and one more;
            // three 65-pixel panels give 207, more than a 199-pixel panel, so the bar is shown.
            if ((_controlList.Sum(a => a.Height)+((_controlList.Count+1) * 3) - PanelHeight) > 0)
                this.ScrollBarVisible = true;
            else
            {
                this.ScrollBarVisible = false;
                // Resetting the value to 0 raises ValueChanged, which puts the stack back to the
                // top.
                this.vScrollBar1.Value = 0;
            }
        }
        
        public void CheckControlWidth()
        {
            if (this.InvokeRequired)
                InvokeAction(new System.Action(() => {
                    foreach (var c in _controlList)
                    {
                        if (c.Width != this.PanelWidth - 10)
                            c.Width = this.PanelWidth - 10;
                    }
                }));
            else
                foreach (var c in _controlList)
                {
                    if (c.Width != this.PanelWidth - 10)
                        c.Width = this.PanelWidth - 10;
                }
        }

        private void vScrollBar1_ValueChanged(object sender, EventArgs e)
        {
            SetOffset();
            SetControlLocations();
        }

        private void SetOffset()
        {
            // Maps the scroll range onto the overflow. With 300 pixels of overflow and the default
            // Maximum of 100 and LargeChange of 10, the highest value a user can reach is 91,
            // which gives an offset of 300.
            int height = _controlList.Sum(a => a.Size.Height) + ((_controlList.Count+1) * 3);
            int scrollPanelHeight = panel1.ClientRectangle.Height;
            int diff = height - scrollPanelHeight;
            if (diff > 0)
                this.offset = (int)((double)diff * vScrollBar1.Value/(vScrollBar1.Maximum - (vScrollBar1.LargeChange - 1)));
            else
                this.offset = 0;
        }

        /// <summary>
        /// WM_SETREDRAW with false stops the window from repainting until ResumeDrawing sends it
        /// with true.
        /// </summary>
        public static void SuspendDrawing(Control parent)
        {
                SendMessage(parent.Handle, WM_SETREDRAW, false, 0);
            }

        public static void ResumeDrawing(Control parent)
        {
                SendMessage(parent.Handle, WM_SETREDRAW, true, 0);
        }

        private void UserControlList_Resize(object sender, EventArgs e)
        {
            SetOffset();

            this.CheckScrollBarVisibility();
            this.PanelSizeCheck();
            this.SetControlLocations();
        }

        /// <summary>
        /// Leaves room for the scroll bar when it is shown, so CheckScrollBarVisibility must run
        /// first.
        /// </summary>
        private void PanelSizeCheck()
        {
            InvokeAction(new System.Action(() => {
                if (this.vScrollBar1.Visible)
                    this.panel1.Width = this.Width - this.vScrollBar1.Width - 8;
                else
                    this.panel1.Width = this.Width - 6;
            }));
        }

        private void panel1_Paint(object sender, PaintEventArgs e)
        {

        }

        private void InvokeAction(System.Action a)
        {
            if (this.InvokeRequired)
                this.Invoke(a);
            else
                a();
        }
    }
}
