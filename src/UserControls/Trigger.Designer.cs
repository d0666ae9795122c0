namespace UserControls
{
    partial class Trigger
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.customTrackBar1 = new UserControls.CustomTrackBar();
            this.cogWheelButton1 = new UserControls.CogWheelButton();
            this.onOffButton1 = new UserControls.OnOffButton();
            this.pictureBoxWI1 = new UserControls.PictureBoxWI();
            this.peakBar1 = new UserControls.PeakBar();
            this.closeButton1 = new UserControls.CloseButton();
            this.noFocusTrackBar1 = new UserControls.NoFocusTrackBar();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxWI1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.noFocusTrackBar1)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(34, 6);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(35, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "label1";
            this.label1.Click += new System.EventHandler(this.label1_Click);
            // 
            // customTrackBar1
            // 
            this.customTrackBar1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.customTrackBar1.LeftVal = 0F;
            this.customTrackBar1.Location = new System.Drawing.Point(3, 40);
            this.customTrackBar1.Name = "customTrackBar1";
            this.customTrackBar1.RightVal = 0F;
            this.customTrackBar1.Size = new System.Drawing.Size(194, 22);
            this.customTrackBar1.TabIndex = 11;
            this.customTrackBar1.TwoButtons = false;
            this.customTrackBar1.LeftChanged += new UserControls.CustomTrackBar.ChangedEventHandler(this.customTrackBar1_LeftChanged);
            this.customTrackBar1.RightChanged += new UserControls.CustomTrackBar.ChangedEventHandler(this.customTrackBar1_RightChanged);
            // 
            // cogWheelButton1
            // 
            this.cogWheelButton1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.cogWheelButton1.BackColor = System.Drawing.Color.Transparent;
            this.cogWheelButton1.Location = new System.Drawing.Point(161, 3);
            this.cogWheelButton1.Name = "cogWheelButton1";
            this.cogWheelButton1.Size = new System.Drawing.Size(15, 15);
            this.cogWheelButton1.TabIndex = 5;
            this.cogWheelButton1.MouseClick += new System.Windows.Forms.MouseEventHandler(this.cogWheelButton1_MouseClick);
            // 
            // onOffButton1
            // 
            this.onOffButton1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.onOffButton1.IsOn = true;
            this.onOffButton1.Location = new System.Drawing.Point(140, 3);
            this.onOffButton1.Name = "onOffButton1";
            this.onOffButton1.Size = new System.Drawing.Size(15, 15);
            this.onOffButton1.TabIndex = 10;
            this.onOffButton1.MouseClick += new System.Windows.Forms.MouseEventHandler(this.onOffButton1_MouseClick);
            // 
            // pictureBoxWI1
            // 
            this.pictureBoxWI1.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.Default;
            this.pictureBoxWI1.Location = new System.Drawing.Point(8, 3);
            this.pictureBoxWI1.Name = "pictureBoxWI1";
            this.pictureBoxWI1.Size = new System.Drawing.Size(20, 20);
            this.pictureBoxWI1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBoxWI1.TabIndex = 9;
            this.pictureBoxWI1.TabStop = false;
            // 
            // peakBar1
            // 
            this.peakBar1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.peakBar1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.peakBar1.Location = new System.Drawing.Point(8, 27);
            this.peakBar1.Max = -1F;
            this.peakBar1.Min = -1F;
            this.peakBar1.Name = "peakBar1";
            this.peakBar1.Size = new System.Drawing.Size(184, 13);
            this.peakBar1.TabIndex = 7;
            this.peakBar1.Type = UserControls.PeakBarType.DUCKER;
            // 
            // closeButton1
            // 
            this.closeButton1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.closeButton1.BackColor = System.Drawing.Color.Transparent;
            this.closeButton1.Location = new System.Drawing.Point(182, 3);
            this.closeButton1.Name = "closeButton1";
            this.closeButton1.Size = new System.Drawing.Size(15, 15);
            this.closeButton1.TabIndex = 6;
            this.closeButton1.MouseClick += new System.Windows.Forms.MouseEventHandler(this.closeButton1_MouseClick);
            // 
            // noFocusTrackBar1
            // 
            this.noFocusTrackBar1.LargeChange = 0;
            this.noFocusTrackBar1.Location = new System.Drawing.Point(-4, 30);
            this.noFocusTrackBar1.Maximum = 1000;
            this.noFocusTrackBar1.Name = "noFocusTrackBar1";
            this.noFocusTrackBar1.Size = new System.Drawing.Size(213, 45);
            this.noFocusTrackBar1.SmallChange = 100;
            this.noFocusTrackBar1.TabIndex = 8;
            this.noFocusTrackBar1.TabStop = false;
            this.noFocusTrackBar1.TickFrequency = 0;
            this.noFocusTrackBar1.TickStyle = System.Windows.Forms.TickStyle.TopLeft;
            this.noFocusTrackBar1.Visible = false;
            this.noFocusTrackBar1.Scroll += new System.EventHandler(this.trackBar1_ValueChanged);
            // 
            // Trigger
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this.customTrackBar1);
            this.Controls.Add(this.cogWheelButton1);
            this.Controls.Add(this.onOffButton1);
            this.Controls.Add(this.pictureBoxWI1);
            this.Controls.Add(this.peakBar1);
            this.Controls.Add(this.closeButton1);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.noFocusTrackBar1);
            this.MinimumSize = new System.Drawing.Size(100, 65);
            this.Name = "Trigger";
            this.Size = new System.Drawing.Size(205, 65);
            this.Resize += new System.EventHandler(this.Trigger_Resize);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxWI1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.noFocusTrackBar1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label1;
        private CogWheelButton cogWheelButton1;
        private CloseButton closeButton1;
        private PeakBar peakBar1;
        private NoFocusTrackBar noFocusTrackBar1;
        private PictureBoxWI pictureBoxWI1;
        private OnOffButton onOffButton1;
        private CustomTrackBar customTrackBar1;
    }
}
