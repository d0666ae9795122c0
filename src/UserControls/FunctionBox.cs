/*
 * Plots a DuckFunction inside a 10 pixel border and lets the user edit it by dragging handles. The
 * curve is sampled at 101 points across 0..1, and each subclass supplies its handles in function
 * units. Pressing within 6 pixels of a handle starts a drag. Each move maps the pointer back to a
 * clamped (x, value) pair and passes it to the subclass's MoveHandle, which writes into the shared
 * DuckFunction; the box then repaints and raises Changed. ASRbox has three handles on a 0..1
 * scale, and Abox has one handle on a 0..2 scale.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using DuckerLibrary;

namespace UserControls
{
    /// <summary>
    /// Draws a DuckFunction's curve over 0..1 with handles that the user drags. Edits go into the
    /// function that it was given.
    /// </summary>
    public abstract class FunctionBox : UserControl
    {
        public delegate void ChangedEventHandler(object sender);
        /// <summary>The user changed the function.</summary>
        public event ChangedEventHandler Changed;

        private const int Border = 10;
        private DuckFunction _function;
        /// <summary>
        /// Holds -1 while no handle is held; otherwise it is the index into HandlePoints.
        /// </summary>
        private int _dragging = -1;

        protected FunctionBox(DuckFunction function)
        {
            _function = function;
            DoubleBuffered = true;
        }

        public DuckFunction Function
        {
            get { return _function; }
            // Replacing the function repaints but does not raise Changed.
            set { _function = value; Invalidate(); }
        }

        /// <summary>The value at the top of the box.</summary>
        protected abstract float MaxValue { get; }

        /// <summary>The handles, as (0..1, value).</summary>
        protected abstract PointF[] HandlePoints { get; }

        protected abstract void MoveHandle(int handle, float x, float value);

        private PointF ToScreen(PointF p)
        {
            // Example: with a 220 by 120 client and MaxValue 1, the point (0.5, 0.25) maps to x =
            // 10 + 0.5 * 200 = 110 and y = 10 + 0.75 * 100 = 85. Values above MaxValue are pinned
            // to the top border.
            return new PointF(Border + p.X * (ClientSize.Width - 2 * Border),
                Border + (1 - Math.Min(p.Y, MaxValue) / MaxValue) * (ClientSize.Height - 2 * Border));
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.DrawRectangle(Pens.Silver, Border, Border, ClientSize.Width - 2 * Border, ClientSize.Height - 2 * Border);
            // The 101 samples step by 0.01 and include both ends, 0 and 1.
            PointF[] curve = Enumerable.Range(0, 101).Select(i => ToScreen(new PointF(i / 100f, _function.ValueAt(i / 100f)))).ToArray();
            using (Pen pen = new Pen(Color.SteelBlue, 2))
                g.DrawLines(pen, curve);
            foreach (PointF p in HandlePoints.Select(ToScreen))
                g.FillRectangle(Brushes.OrangeRed, p.X - 4, p.Y - 4, 8, 8);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button != MouseButtons.Left)
                return;
            PointF[] handles = HandlePoints.Select(ToScreen).ToArray();
            for (int i = 0; i < handles.Length; i++)
            {
                // Where several handles are within reach, the last one wins. For example, with a
                // sustain length of 0, handles 0 and 1 coincide and handle 1 is the one dragged.
                if (Math.Abs(handles[i].X - e.X) <= 6 && Math.Abs(handles[i].Y - e.Y) <= 6)
                    _dragging = i;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (_dragging < 0)
                return;
            float x = Math.Max(0f, Math.Min(1f, (e.X - Border) / (float)(ClientSize.Width - 2 * Border)));
            // This is the inverse of ToScreen, clamped to the box. With a 100 pixel inner height,
            // e.Y = 35 gives 1 - 25/100 = 0.75, times MaxValue.
            float value = Math.Max(0f, Math.Min(1f, 1 - (e.Y - Border) / (float)(ClientSize.Height - 2 * Border))) * MaxValue;
            MoveHandle(_dragging, x, value);
            Invalidate();
            // Changed is raised on every mouse move during a drag, not once per drag.
            Changed?.Invoke(this);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            // Releasing any button ends the drag.
            _dragging = -1;
        }
    }

    /// <summary>
    /// A ducking function: the ends of the attack and the sustain set the lengths and the duck
    /// level, the end of the release its length.
    /// </summary>
    public class ASRbox : FunctionBox
    {
        public ASRbox() : base(new DuckFunction(false))
        {
        }

        public float AttackLength
        {
            get { return Function.AttackLength; }
            // These setters repaint but do not raise Changed.
            set { Function.AttackLength = value; Invalidate(); }
        }

        public float SustainLength
        {
            get { return Function.SustainLength; }
            set { Function.SustainLength = value; Invalidate(); }
        }

        public float ReleaseLength
        {
            get { return Function.ReleaseLength; }
            set { Function.ReleaseLength = value; Invalidate(); }
        }

        public float DuckPercent
        {
            get { return Function.DuckPercent; }
            set { Function.DuckPercent = value; Invalidate(); }
        }

        protected override float MaxValue { get { return 1f; } }

        protected override PointF[] HandlePoints
        {
            get
            {
                DuckFunction f = Function;
                // The x positions are the running ends of each phase. The release handle always
                // sits at value 1.
                return new[]
                {
                    new PointF(f.AttackLength, f.DuckPercent),
                    new PointF(f.AttackLength + f.SustainLength, f.DuckPercent),
                    new PointF(f.AttackLength + f.SustainLength + f.ReleaseLength, 1f)
                };
            }
        }

        /// <summary>
        /// The three lengths together stay within the whole length.
        /// </summary>
        protected override void MoveHandle(int handle, float x, float value)
        {
            DuckFunction f = Function;
            // Example: with attack 0.2, sustain 0.3 and release 0.4, dragging handle 1 to x = 0.7
            // gives sustain = min(0.5, 1 - 0.2 - 0.4) = 0.4. Each length is capped by the room the
            // other two leave.
            if (handle == 0)
                f.AttackLength = Math.Min(x, 1f - f.SustainLength - f.ReleaseLength);
            else if (handle == 1)
                f.SustainLength = Math.Max(0f, Math.Min(x - f.AttackLength, 1f - f.AttackLength - f.ReleaseLength));
            else
                f.ReleaseLength = Math.Max(0f, Math.Min(x - f.AttackLength - f.SustainLength, 1f - f.AttackLength - f.SustainLength));
            // The release handle changes only its length; its level stays at 1.
            if (handle < 2)
                f.DuckPercent = value;
        }
    }

    /// <summary>
    /// A peak function, the "Peak Gain": the handle sets the peak at which the curve reaches the
    /// gain, and the gain, up to 2.
    /// </summary>
    public class Abox : FunctionBox
    {
        public Abox() : base(new DuckFunction(true))
        {
        }

        protected override float MaxValue { get { return 2f; } }

        protected override PointF[] HandlePoints
        {
            get { return new[] { new PointF(Function.AttackLength, Function.DuckPercent) }; }
        }

        protected override void MoveHandle(int handle, float x, float value)
        {
            // Dragging to the left edge gives an attack length of 0.01, so the peak never sits at
            // x = 0.
            Function.AttackLength = Math.Max(x, .01f);
            Function.DuckPercent = value;
        }
    }
}
