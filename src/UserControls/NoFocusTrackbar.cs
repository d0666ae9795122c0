/*
 * Trackbar that cannot be selected or reached with Tab; if it still gains focus, it sends a window
 * message to itself.
 */
using System;
using System.Windows.Forms;
using System.Security.Permissions;
using System.Runtime.InteropServices;

namespace UserControls
{
    public class NoFocusTrackBar : TrackBar
    {

        [DllImport("user32.dll")]
        public static extern int SendMessage(IntPtr hWnd, uint msg, int wParam, int lParam);

        public NoFocusTrackBar()
            : base()
        {
            this.SetStyle(ControlStyles.Selectable, false);
            this.TabStop = false;
        }

        private static int MakeParam(int loWord, int hiWord)
        {
            // Packs hiWord into the upper 16 bits and loWord, masked, into the lower 16, so
            // MakeParam(1, 1) gives 0x10001.
            return (hiWord << 16) | (loWord & 0xffff);
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            SendMessage(this.Handle, 0x0128, MakeParam(1, 1), 0);
        }

    }
}
