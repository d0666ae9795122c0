/*
 * Draws a horizontal track with one handle, or two with TwoButtons, for values from 0 to 1. Values
 * map to pixels with half a handle's margin at each end. A mouse press grabs the nearer handle and
 * moves it. Dragging keeps moving it until release, clamping so the left handle never passes the
 * right and raising that handle's event. Setting the value properties from code repaints but
 * raises no event.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace UserControls
{
    /// <summary>
    /// A track bar from 0 to 1 with a left handle and, with TwoButtons, a right one that the
    /// left one can't pass.
    /// </summary>
    public class CustomTrackBar : UserControl
    {
        public delegate void ChangedEventHandler(float value);
        /// <summary>The user dragged the left handle.</summary>
        public event ChangedEventHandler LeftChanged;
        /// <summary>The user dragged the right handle.</summary>
        public event ChangedEventHandler RightChanged;

        /// <summary>
        /// The track is inset by half this width at each end, so handles at 0 and 1 stay inside the
        /// control.
        /// </summary>
        private const int HandleWidth = 8;
        private float _left;
        private float _right;
        private bool _twoButtons;
        // 1 while the left handle is dragged, 2 while the right one is.
        private int _dragging;

        public CustomTrackBar()
        {
            DoubleBuffered = true;
        }

        public float LeftVal
        {
            get { return _left; }
            set { _left = value; Invalidate(); }
        }

        public float RightVal
        {
            get { return _right; }
            set { _right = value; Invalidate(); }
        }

        public bool TwoButtons
        {
            get { return _twoButtons; }
            set { _twoButtons = value; Invalidate(); }
        }

        private int X(float value)
        {
            // Out-of-range values are clamped. With a width of 108 the usable span is 100, so 0.5
            // maps to 4 + 50 = 54.
            return HandleWidth / 2 + (int)(Math.Max(0f, Math.Min(1f, value)) * (ClientSize.Width - HandleWidth));
        }

        private float Value(int x)
        {
            // Inverse of X: pixel 54 at width 108 gives 50 / 100 = 0.5. Math.Max(1, …) avoids
            // dividing by zero when the control is narrower than a handle.
            return Math.Max(0f, Math.Min(1f, (x - HandleWidth / 2) / (float)Math.Max(1, ClientSize.Width - HandleWidth)));
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            int middle = ClientSize.Height / 2;
            e.Graphics.DrawLine(Pens.DimGray, HandleWidth / 2, middle, ClientSize.Width - HandleWidth / 2, middle);
            DrawHandle(e.Graphics, _left, Brushes.OrangeRed);
            if (_twoButtons)
                DrawHandle(e.Graphics, _right, Brushes.SteelBlue);
        }

        private void DrawHandle(Graphics g, float value, Brush brush)
        {
            g.FillRectangle(brush, X(value) - HandleWidth / 2, 2, HandleWidth, ClientSize.Height - 4);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button != MouseButtons.Left)
                return;
            // The nearer handle wins, and ties go to the left. With one handle the left is always
            // taken.
            _dragging = _twoButtons && Math.Abs(e.X - X(_right)) < Math.Abs(e.X - X(_left)) ? 2 : 1;
            Drag(Value(e.X));
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // Events fire on every move during a drag, even when the value is unchanged.
            if (_dragging != 0)
                Drag(Value(e.X));
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            _dragging = 0;
        }

        private void Drag(float value)
        {
            if (_dragging == 1)
            {
                // Only in two-button mode is the left handle held at or below the right.
                LeftVal = _twoButtons ? Math.Min(value, _right) : value;
                LeftChanged?.Invoke(_left);
            }
            else
            {
                // Reached only in two-button mode. The right handle is held at or above the left.
                RightVal = Math.Max(value, _left);
                RightChanged?.Invoke(_right);
            }
        }
    }
}
