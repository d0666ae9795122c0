namespace UserControls
{
    partial class Target
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.trackBar1 = new System.Windows.Forms.TrackBar();
            this.onOffButton1 = new UserControls.OnOffButton();
            this.pictureBoxWI1 = new UserControls.PictureBoxWI();
            this.closeButton1 = new UserControls.CloseButton();
            this.peakBar1 = new UserControls.PeakBar();
            this.peakBar2 = new UserControls.PeakBar();
            ((System.ComponentModel.ISupportInitialize)(this.trackBar1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxWI1)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(34, 6);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(35, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "label1";
            this.label1.Click += new System.EventHandler(this.label1_Click);
            // 
            // trackBar1
            // 
            this.trackBar1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.trackBar1.Location = new System.Drawing.Point(-4, 32);
            this.trackBar1.Maximum = 1000;
            this.trackBar1.Name = "trackBar1";
            this.trackBar1.Size = new System.Drawing.Size(278, 45);
            this.trackBar1.TabIndex = 5;
            this.trackBar1.TickStyle = System.Windows.Forms.TickStyle.TopLeft;
            this.trackBar1.Scroll += new System.EventHandler(this.trackBar1_Scroll);
            // 
            // onOffButton1
            // 
            this.onOffButton1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.onOffButton1.IsOn = true;
            this.onOffButton1.Location = new System.Drawing.Point(231, 3);
            this.onOffButton1.Name = "onOffButton1";
            this.onOffButton1.Size = new System.Drawing.Size(15, 15);
            this.onOffButton1.TabIndex = 12;
            this.onOffButton1.MouseClick += new System.Windows.Forms.MouseEventHandler(this.onOffButton1_MouseClick);
            // 
            // pictureBoxWI1
            // 
            this.pictureBoxWI1.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.Default;
            this.pictureBoxWI1.Location = new System.Drawing.Point(8, 3);
            this.pictureBoxWI1.Name = "pictureBoxWI1";
            this.pictureBoxWI1.Size = new System.Drawing.Size(20, 20);
            this.pictureBoxWI1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBoxWI1.TabIndex = 11;
            this.pictureBoxWI1.TabStop = false;
            // 
            // closeButton1
            // 
            this.closeButton1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.closeButton1.BackColor = System.Drawing.Color.Transparent;
            this.closeButton1.Location = new System.Drawing.Point(254, 3);
            this.closeButton1.Name = "closeButton1";
            this.closeButton1.Size = new System.Drawing.Size(15, 15);
            this.closeButton1.TabIndex = 6;
            this.closeButton1.MouseClick += new System.Windows.Forms.MouseEventHandler(this.closeButton1_MouseClick);
            // 
            // peakBar1
            // 
            this.peakBar1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.peakBar1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.peakBar1.Location = new System.Drawing.Point(8, 67);
            this.peakBar1.Max = -1F;
            this.peakBar1.Min = -1F;
            this.peakBar1.Name = "peakBar1";
            this.peakBar1.Size = new System.Drawing.Size(256, 13);
            this.peakBar1.TabIndex = 3;
            this.peakBar1.Type = 0;
            // 
            // peakBar2
            // 
            this.peakBar2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.peakBar2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.peakBar2.Location = new System.Drawing.Point(8, 29);
            this.peakBar2.Max = -1F;
            this.peakBar2.Min = -1F;
            this.peakBar2.Name = "peakBar2";
            this.peakBar2.Size = new System.Drawing.Size(256, 13);
            this.peakBar2.TabIndex = 4;
            this.peakBar2.Type = 0;
            // 
            // Target
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this.onOffButton1);
            this.Controls.Add(this.pictureBoxWI1);
            this.Controls.Add(this.closeButton1);
            this.Controls.Add(this.peakBar1);
            this.Controls.Add(this.peakBar2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.trackBar1);
            this.MinimumSize = new System.Drawing.Size(100, 90);
            this.Name = "Target";
            this.Size = new System.Drawing.Size(275, 90);
            this.Resize += new System.EventHandler(this.Target_Resize);
            ((System.ComponentModel.ISupportInitialize)(this.trackBar1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxWI1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label1;
        private PeakBar peakBar1;
        private PeakBar peakBar2;
        private System.Windows.Forms.TrackBar trackBar1;
        private CloseButton closeButton1;
        private PictureBoxWI pictureBoxWI1;
        private OnOffButton onOffButton1;
    }
}
