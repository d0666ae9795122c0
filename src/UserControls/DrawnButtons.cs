/*
 * Draws small buttons entirely in code. DrawnButton sets up self-painting, turns on antialiasing
 * and hands each subclass a rectangle inset from the client area. Each subclass then draws its own
 * shape into that rectangle. OnOffButton keeps an on/off state that a click toggles and shows it
 * as a green or grey disc. PictureBoxWI applies its chosen interpolation mode to the Graphics
 * before the PictureBox draws its image.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace UserControls
{
    /// <summary>
    /// A small button that draws itself and raises MouseClick.
    /// </summary>
    public abstract class DrawnButton : Control
    {
        protected DrawnButton()
        {
            // UserPaint together with AllPaintingInWmPaint leaves all painting to OnPaint, and
            // OptimizedDoubleBuffer draws off screen first, which avoids flicker.
            // SupportsTransparentBackColor is what allows BackColor to be set to Transparent.
            SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.UserPaint
                | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            // For a 20 by 20 client area the rectangle is (2, 2, 15, 15), spanning pixels 2 to 17.
            // This keeps the antialiased outlines and the 2 to 3 pixel pens inside the control.
            Draw(e.Graphics, new Rectangle(2, 2, ClientSize.Width - 5, ClientSize.Height - 5));
        }

        protected abstract void Draw(Graphics g, Rectangle r);
    }

    /// <summary>
    /// A click flips IsOn before the MouseClick handlers run, so that they read the new state.
    /// </summary>
    public class OnOffButton : DrawnButton
    {
        private bool _isOn = true;

        public bool IsOn
        {
            get { return _isOn; }
            // Setting the value repaints even when it is unchanged.
            set { _isOn = value; Invalidate(); }
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            IsOn = !IsOn;
            base.OnMouseClick(e);
        }

        protected override void Draw(Graphics g, Rectangle r)
        {
            using (Brush brush = new SolidBrush(_isOn ? Color.LimeGreen : Color.DarkGray))
                g.FillEllipse(brush, r);
            g.DrawEllipse(Pens.DimGray, r);
        }
    }

    public class CloseButton : DrawnButton
    {
        protected override void Draw(Graphics g, Rectangle r)
        {
            using (Pen pen = new Pen(Color.DimGray, 2))
            {
                g.DrawLine(pen, r.Left, r.Top, r.Right, r.Bottom);
                g.DrawLine(pen, r.Left, r.Bottom, r.Right, r.Top);
            }
        }
    }

    public class CogWheelButton : DrawnButton
    {
        protected override void Draw(Graphics g, Rectangle r)
        {
            using (Pen teeth = new Pen(Color.DimGray, 3))
            {
                PointF c = new PointF(r.Left + r.Width / 2f, r.Top + r.Height / 2f);
                // The four lines are all the same vertical diameter, each rotated about the centre
                // by 0, 45, 90 and 135 degrees. Together they give eight evenly spaced teeth.
                for (int i = 0; i < 4; i++)
                {
                    PointF[] line = { new PointF(c.X, r.Top), new PointF(c.X, r.Bottom) };
                    using (Matrix turn = new Matrix())
                    {
                        turn.RotateAt(45 * i, c);
                        turn.TransformPoints(line);
                    }
                    g.DrawLine(teeth, line[0], line[1]);
                }
            }
            using (Brush brush = new SolidBrush(Color.DimGray))
                g.FillEllipse(brush, r.Left + r.Width / 5f, r.Top + r.Height / 5f, r.Width * 3 / 5f, r.Height * 3 / 5f);
            g.FillEllipse(Brushes.WhiteSmoke, r.Left + r.Width * 2 / 5f, r.Top + r.Height * 2 / 5f, r.Width / 5f, r.Height / 5f);
        }
    }

    /// <summary>
    /// A PictureBox that draws with its InterpolationMode.
    /// </summary>
    public class PictureBoxWI : PictureBox
    {
        public InterpolationMode InterpolationMode { get; set; }

        protected override void OnPaint(PaintEventArgs pe)
        {
            // This is set before base.OnPaint because the base draws the image with these Graphics
            // settings.
            pe.Graphics.InterpolationMode = InterpolationMode;
            base.OnPaint(pe);
        }
    }
}
