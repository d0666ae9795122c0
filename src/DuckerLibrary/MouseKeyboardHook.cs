using System;
using System.Windows.Forms;
using MouseKeyboardActivityMonitor;

namespace DuckerLibrary
{
    /// <summary>
    /// The keyboard and mouse events of MouseKeyboardActivityMonitor's listeners, enabled from
    /// construction until Dispose.
    /// </summary>
    public class MouseKeyboardHook : IDisposable
    {
        public delegate void KeyboardEventHandler(KeyEventArgs e);
        public delegate void MouseEventExtHandler(MouseEventExtArgs e);
        public delegate void MouseEventHandler(MouseEventArgs e);

        public event KeyboardEventHandler KeyDown;
        public event KeyboardEventHandler KeyUp;
        public event MouseEventExtHandler MouseDown;
        public event MouseEventHandler MouseUp;

        private readonly KeyboardHookListener _keyboard = new KeyboardHookListener();
        private readonly MouseHookListener _mouse = new MouseHookListener();

        public MouseKeyboardHook()
        {
            _keyboard.KeyDown += (sender, e) => KeyDown?.Invoke(e);
            _keyboard.KeyUp += (sender, e) => KeyUp?.Invoke(e);
            _mouse.MouseDownExt += (sender, e) => MouseDown?.Invoke(e);
            _mouse.MouseUp += (sender, e) => MouseUp?.Invoke(e);
            _keyboard.Enabled = true;
            _mouse.Enabled = true;
        }

        public void Dispose()
        {
            _keyboard.Dispose();
            _mouse.Dispose();
        }
    }
}
