/*
 * Shows a PeakFilter's input coefficients as equal-width bars, each bar's height being its
 * coefficient clamped to 0..1. Holding the left button over a bar sets it to the pointer's height.
 * Each edit copies the list, assigns the copy to the filter, repaints and raises Changed.
 * SetFilter swaps in another filter without raising Changed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DuckerLibrary;

namespace UserControls
{
    /// <summary>
    /// Shows a filter's input coefficients as bars, newest peak first, and lets the user drag
    /// their heights (0..1). An edit gives the filter a new list, so that templates that share
    /// the old one keep it.
    /// </summary>
    public class PeakSmoothingControl : UserControl
    {
        public delegate void ChangedEventHandler(object sender);
        /// <summary>The user changed a coefficient.</summary>
        public event ChangedEventHandler Changed;

        /// <summary>
        /// This default filter lets the control paint before SetFilter is first called.
        /// </summary>
        private PeakFilter _filter = new PeakFilter(false);
        private bool _dragging;

        public PeakSmoothingControl()
        {
            DoubleBuffered = true;
        }

        public void SetFilter(PeakFilter filter)
        {
            _filter = filter;
            Invalidate();
        }

        public List<float> GetInputCoefficients()
        {
            // This returns a copy, so changing the result does not alter the filter.
            return new List<float>(_filter.InputCoefficients);
        }

        private float BarWidth
        {
            // The Math.Max(1, ...) guard keeps an empty coefficient list from dividing by zero.
            get { return ClientSize.Width / (float)Math.Max(1, _filter.InputCoefficients.Count); }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            List<float> coefficients = _filter.InputCoefficients;
            for (int i = 0; i < coefficients.Count; i++)
            {
                float height = Math.Max(0f, Math.Min(1f, coefficients[i])) * ClientSize.Height;
                // Each bar leaves 2 pixels on either side. For example, 4 coefficients in a 200
                // pixel width give 50 pixel slots, drawn 46 pixels wide at x = 2, 52, 102 and 152.
                e.Graphics.FillRectangle(Brushes.SteelBlue, i * BarWidth + 2, ClientSize.Height - height, BarWidth - 4, height);
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // Only the left button starts an edit, and the press itself already sets the bar under
            // the pointer.
            _dragging = e.Button == MouseButtons.Left;
            Edit(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            Edit(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            _dragging = false;
        }

        private void Edit(MouseEventArgs e)
        {
            int i = (int)(e.X / BarWidth);
            if (!_dragging || i < 0 || i >= _filter.InputCoefficients.Count)
                return;
            List<float> coefficients = GetInputCoefficients();
            // Example: with a height of 100, e.Y = 25 gives 0.75. Points below the bottom give 0.
            coefficients[i] = Math.Max(0f, Math.Min(1f, 1f - e.Y / (float)ClientSize.Height));
            // The filter gets a new list rather than having its old one changed in place.
            _filter.InputCoefficients = coefficients;
            Invalidate();
            Changed?.Invoke(this);
        }
    }
}
