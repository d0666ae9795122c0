using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace UserControls
{
    public partial class RotaryButton : UserControl
    {
        /// <summary>
        /// Upper end of the knob's range.
        /// </summary>
        public static int MaxValue = 1000;

        private bool _dragging = false;
        private int _value = 500;
        /// <summary>
        /// Degrees clockwise on the 270° sweep: 45 is value 0, 315 is value 1000.
        /// </summary>
        private double _angle;
        private int _minValue = 0;
        /// <summary>
        /// Value restored on double-click; only the Value setter updates it, so drags never move
        /// the reset point.
        /// </summary>
        private int _setValue = 500;

        private Point _origin;
        private int _originalValue;

        /// <summary>
        /// Static, so every instance shares these colours and each constructor resets them for all
        /// knobs.
        /// </summary>
        public static Color _circle;
        public static Color _circleBack;

        private const int WM_SETREDRAW = 11;

        private const int sub = 0;
        /// <summary>
        /// The knob is drawn into a bitmap this many times larger than the control and scaled down,
        /// smoothing edges beyond what anti-aliasing alone gives.
        /// </summary>
        private const int facRes = 8;
        /// <summary>
        /// Margin, in bitmap pixels, trimmed from the pie so its edge is not clipped by the bitmap
        /// border.
        /// </summary>
        private const int facSup = 2;

        public RotaryButton()
        {
            InitializeComponent();

            _circle = Color.FromArgb(0, 120, 215);
            _circleBack = Color.FromArgb(200, 200, 200);

            this.Resize += new EventHandler(RotaryButton_Resize);
            // The label sits over the knob's centre and would otherwise swallow mouse input, so
            // its events are forwarded to the control's own handlers.
            label1.MouseDown += new MouseEventHandler(label1_MouseDown);
            label1.MouseMove += new MouseEventHandler(label1_MouseMove);
            label1.MouseUp += new MouseEventHandler(label1_MouseUp);
            this.EnabledChanged += RotaryButton_EnabledChanged;
            this.DoubleBuffered = true;
        }

        #region Graphics

        private void RotaryButton_EnabledChanged(object sender, EventArgs e)
        {
            this.Draw();
        }

        #region GDI+

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        public static extern int SendMessage(IntPtr hWnd, Int32 wMsg, bool wParam, Int32 lParam);

        private void label1_MouseUp(object sender, MouseEventArgs e)
        {
            this.RotaryButton_MouseUp(sender, e);
        }

        private void label1_MouseMove(object sender, MouseEventArgs e)
        {
            this.RotaryButton_MouseMove(sender, e);
        }

        private void label1_MouseDown(object sender, MouseEventArgs e)
        {
            this.RotaryButton_MouseDown(sender, e);
        }
        #endregion

        public int Value
        {
            get { return _value; }
            set
            {
                // Programmatic sets also become the double-click reset value.
                _value = value;
                _setValue = value;
                CalculateAngle();
                Draw();
            }
        }

        #region Events

        private void RotaryButton_Resize(object sender, EventArgs e)
        {
            label1.Location = new Point(this.Width / 2 - label1.Width / 2, this.Height / 2 - label1.Height / 2);
            // Hides the percentage when the area is under 1000 square pixels, e.g. 30x30, where it
            // would cover the knob.
            if (this.Height * this.Width < 1000)
            {
                label1.Visible = false;
            }
            else
            {
                label1.Visible = true;
            }
            // The knob is scaled to the whole control, so all of it is drawn again.
            Invalidate();
        }

        private void RotaryButton_Load(object sender, EventArgs e)
        {
            this.BackColor = Color.Transparent;
            label1.BackColor = Color.Transparent;
            // Integer percentage, e.g. 500 * 100 / 1000 = 50; multiplying first keeps precision
            // before the division truncates.
            label1.Text = (100 * _value / MaxValue).ToString();
            label1.Location = new Point(this.Width / 2 - label1.Width / 2, this.Height / 2 - label1.Height / 2);
        }

        #endregion

        #region Acrobatics

        /// <summary>
        /// Absolute-angle mapping: converts the pointer's angle around the centre into a value,
        /// clamping the dead zone below the knob to the nearest end.
        /// </summary>
        private void Calculate()
        {
            _angle = angleBetweenPoints(new Point(this.Width / 2, this.Height / 2),
                this.PointToClient(Control.MousePosition)) + 180;
            if (_angle >= 45 && _angle <= 315)
            {
                // Linear over the sweep: 180° gives (180 - 45) * 1000 / 270 = 500.
                _value = (int) (MaxValue * (_angle - 45) / 270);
            }
            else if (_angle <= 45)
            {
                _angle = 45;
                _value = _minValue;
            }
            else if (_angle > 315)
            {
                _angle = 315;
                _value = MaxValue;
            }
        }

        private void CalculateAngle()
        {
            // Inverse of the sweep mapping: value 500 gives 45 + 135 = 180°.
            _angle = 45 + _value * 270 / (double)MaxValue;
        }

        public delegate void ChangedEventHandler(object sender, int value);

        public event ChangedEventHandler Changed;

        /// <summary>
        /// Vertical drag: each pixel moved upward since mouse-down adds 5, so 200 px spans the full
        /// 0..1000 range; the result is clamped.
        /// </summary>
        private void UpDownControl()
        {
            Point mousePosition = this.PointToClient(Control.MousePosition);
            int distance = _origin.Y - mousePosition.Y;
            // Relative to the value at mouse-down, so the knob does not jump to where the pointer
            // is.
            _value = Math.Min(Math.Max(_originalValue + distance * 5, _minValue), MaxValue);
        }

        #endregion

        #region Mouse

        private void Draw()
        {
            label1.Text = (100 * _value / MaxValue).ToString();
            label1.Location = new Point(this.Width / 2 - label1.Width / 2, this.Height / 2 - label1.Height / 2);
            // The arc and the indicator follow the value at the next paint.
            Invalidate();
        }

        private void CalculateAndDraw()
        {
            // Moves without a held left button do nothing.
            if (_dragging)
            {
                UpDownControl();
                CalculateAngle();
                if (Changed != null)
                    Changed(this, this.Value);
                // Updates only the label; the arc repaints through the callers' Invalidate.
                SetText((100 * _value / MaxValue).ToString());
            }
        }

        private void pictureBox2_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                _dragging = true;
                _origin = this.PointToClient(Control.MousePosition);
                _originalValue = _value;
            }
        }

        private void pictureBox2_MouseMove(object sender, MouseEventArgs e)
        {
            CalculateAndDraw();
        }

        private void pictureBox2_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                _dragging = false;
            }
        }
        #endregion
        private void RotaryButton_DoubleClick(object sender, EventArgs e)
        {
            _value = _setValue;
            CalculateAngle();
            if (Changed != null)
                Changed(this, this.Value);
            Draw();
        }

        #region Geometry

        /// <summary>
        /// Returns the angle of b around a in degrees, after rotating the offset by 90° so the
        /// result starts from the knob's downward axis; range is -180..180 before the caller adds
        /// 180.
        /// </summary>
        private double angleBetweenPoints(Point a, Point b)
        {
            Point c = new Point(b.X - a.X, b.Y - a.Y);
            // Cos(π/2) is not exactly zero, so the int casts are what keep this a clean quarter
            // turn on whole pixels.
            c = new Point(
                (int) (c.X * Math.Cos((Math.PI / 2)) - c.Y * Math.Sin((Math.PI / 2))),
                (int) (c.X * Math.Sin((Math.PI / 2)) + c.Y * Math.Cos((Math.PI / 2)))
            );
            Point d = new Point(1, 0);
            double angle = Math.Atan2(c.Y, c.X) - Math.Atan2(d.Y, d.X);
            return 360 * (angle / (2 * Math.PI));
        }

        #endregion

        public void SetText(String txt)
        {
            label1.Text = txt;
            label1.Location = new Point(ClientRectangle.Width / 2 - label1.Width / 2,
                ClientRectangle.Height / 2 - label1.Height / 2);
        }
        #endregion

        /// <summary>
        /// WM_SETREDRAW stops the window from repainting until ResumeDrawing; every suspend must be
        /// paired with a resume or the control stays frozen.
        /// </summary>
        public static void SuspendDrawing(Control parent)
        {
            SendMessage(parent.Handle, WM_SETREDRAW, false, 0);
        }

        public static void ResumeDrawing(Control parent)
        {
            SendMessage(parent.Handle, WM_SETREDRAW, true, 0);
            // Redraw is not replayed after the flag is restored, so a full refresh is forced.
            parent.Refresh();
        }

        private void RotaryButton_Paint(object sender, PaintEventArgs e)
        {
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            e.Graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
            // A new bitmap is built on every paint and disposed right after drawing.
            using (Bitmap bitmap = DrawBitmap())
            {
                e.Graphics.DrawImage(bitmap, new RectangleF(0, 0, this.ClientRectangle.Width, this.ClientRectangle.Height));
            }
        }

        private Bitmap DrawBitmap()
        {
            // For the default 159x160 control with a factor of 8 this is 1272x1280 pixels.
            Bitmap bitmap = new Bitmap((ClientRectangle.Width - sub) * facRes, (ClientRectangle.Height - sub) * facRes); //_buffered back image
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;

                int width = bitmap.Width - (3 * facSup);
                int height = bitmap.Height - (3 * facSup);
                using (Brush brush = new SolidBrush(_circleBack))
                    g.FillPie(brush, new Rectangle(0, 0, width, height), 135, 270);
                using (Brush brush = new SolidBrush(_circle))
                {
                    // Fill length is the knob angle minus its 45° start: value 500 gives a 135°
                    // arc.
                    g.FillPie(brush, new Rectangle(0, 0, width, height), 135, (int)_angle - 45);
                    float size = 0.08f * width;
                    float radius = 0.39f*width;
                    float centerX = width / 2f;
                    // Uses width, not height, so it matches the centre only on a square control;
                    // the value is reassigned before use below.
                    float centerY = width / 2f;
                    float fgoal = 0f;
                    float sgoal = height;
                    // Inset as a fraction of the size on each side, so the rim ellipse covers the
                    // middle 89% and the coloured ring shows around it.
                    float inset = 0.055f;
                    using (LinearGradientBrush lgb = new LinearGradientBrush(new PointF(centerX, sgoal), new PointF(centerX, fgoal), 
                        Color.FromArgb(200, 200, 200), Color.FromArgb(120, 120, 120))) { g.FillEllipse(lgb, new RectangleF(inset*width, inset*height, (1-2*inset)*width, (1-2*inset)*height)); }
                    using (LinearGradientBrush lgb = new LinearGradientBrush(new PointF(centerX, fgoal), new PointF(centerX, sgoal),
                        Color.FromArgb(250, 250, 250), Color.FromArgb(150, 150, 150))) { g.FillEllipse(lgb, new RectangleF(width/2 - radius, height/2 - radius, 2*radius, 2*radius)); }
                    // The indicator dot rides a circle of that radius; +90 aligns the GDI+ angle
                    // origin with the knob's angle, which starts at the bottom.
                    centerX = (float)(width / 2f + radius * Math.Cos(2 * Math.PI * (_angle + 90) / 360) - size / 2);
                    centerY = (float)(height / 2f + radius * Math.Sin(2 * Math.PI * (_angle + 90) / 360) - size / 2);
                    g.FillEllipse(brush, centerX, centerY, size, size);
                }
            }
            return bitmap;
        }

        private void DrawArc(Graphics g, PointF center, double radius, double angle)
        {
            List<PointF> points = new List<PointF>();
            double steps = 360;
            for (int i = 0; i < steps; i++)
            {
                points.Add(DistanceFromCenter(center, radius, (360 * i / steps)));
            }
            PathGradientBrush brush = new PathGradientBrush(points.ToArray());
            List<Color> colors = new List<Color>();
            for (int i = 0; i < steps; i++)
            {
                colors.Add(ColorFromAngle((360 * i / steps), angle));
            }
            brush.SurroundColors = colors.ToArray();
            brush.CenterColor = Color.Gray;
            g.FillEllipse(brush, new RectangleF((float)(center.X - radius / 2), (float)(center.Y - radius / 2), (float)(radius), (float)(radius)));
        }

        private PointF DistanceFromCenter(PointF center, double radius, double angle)
        {
            double rfc = angle * Math.PI / 180;
            return new PointF((float)(center.X + radius * Math.Cos(rfc)),
                              (float)(center.Y + radius * Math.Sin(rfc)));
        }

        private Color ColorFromAngle(double angle, double rotationAngle)
        {
            double angleR = angle * Math.PI / 180;
            double rotationAngleR = rotationAngle * Math.PI / 180;
            // Brightness follows a cosine, keeping each channel within 70..230; the alpha of 50
            // keeps the shading faint.
            int comp = (int)(70 + 160 * (1 + Math.Cos(rotationAngle / -14 + angleR * 4)) / 2f);
            return Color.FromArgb(50, comp, comp, comp);
        }

        private void RotaryButton_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            _value = _setValue; 
            CalculateAngle();
            if (Changed != null)
                Changed(this, this.Value);
            Invalidate();
        }

        private void RotaryButton_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                _dragging = true;
                _origin = this.PointToClient(Control.MousePosition);
                _originalValue = _value;
            }
        }

        private void RotaryButton_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                _dragging = false;
                // Runs after clearing the flag, so only the repaint takes effect; the last value
                // came from the preceding moves.
                CalculateAndDraw();
                Invalidate();
                Update();
                
            }

        }

        private void RotaryButton_MouseMove(object sender, MouseEventArgs e)
        {
            CalculateAndDraw();
            Invalidate();
            // Update paints synchronously so the arc follows the pointer instead of waiting for
            // the message queue.
            Update();
        }
    }
}
