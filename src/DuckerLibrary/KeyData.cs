using System.Windows.Forms;

namespace DuckerLibrary
{
    /// <summary>
    /// A hotkey: a key with its modifiers, or a mouse button.
    /// </summary>
    public class KeyData
    {
        public Keys Key { get; set; }
        public Keys Modifiers { get; set; }
        public MouseButtons MouseButtons { get; set; }

        public void Reset()
        {
            Key = Keys.None;
            Modifiers = Keys.None;
            MouseButtons = MouseButtons.None;
        }

        public override string ToString()
        {
            if (MouseButtons != MouseButtons.None)
                return "Mouse " + MouseButtons;
            if (Key == Keys.None)
                return "None";

            string text = "";
            if ((Modifiers & Keys.Control) != 0)
                text += "Ctrl + ";
            if ((Modifiers & Keys.Shift) != 0)
                text += "Shift + ";
            if ((Modifiers & Keys.Alt) != 0)
                text += "Alt + ";
            return text + Key;
        }
    }
}
