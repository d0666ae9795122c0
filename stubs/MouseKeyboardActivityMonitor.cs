// Stand-in for MouseKeyboardActivityMonitor, the global keyboard and mouse hook library. These
// machines have no system-wide hook, so the listeners take the key and mouse messages of the
// program's own message loop (Application.AddMessageFilter): hotkeys work while a window of the
// program has focus.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace MouseKeyboardActivityMonitor
{
    /// <summary>A mouse event whose Location is on the screen.</summary>
    public class MouseEventExtArgs : MouseEventArgs
    {
        public MouseEventExtArgs(MouseButtons button, int clicks, Point screenLocation, int delta)
            : base(button, clicks, screenLocation.X, screenLocation.Y, delta)
        {
        }
    }

    public class KeyboardState
    {
        private static readonly HashSet<Keys> Down = new HashSet<Keys>();
        private readonly HashSet<Keys> _down;

        private KeyboardState(HashSet<Keys> down) { _down = down; }

        /// <summary>
        /// The copy holds only keys whose down and up messages a KeyboardHookListener in this
        /// program has seen, so a key pressed before the listener was enabled, or released while
        /// another program had focus, stays as last seen; the library's GetCurrent reads the
        /// system's keyboard state instead.
        /// </summary>
        public static KeyboardState GetCurrent()
        {
            lock (Down)
                return new KeyboardState(new HashSet<Keys>(Down));
        }

        public bool IsDown(Keys key)
        {
            return _down.Contains(key);
        }

        internal static void Set(Keys key, bool down)
        {
            lock (Down)
            {
                if (down)
                    Down.Add(key);
                else
                    Down.Remove(key);
            }
        }

        internal Keys Modifiers
        {
            get
            {
                Keys modifiers = Keys.None;
                if (_down.Overlaps(new[] { Keys.ShiftKey, Keys.LShiftKey, Keys.RShiftKey }))
                    modifiers |= Keys.Shift;
                if (_down.Overlaps(new[] { Keys.ControlKey, Keys.LControlKey, Keys.RControlKey }))
                    modifiers |= Keys.Control;
                if (_down.Overlaps(new[] { Keys.Menu, Keys.LMenu, Keys.RMenu }))
                    modifiers |= Keys.Alt;
                return modifiers;
            }
        }
    }

    /// <summary>Takes the messages of the program's message loop while Enabled.</summary>
    public abstract class HookListener : IMessageFilter, IDisposable
    {
        private bool _enabled;

        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                if (value == _enabled)
                    return;
                _enabled = value;
                if (value)
                    Application.AddMessageFilter(this);
                else
                    Application.RemoveMessageFilter(this);
            }
        }

        public bool PreFilterMessage(ref Message m)
        {
            Process(m);
            return false;
        }

        protected abstract void Process(Message m);

        public void Dispose()
        {
            Enabled = false;
        }
    }

    public class KeyboardHookListener : HookListener
    {
        private const int WM_KEYDOWN = 0x100, WM_KEYUP = 0x101, WM_SYSKEYDOWN = 0x104, WM_SYSKEYUP = 0x105;

        public event KeyEventHandler KeyDown;
        public event KeyEventHandler KeyUp;

        protected override void Process(Message m)
        {
            bool down = m.Msg == WM_KEYDOWN || m.Msg == WM_SYSKEYDOWN;
            if (!down && m.Msg != WM_KEYUP && m.Msg != WM_SYSKEYUP)
                return;
            Keys key = (Keys)(m.WParam.ToInt64() & (long)Keys.KeyCode);
            KeyboardState.Set(key, down);
            KeyEventArgs e = new KeyEventArgs(key | KeyboardState.GetCurrent().Modifiers);
            (down ? KeyDown : KeyUp)?.Invoke(this, e);
        }
    }

    public class MouseHookListener : HookListener
    {
        // Button down, up and double click messages of the left, right, middle and extra buttons.
        private static readonly int[] Downs = { 0x201, 0x203, 0x204, 0x206, 0x207, 0x209, 0x20B, 0x20D };
        private static readonly int[] Ups = { 0x202, 0x205, 0x208, 0x20C };

        public event EventHandler<MouseEventExtArgs> MouseDownExt;
        public event MouseEventHandler MouseUp;

        protected override void Process(Message m)
        {
            bool down = Downs.Contains(m.Msg);
            if (!down && !Ups.Contains(m.Msg))
                return;
            MouseButtons button;
            if (m.Msg <= 0x203)
                button = MouseButtons.Left;
            else if (m.Msg <= 0x206)
                button = MouseButtons.Right;
            else if (m.Msg <= 0x209)
                button = MouseButtons.Middle;
            else
                button = ((m.WParam.ToInt64() >> 16) & 0xffff) == 2 ? MouseButtons.XButton2 : MouseButtons.XButton1;

            long lParam = m.LParam.ToInt64();
            Point location = new Point((short)(lParam & 0xffff), (short)((lParam >> 16) & 0xffff));
            Control control = Control.FromHandle(m.HWnd);
            if (control != null)
                location = control.PointToScreen(location);

            MouseEventExtArgs e = new MouseEventExtArgs(button, 1, location, 0);
            if (down)
                MouseDownExt?.Invoke(this, e);
            else
                MouseUp?.Invoke(this, e);
        }
    }
}
