using DuckerLibrary;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace UserControls
{
    public partial class Target : UserControl
    {
        /// <summary>
        /// Raised by Remove after the source stops being a target; the owning list detaches the
        /// control in response.
        /// </summary>
        public delegate void RemovedEventHandler(object sender);
        public event RemovedEventHandler Removed;

        DuckerASC _asc = null;
        Microphone _mic = null;

        /// <summary>
        /// True when the row has no live source, only saved settings: built from a template or
        /// after its process closed.
        /// </summary>
        bool _isTemplate = false;

        void Common()
        {
            InitializeComponent();
            this.DoubleBuffered = true;

            // Bar 1 shows and edits the volume range; bar 2 shows the peak against the threshold.
            peakBar1.Type = PeakBarType.VolumeBar;
            peakBar2.Type = PeakBarType.DuckerBar;
        }

        public Target(DuckerASC asc)
        {
            Common();
            SetASC(asc);
        }

        public Target(Microphone mic)
        {
            Common();
            SetMicrophone(mic);
        }

        public Target(TemplateDASC template)
        {
            _isTemplate = true;
            // Marks the template as kept; SetFalse clears this when the row is removed.
            template.Save = true;
            Common();
            _template = template;
            label1.Text = _template.DisplayName;
            onOffButton1.IsOn = _template.TargetOn;
            // Thresholds are fractions 0..1 stored on a 0..1000 track bar, so 0.25 shows as 250.
            trackBar1.Value = (int)(_template.DuckThreshold * trackBar1.Maximum);
            peakBar1.Max = _template.MaxVolume;
            peakBar1.Min = _template.MinVolume;
            peakBar1.Changed += new PeakBar.ChangedEventHandler(PeakBar1_Changed);
            pictureBoxWI1.InterpolationMode = InterpolationMode.HighQualityBicubic;
            pictureBoxWI1.Image = Properties.Resources.na;
        }

        /// <summary>
        /// Binds a live application session; a null argument leaves the row unchanged apart from
        /// clearing the session reference.
        /// </summary>
        private void SetASC(DuckerASC asc)
        {
            _asc = asc;
            if (_asc != null)
            {
                _isTemplate = false;
                // Flags the session as a target; SetFalse reverses this on removal.
                _asc.Target = true;
                label1.Text = _asc.Name;
                // Each call adds handlers, so binding the same session twice makes them fire
                // twice.
                _asc.NameChanged += new DuckerASC.NameChangedEventHandler(_asc_NameChanged);
                onOffButton1.IsOn = _asc.TargetOn;
                _asc.ProcessClosed += new DuckerASC.ProcessClosedEventHandler(_asc_ProcessClosed);
                trackBar1.Value = (int)(_asc.DuckThreshold * trackBar1.Maximum);
                peakBar1.Max = _asc.MaxVolume;
                peakBar1.Min = _asc.MinVolume;
                peakBar1.Changed += new PeakBar.ChangedEventHandler(PeakBar1_Changed);
                _asc.MinMaxChanged += new DuckerASC.MinMaxChangedEventHandler(_asc_MinMaxChanged);
                pictureBoxWI1.InterpolationMode = InterpolationMode.HighQualityBicubic;
                SetPicture();
            }
        }

        private void SetMicrophone(Microphone mic)
        {
            _mic = mic;
            if (_mic != null)
            {                
                _isTemplate = false;
                _mic.Target = true;
                label1.Text = _mic.Name;
                onOffButton1.IsOn = _mic.TargetOn;
                trackBar1.Value = (int)(_mic.DuckThreshold * trackBar1.Maximum);
                peakBar1.Max = _mic.MaxVolume;
                peakBar1.Min = _mic.MinVolume;
                peakBar1.Changed += new PeakBar.ChangedEventHandler(PeakBar1_Changed);
                _mic.MinMaxChanged += new Microphone.MinMaxChangedEventHandler(_mic_MinMaxChanged);
                pictureBoxWI1.InterpolationMode = InterpolationMode.HighQualityBicubic;
                pictureBoxWI1.Image = Properties.Resources.microphone;
            }
        }

        /// <summary>
        /// Exact type matches only, so a subclass of DuckerASC or Microphone is ignored.
        /// </summary>
        public void SetSource(Object o)
        {
            if (o != null)
            {
                if (o.GetType() == typeof(DuckerASC))
                {
                    SetASC(o as DuckerASC);
                }
                else if (o.GetType() == typeof(Microphone))
                {
                    SetMicrophone(o as Microphone);
                }
            }
        }

        /// <summary>
        /// Keeps the template so settings still save and a display name exists once the process
        /// closes.
        /// </summary>
        public void SetRealTemplate(TemplateDASC template)
        {
            _template = template;
        }

        private void _asc_NameChanged(string name)
        {
            label1.Text = _asc.Name;
        }

        /// <summary>
        /// Key TargetList uses to spot duplicates; precedence is session, microphone, then
        /// template, and an empty string when none is set.
        /// </summary>
        public string Identifier
        {
            get
            {
                if (_asc != null)
                {
                    return _asc.SessionIdentifier;
                }
                else if (_mic != null)
                {
                    return _mic.GetIdentifier();
                }
                else if (_template != null)
                {
                    return _template.SessionIdentifier;
                }
                return "";
            }
        }

        public bool IsTemplate
        {
            get
            {
                return _isTemplate;
            }
        }

        /// <summary>
        /// A process ID of 0 has no executable, so the generic speaker icon is used.
        /// </summary>
        void SetPicture()
        {
            if (_asc.ProcessID == 0)
            {
                pictureBoxWI1.Image = Properties.Resources.speaker;
                return;
            }
            try
            {
                // Reading MainModule of another process can throw, e.g. across 32/64-bit or
                // privilege boundaries; any failure falls back to the speaker icon.
                using (Process p = Process.GetProcessById(_asc.ProcessID))
                {
                    using (Icon icon = Icon.ExtractAssociatedIcon(p.MainModule.FileName))
                    {
                        if (icon != null)
                            pictureBoxWI1.Image = icon.ToBitmap();
                    }
                }
            }
            catch (Exception)
            {
                pictureBoxWI1.Image = Properties.Resources.speaker;
            }
        }

        private void _mic_MinMaxChanged(object sender)
        {
            peakBar1.Min = _mic.MinVolume;
            peakBar1.Max = _mic.MaxVolume;
        }

        private void _asc_MinMaxChanged(object sender)
        {
            peakBar1.Min = _asc.MinVolume;
            peakBar1.Max = _asc.MaxVolume;
        }

        /// <summary>
        /// Writes the edited range to the live source and also to the template, so both stay in
        /// step.
        /// </summary>
        private void PeakBar1_Changed(object sender)
        {
            if (_asc != null)
            {
                _asc.MinVolume = peakBar1.Min;
                _asc.MaxVolume = peakBar1.Max;
            }
            else if (_mic != null)
            {
                _mic.MinVolume = peakBar1.Min;
                _mic.MaxVolume = peakBar1.Max;
            }
            // Not chained with else: a bound row with a template updates both.
            if (_template != null)
            {
                _template.MinVolume = peakBar1.Min;
                _template.MaxVolume = peakBar1.Max;
            }
        }
        TemplateDASC _template = null;

        /// <summary>
        /// Called periodically by TargetList to refresh both bars; a template row shows no live
        /// peak, only its saved volume and threshold.
        /// </summary>
        public void Tick()
        {
            if (_asc != null)
            {
                peakBar1.Redraw(_asc.Volume);
                peakBar2.Redraw(_asc.Peak, _asc.DuckThreshold);
            }
            else if (_mic != null)
            {
                peakBar1.Redraw(_mic.Volume);
                peakBar2.Redraw(_mic.Peak, _mic.DuckThreshold);
            }
            else if (_template != null)
            {
                peakBar1.Redraw(_template.OriginalVolume);
                peakBar2.Redraw(0, _template.DuckThreshold);
            }
        }

        private void trackBar1_Scroll(object sender, EventArgs e)
        {
            if (_asc != null)
            {
                // Converts back to a 0..1 fraction: 250 / 1000 = 0.25.
                _asc.DuckThreshold = (float)trackBar1.Value / trackBar1.Maximum;
            }
            else if (_mic != null)
            {
                _mic.DuckThreshold = (float)trackBar1.Value / trackBar1.Maximum;
            }
            if (_template != null)
            {
                _template.DuckThreshold = (float)trackBar1.Value / trackBar1.Maximum;
            }
        }

        private void Target_Resize(object sender, EventArgs e)
        {
            // Caps the name width so a long name stops 3 px short of the on/off button instead of
            // running under it.
            label1.MaximumSize = new Size(onOffButton1.Location.X - label1.Location.X - 3,
                pictureBoxWI1.Size.Height);
        }

        private void closeButton1_MouseClick(object sender, MouseEventArgs e)
        {
            Remove();
        }

        public string TargetName
        {
            get
            {
                if (_asc != null)
                {
                    return _asc.Name;
                }
                else if (_mic != null)
                {
                    return _mic.Name;
                }
                else if (_template != null)
                {
                    return _template.DisplayName;
                }
                return "";
            }
        }

        public Object Source
        {
            get
            {
                if (_asc != null)
                {
                    return _asc;
                }
                else if (_mic != null)
                {
                    return _mic;
                }
                else
                {
                    return null;
                }
            }
        }

        private void SetFalse()
        {
            if (_asc != null)
            {
                _asc.Target = false;
                // The removed row no longer follows its source.
                _asc.NameChanged -= _asc_NameChanged;
                _asc.ProcessClosed -= _asc_ProcessClosed;
                _asc.MinMaxChanged -= _asc_MinMaxChanged;
            }
            else if (_mic != null)
            {
                _mic.Target = false;
                _mic.MinMaxChanged -= _mic_MinMaxChanged;
            }
            if (_template != null)
            {
                _template.Save = false;
            }
        }

        public void Remove()
        {
            SetFalse();
            if (Removed != null)
            {
                Removed(this);
            }
        }

        /// <summary>
        /// Falls back to template mode so the row keeps its settings and a later matching source
        /// can rebind it.
        /// </summary>
        private void _asc_ProcessClosed(DuckerASC dasc)
        {
            // The row no longer follows the exited session.
            dasc.NameChanged -= _asc_NameChanged;
            dasc.ProcessClosed -= _asc_ProcessClosed;
            dasc.MinMaxChanged -= _asc_MinMaxChanged;
            // Marshalled to the UI thread, where Tick reads _asc and the controls live.
            InvokeAction(() =>
            {
                _asc = null;
                _isTemplate = true;
                pictureBoxWI1.Image = Properties.Resources.na;
                // Assumes a template has been supplied.
                label1.Text = _template.DisplayName;
            });
        }

        private void onOffButton1_MouseClick(object sender, MouseEventArgs e)
        {
            if (_asc != null)
            {
                _asc.TargetOn = onOffButton1.IsOn;
            }
            else if (_mic != null)
            {
                _mic.TargetOn = onOffButton1.IsOn;
            }
            if (_template != null)
            {
                _template.TargetOn = onOffButton1.IsOn;
            }
        }

        private void label1_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Runs the action on the UI thread, blocking until done when called from another thread.
        /// </summary>
        void InvokeAction(Action a)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(a);
            }
            else
            {
                a();
            }
        }
    }
}
