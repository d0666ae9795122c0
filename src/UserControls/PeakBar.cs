using System;
using System.Drawing;
using System.Windows.Forms;

namespace UserControls
{
    /// <summary>
    /// The kinds of PeakBar, as the ints that PeakBar.Type holds.
    /// </summary>
    public static class PeakBarType
    {
        /// <summary>A volume with its Min..Max range, which the user drags.</summary>
        public const int VolumeBar = 0;
        /// <summary>A target's peak against its duck threshold.</summary>
        public const int DuckerBar = 1;
        public const int DUCKER = 2;
        /// <summary>A trigger's peak against its trigger threshold.</summary>
        public const int TRIGGER = 3;
    }

    /// <summary>
    /// A level from 0 to 1: a volume and its range, or a peak against a threshold.
    /// </summary>
    public class PeakBar : UserControl
    {
        public delegate void ChangedEventHandler(object sender);
        /// <summary>The user dragged Min or Max.</summary>
        public event ChangedEventHandler Changed;

        private float _level;
        private float _threshold = -1f;
        private float _min = -1f;
        private float _max = -1f;
        // 1 while Min is dragged, 2 while Max is.
        private int _dragging;

        public PeakBar()
        {
            DoubleBuffered = true;
        }

        public int Type { get; set; }

        /// <summary>-1: not set.</summary>
        public float Min
        {
            get { return _min; }
            set { _min = value; Invalidate(); }
        }

        /// <summary>-1: not set.</summary>
        public float Max
        {
            get { return _max; }
            set { _max = value; Invalidate(); }
        }

        public void Redraw(float level)
        {
            _level = level;
            Invalidate();
        }

        public void Redraw(float level, float threshold)
        {
            _threshold = threshold;
            Redraw(level);
        }

        private int X(float value)
        {
            return (int)(Math.Max(0f, Math.Min(1f, value)) * (ClientSize.Width - 1));
        }

        private float Value(int x)
        {
            return Math.Max(0f, Math.Min(1f, x / (float)Math.Max(1, ClientSize.Width - 1)));
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            int h = ClientSize.Height;
            if (Type == PeakBarType.VolumeBar)
            {
                g.FillRectangle(Brushes.SteelBlue, 0, 0, X(_level), h);
                using (Pen pen = new Pen(Color.DarkOrange, 2))
                {
                    if (_min >= 0)
                        g.DrawLine(pen, X(_min), 0, X(_min), h);
                    if (_max >= 0)
                        g.DrawLine(pen, X(_max), 0, X(_max), h);
                }
            }
            else
            {
                Brush brush = _level <= _threshold ? Brushes.Gray : Type == PeakBarType.TRIGGER ? Brushes.OrangeRed : Brushes.SeaGreen;
                g.FillRectangle(brush, 0, 0, X(_level), h);
                if (_threshold >= 0)
                    g.DrawLine(Pens.Black, X(_threshold), 0, X(_threshold), h);
            }
        }

        /// <summary>
        /// On a volume bar, takes the nearer of Min and Max; unset they start at 0 and 1.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (Type != PeakBarType.VolumeBar || e.Button != MouseButtons.Left)
                return;
            if (_min < 0)
                _min = 0f;
            if (_max < 0)
                _max = 1f;
            float value = Value(e.X);
            _dragging = value - _min < _max - value ? 1 : 2;
            Drag(value);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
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
                Min = Math.Min(value, _max);
            else
                Max = Math.Max(value, _min);
            Changed?.Invoke(this);
        }
    }
}
