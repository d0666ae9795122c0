using System;
using System.Windows.Forms;
using DuckerLibrary;
using System.Diagnostics;
using System.Drawing;
namespace UserControls
{
    public class HotkeyControl : UserControl
    {
        private MouseKeyboardHook Hook = new MouseKeyboardHook();
        private KeyData _kd = new KeyData();
        bool bound=false;

        Timer _timer = new Timer();
        Rectangle panelBounds=new Rectangle();
        int buttonSpeed=5;

        private System.ComponentModel.IContainer components = null;
        private Panel panel1;
        private TextBox textBox1;
        private Button buttonUnbind;

        public HotkeyControl()
        {
            InitializeComponent();
            Hook.KeyDown += new MouseKeyboardHook.KeyboardEventHandler(HookManager_KeyDown);
            Hook.MouseDown += new MouseKeyboardHook.MouseEventExtHandler(HookManager2_MouseDownExt);
            _timer.Interval = 5;
            _timer.Tick += new EventHandler(_timer_Tick);
            _timer.Start();
            SetText("Hotkey");
        }

        void HookManager2_MouseDownExt(MouseKeyboardActivityMonitor.MouseEventExtArgs e)
        {
            if (textBox1.Focused == true)
            {
                if (this.ClientRectangle.Contains(this.PointToClient(e.Location)) == true)
                {
                    bound = true;
                    _kd.Reset();
                    _kd.MouseButtons = e.Button;
#if DEBUG
                    Debug.WriteLine("Button Pressed:" + _kd.MouseButtons.ToString());
#endif
                    SetText();
                    if (HotkeyChanged != null)
                    {
                        HotkeyChanged(_kd);
                    }
                }
            }
        }

        void HookManager_KeyDown(System.Windows.Forms.KeyEventArgs e)
        {
            if (textBox1.Focused == true)
            {
                if (e.KeyData != Keys.Return)
                {
                    bound = true;
                    _kd.Reset();
                    _kd.Key = e.KeyCode;
                    _kd.Modifiers = e.Modifiers;
                    SetText();
#if DEBUG
                    Debug.WriteLine("Hotkey Pressed: modifier:" + _kd.Modifiers.ToString() + "  keys:" + _kd.Key.ToString());
#endif
                    if (HotkeyChanged != null)
                    {
                        HotkeyChanged(_kd);
                    }
                }
                else if (e.KeyData == Keys.Return)
                {
                    textBox1.Enabled = false;
                    textBox1.Enabled = true;
                }
            }
        }

        public void SetText(string str)
        {
            textBox1.Text = str;
        }

        public void SetText()
        {
            if (_kd != null)
            {
                SetText(_kd.ToString());
            }
        }

        public delegate void HotkeyChangedEventHandler(KeyData d);
        public event HotkeyChangedEventHandler HotkeyChanged;

        public delegate void HotkeyPressedEventHandler(KeyEventArgs e);
        public event HotkeyPressedEventHandler HotkeyPressed;

        public KeyData Hotkey
        {

            get
            {
                return _kd;
            }
            set
            {
                _kd = value;
                bound = true;
                SetText();
            }
        }

        private void _timer_Tick(object sender, EventArgs e)
        {
            panelBounds.Location = panel1.PointToScreen(Point.Empty);
            panelBounds.Size = panel1.Size;
            if (bound == true && panelBounds.Contains(Cursor.Position)==true)
            {
                if (buttonUnbind.Location.X+buttonSpeed <= textBox1.Location.X+textBox1.Size.Width+3)
                {
                    buttonUnbind.Location = new Point(buttonUnbind.Location.X + buttonSpeed,buttonUnbind.Location.Y);
                    panel1.Size = new Size(panel1.Size.Width + buttonSpeed, panel1.Size.Height);
                }
                else if(buttonUnbind.Location.X+buttonSpeed>textBox1.Location.X+textBox1.Size.Width+3)
                {
                    buttonUnbind.Location = new Point(textBox1.Location.X + textBox1.Size.Width + 3, buttonUnbind.Location.Y);
                    panel1.Size = new Size(textBox1.Size.Width + buttonUnbind.Size.Width + 3, panel1.Size.Height);
                    
                }
            }
            else if (panelBounds.Contains(Cursor.Position) == false)
            {
                if (buttonUnbind.Location.X > textBox1.Location.X+textBox1.Width-buttonUnbind.Width)
                {
                    buttonUnbind.Location = new Point(buttonUnbind.Location.X - buttonSpeed, buttonUnbind.Location.Y);
                    panel1.Size = new Size(Math.Max(panel1.Size.Width - buttonSpeed,textBox1.Location.X+textBox1.Size.Width), panel1.Size.Height);
                }
            }
        }
        private bool containsModifier(KeyEventArgs e)
        {
            Keys keycode = e.KeyCode;
            String keyAsString = keycode.ToString();
            if(keyAsString.Contains("Menu")||keyAsString.Contains("Shift")||keyAsString.Contains("Control")||keyAsString.Contains("Win"))
            {
                return true;
            }
            return false;
        }
        private bool containsModifier(String a)
        {
            if (a.Contains("Menu") || a.Contains("Shift") || a.Contains("Control") || a.Contains("Win"))
            {
                return true;
            }
            return false;
        }
        private void textBox1_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
        }

        private void textBox1_KeyUp(object sender, KeyEventArgs e)
        {
            e.Handled = true;
        }

        private void textBox1_KeyPress(object sender, KeyPressEventArgs e)
        {
            e.Handled = true;
        }

        private void buttonUnbind_Click(object sender, EventArgs e)
        {
            _kd.Reset();
           SetText("None");
           bound = false;
        }

        private void HotkeyControl_Resize(object sender, EventArgs e)
        {
            textBox1.Size = new Size(this.Size.Width - buttonUnbind.Size.Width-3, textBox1.Size.Height);
            this.Height = textBox1.Height;
            textBox1.Location = new Point(0,0);
            buttonUnbind.Location = new Point(
                                              (textBox1.Location.X + textBox1.Size.Width)- buttonUnbind.Size.Width,
                                              textBox1.Location.Y + (textBox1.Size.Height - buttonUnbind.Size.Height) / 2
                                              );
            panel1.Location = new Point(0, 0);
            panel1.Size = new Size(textBox1.Size.Width,this.ClientRectangle.Height);
        }

        private void panel1_Resize(object sender, EventArgs e)
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (_timer != null)
            {
                _timer.Stop();
                _timer.Dispose();
                _timer = null;
            }
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.panel1 = new Panel();
            this.textBox1 = new TextBox();
            this.buttonUnbind = new Button();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.textBox1);
            this.panel1.Controls.Add(this.buttonUnbind);
            this.panel1.Location = new Point(3, 3);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(164, 27);
            this.panel1.TabIndex = 17;
            this.panel1.Resize += new EventHandler(this.panel1_Resize);
            // 
            // textBox1
            // 
            this.textBox1.Location = new Point(3, 3);
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new Size(153, 20);
            this.textBox1.TabIndex = 8;
            this.textBox1.Text = "None";
            this.textBox1.KeyDown += new KeyEventHandler(this.textBox1_KeyDown);
            this.textBox1.KeyPress += new KeyPressEventHandler(this.textBox1_KeyPress);
            this.textBox1.KeyUp += new KeyEventHandler(this.textBox1_KeyUp);
            // 
            // buttonUnbind
            // 
            this.buttonUnbind.Location = new Point(86, 3);
            this.buttonUnbind.Name = "buttonUnbind";
            this.buttonUnbind.Size = new Size(75, 20);
            this.buttonUnbind.TabIndex = 10;
            this.buttonUnbind.TabStop = false;
            this.buttonUnbind.Text = "Unbind";
            this.buttonUnbind.UseVisualStyleBackColor = true;
            this.buttonUnbind.Click += new EventHandler(this.buttonUnbind_Click);
            // 
            // HotkeyControl
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.panel1);
            this.Name = "HotkeyControl";
            this.Size = new Size(171, 34);
            this.Resize += new EventHandler(this.HotkeyControl_Resize);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
