/*
 * Shows one trigger source as a panel with a name, an icon, an on/off button, a peak bar and a
 * threshold slider. The source is a DuckerASC session, a Microphone or a TemplateDASC. A live
 * source in _asc or _mic takes precedence, and _template, when set, gets the same edits from the
 * controls alongside it. TriggerList polls setPeak to redraw the bar and pull thresholds back into
 * the slider. The close button runs Remove, which clears the source's Trigger flag and then raises
 * Removed. When a session's process closes, the panel falls back to template state and can be
 * given a new source through SetSource.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using DuckerLibrary;

namespace UserControls
{
    public partial class Trigger : UserControl
    {
        /// <summary>
        /// At most one of _asc and _mic is expected to be live; every getter and handler checks
        /// _asc first, then _mic, then _template.
        /// </summary>
        private DuckerASC _asc;
        private Microphone _mic;
        private TemplateDASC _template;
        /// <summary>
        /// True for panels built from a template, and for live panels after their process closes,
        /// until a source attaches; TriggerList only lets a new source attach where this is true.
        /// </summary>
        private bool _isTemplate;

        /// <summary>
        /// Raised by Remove after SetFalse, so by the time listeners run the source no longer has
        /// its Trigger flag set.
        /// </summary>
        public event RemovedEventHandler Removed;
        public delegate void RemovedEventHandler(object sender);

        /// <summary>
        /// Raised by the cog button; this panel only passes itself, and the subscriber opens any
        /// settings UI.
        /// </summary>
        public event SettingsEventHandler SettingsClicked;
        public delegate void SettingsEventHandler(object sender);

        /// <summary>
        /// Shared start for every constructor; the child controls exist only after
        /// InitializeComponent, so it must run before any control is assigned.
        /// </summary>
        private void Common()
        {
            InitializeComponent();
            this.DoubleBuffered = true;
        }
        /// <summary>
        /// With a null asc, SetASC leaves the designer defaults and no source, so the getters
        /// return empty values.
        /// </summary>
        public Trigger(DuckerASC asc)
        {
            this.Common();
            this.SetASC(asc);
        }
        private void _asc_NameChanged(string name)
        {
            this.label1.Text = name;
        }

        public Trigger(Microphone mic)
        {
            this.Common();
            this.SetMicrophone(mic);
        }

        /// <summary>
        /// Builds a placeholder panel from saved settings; it has no peak to show and only accepts
        /// a live source later through SetSource.
        /// </summary>
        public Trigger(TemplateDASC template)
        {
            // These two fields need no controls, which is why they can be set before Common;
            // SetFalse turns Save back off when the panel is removed.
            _isTemplate = true;

            template.Save = true;

            Common();
            _template = template;

            onOffButton1.IsOn = _template.TriggerOn;

            this.label1.Text = _template.DisplayName;
            // The hidden track bar runs from 0 to 1000, so a threshold of 0.25 becomes 250;
            // TrackBar.Value throws outside that range, so a threshold must lie between 0 and 1.
            noFocusTrackBar1.Value = (int)(_template.TriggerThreshold * 1000);
            customTrackBar1.RightVal = _template.DynamicThreshold;
            customTrackBar1.LeftVal = _template.TriggerThreshold;
            peakBar1.Type = PeakBarType.TRIGGER;
            pictureBoxWI1.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            pictureBoxWI1.Image = Properties.Resources.na;
        }

        /// <summary>
        /// Attaching a session clears template state and subscribes to ProcessClosed and
        /// NameChanged; _asc_ProcessClosed and SetFalse undo both subscriptions.
        /// </summary>
        private void SetASC(DuckerASC asc)
        {
            _asc = asc;

            if (_asc != null)
            {
                _isTemplate = false;
                // Marks the session as used by a trigger; SetFalse sets it back to false on
                // removal.
                _asc.Trigger = true;

                this.onOffButton1.IsOn = _asc.TriggerOn;

                _asc.ProcessClosed += new DuckerASC.ProcessClosedEventHandler(_asc_ProcessClosed);

                this.label1.Text = _asc.Name;
                _asc.NameChanged += new DuckerASC.NameChangedEventHandler(_asc_NameChanged);
                // Same 0 to 1000 scaling as the template constructor.
                this.noFocusTrackBar1.Value = (int)(_asc.TriggerThreshold * 1000);
                this.customTrackBar1.RightVal = _asc.DynamicThreshold;
                this.customTrackBar1.LeftVal = _asc.TriggerThreshold;
                this.peakBar1.Type = PeakBarType.TRIGGER;
                this.pictureBoxWI1.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                SetPicture();
            }
        }

        /// <summary>
        /// Same steps as SetASC, but a microphone has no process events to follow and always gets
        /// the microphone image.
        /// </summary>
        private void SetMicrophone(Microphone mic)
        {
            _mic = mic;

            if (_mic != null)
            {
                _isTemplate = false;
                _mic.Trigger = true;
                this.onOffButton1.IsOn = _mic.TriggerOn;
                this.label1.Text = _mic.Name;
                this.noFocusTrackBar1.Value = (int)(_mic.TriggerThreshold * 1000);
                this.customTrackBar1.RightVal = _mic.DynamicThreshold;
                this.customTrackBar1.LeftVal = _mic.TriggerThreshold;
                this.peakBar1.Type = PeakBarType.TRIGGER;
                this.pictureBoxWI1.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                this.pictureBoxWI1.Image = Properties.Resources.microphone;
            }
        }

        /// <summary>
        /// Only an object whose exact type is DuckerASC or Microphone is attached; subclasses,
        /// templates and null leave the panel unchanged.
        /// </summary>
        public void SetSource(object o)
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
        /// Gives a live panel a template to mirror edits into and to fall back on after its process
        /// closes.
        /// </summary>
        public void SetRealTemplate(TemplateDASC template)
        {
            _template = template;
        }

        /// <summary>
        /// Copies the peak and DF envelope settings, the coefficients and the multiplier from
        /// source onto _template; _template must already be set.
        /// </summary>
        public void SetFunctionsAndFilter(TemplateDASC source)
        {
            _template.Peak_AttackFormula       =   source.Peak_AttackFormula              ;                
            _template.Peak_AttackLength        =   source.Peak_AttackLength              ;                  
            _template.Peak_AttackPower         =   source.Peak_AttackPower              ;                 
            _template.Peak_DuckLevel           =   source.Peak_DuckLevel              ;               
            _template.Peak_TotalLength         =   source.Peak_TotalLength              ;                 
            _template.Peak_LimitControl        =   source.Peak_LimitControl              ;                  
            _template.Peak_ReleaseFormula      =   source.Peak_ReleaseFormula              ;                   
            _template.Peak_ReleaseLength       =   source.Peak_ReleaseLength             ;                    
            _template.Peak_ReleasePower        =   source.Peak_ReleasePower             ;                     
            _template.Peak_ReleasePower2       =   source.Peak_ReleasePower2             ;                     
            _template.Peak_SustainLength       =   source.Peak_SustainLength             ;                      
            _template.DF_AttackFormula         =   source.DF_AttackFormula             ;                       
            _template.DF_AttackLength          =   source.DF_AttackLength             ;                        
            _template.DF_AttackPower           =   source.DF_AttackPower             ;                         
            _template.DF_DuckLevel             =   source.DF_DuckLevel             ;                         
            _template.DF_TotalLength           =   source.DF_TotalLength             ;                         
            _template.DF_LimitControl          =   source.DF_LimitControl             ;                        
            _template.DF_ReleaseFormula        =   source.DF_ReleaseFormula               ;                   
            _template.DF_ReleaseLength         =   source.DF_ReleaseLength               ;                    
            _template.DF_ReleasePower          =   source.DF_ReleasePower               ;                     
            _template.DF_ReleasePower2         =   source.DF_ReleasePower2               ;                     
            _template.DF_SustainLength         =   source.DF_SustainLength               ;                     
            _template.InputCoefficients        =   source.InputCoefficients               ;                    
            _template.Multiplier               =   source.Multiplier              ;                    
            _template.OutputCoefficients       =   source.OutputCoefficients               ;                    
        }

        /// <summary>
        /// Afterwards _asc is null, so setPeak and the handlers fall through to the _template
        /// branch, and IsTemplate lets TriggerList attach a new session with the same identifier.
        /// </summary>
        private void _asc_ProcessClosed(DuckerASC dasc)
        {
            // The panel no longer follows the exited session.
            dasc.ProcessClosed -= _asc_ProcessClosed;
            dasc.NameChanged -= _asc_NameChanged;
            // Marshalled because this handler may run off the UI thread, where setPeak reads _asc.
            InvokeAction(new System.Action(() => {
                _asc = null;

                _isTemplate = true;

                pictureBoxWI1.Image = Properties.Resources.na;

                // Needs _template to be set, either by the template constructor or by
                // SetRealTemplate.
                label1.Text = _template.DisplayName;
            }));

        }

        private void _asc_ThresholdChanged()
        {
            try
            {
                if (_asc != null)
                {
                    if (this.InvokeRequired)
                    {
                        this.Invoke(new System.Action(() =>
                        {
                            customTrackBar1.LeftVal = _asc.TriggerThreshold;
                            customTrackBar1.RightVal = _asc.DynamicThreshold;
                        }));
                    }
                    else
                    {
                        customTrackBar1.LeftVal = _asc.TriggerThreshold;
                        customTrackBar1.RightVal = _asc.DynamicThreshold;
                    }
                }
                else if (_mic != null)
                {
                    if (this.InvokeRequired)
                    {
                        this.Invoke(new System.Action(() =>
                        {
                            customTrackBar1.LeftVal = _mic.TriggerThreshold;
                            customTrackBar1.RightVal = _mic.DynamicThreshold;
                        }));
                    }
                    else
                    {
                        customTrackBar1.LeftVal = _mic.TriggerThreshold;
                        customTrackBar1.RightVal = _mic.DynamicThreshold;
                    }
                }
                else if (_template != null)
                {

                }
            }
            catch (Exception e)
            { }
        }

        /// <summary>
        /// Shows the icon of the session process's executable; any failure, such as denied access
        /// to the module, falls back to the speaker image.
        /// </summary>
        private void SetPicture()
        {
            // Inside the try, since a process that has already exited is not found.
            try
            {
                using (var pr = Process.GetProcessById(_asc.ProcessID))
                using (Icon ico = Icon.ExtractAssociatedIcon(pr.MainModule.FileName))
                {
                    if (ico != null)
                        pictureBoxWI1.Image = ico.ToBitmap();
                }
            }
            catch (Exception ex)
            {
                pictureBoxWI1.Image = Properties.Resources.speaker;
            }
        }

        /// <summary>
        /// Polled through TriggerList.setPeaks. It redraws the bar against the trigger threshold
        /// and copies thresholds from the source into the slider only when they differ, so values
        /// changed elsewhere show up without reassigning unchanged ones on every poll.
        /// </summary>
        public void setPeak()
        {
            if (_asc != null)
            {
                peakBar1.Redraw(_asc.Peak, _asc.TriggerThreshold);

                if (customTrackBar1.RightVal != _asc.DynamicThreshold)
                    customTrackBar1.RightVal = _asc.DynamicThreshold;

                if (customTrackBar1.LeftVal != _asc.TriggerThreshold)
                    customTrackBar1.LeftVal = _asc.TriggerThreshold;

                // The second slider handle, which edits DynamicThreshold, is shown only while
                // dynamic mode is on and the default trigger is off.
                customTrackBar1.TwoButtons = _asc.DynamicOn && !_asc.DefaultTrigger;
            }
            else if (_mic != null)
            {
                peakBar1.Redraw(_mic.Peak, _mic.TriggerThreshold);

                if (customTrackBar1.RightVal != _mic.DynamicThreshold)
                    customTrackBar1.RightVal = _mic.DynamicThreshold;

                if (customTrackBar1.LeftVal != _mic.TriggerThreshold)
                    customTrackBar1.LeftVal = _mic.TriggerThreshold;

                customTrackBar1.TwoButtons = _mic.DynamicOn && !_mic.DefaultTrigger;
            }
            else if (_template != null)
            {
                // A template has no live signal, so the bar is drawn with a peak of 0.
                peakBar1.Redraw(0, _template.TriggerThreshold);

                if (customTrackBar1.RightVal != _template.DynamicThreshold)
                    customTrackBar1.RightVal = _template.DynamicThreshold;

                if (customTrackBar1.LeftVal != _template.TriggerThreshold)
                    customTrackBar1.LeftVal = _template.TriggerThreshold;

                customTrackBar1.TwoButtons = _template.DynamicOn && !_template.DefaultTrigger;
            }
        }

        private void closeButton1_MouseClick(object sender, MouseEventArgs e)
        {
            Remove();
        }

        /// <summary>
        /// Releases the source. The live source loses its Trigger flag, and a template, whether the
        /// panel's own or one mirrored by a live panel, stops being saved.
        /// </summary>
        private void SetFalse()
        {
            if (_asc != null)
            {
                _asc.Trigger = false;
                // The removed panel no longer follows the session.
                _asc.ProcessClosed -= _asc_ProcessClosed;
                _asc.NameChanged -= _asc_NameChanged;
            }
            else if (_mic != null)
            {
                _mic.Trigger = false;
            }

            if (_template != null)
                _template.Save = false;
        }

        /// <summary>
        /// SetFalse must run before Removed, since the TriggerList handler takes the panel out of
        /// the list.
        /// </summary>
        public void Remove()
        {
            SetFalse();

            if (Removed != null)
                Removed(this);
        }

        private void cogWheelButton1_MouseClick(object sender, MouseEventArgs e)
        {
            if (SettingsClicked != null)
                SettingsClicked(this);
        }

        /// <summary>
        /// Converts the 0 to 1000 track bar back to a float threshold, for example 250 becomes
        /// 0.25.
        /// </summary>
        private void trackBar1_ValueChanged(object sender, EventArgs e)
        {
            if (_asc != null)
                _asc.TriggerThreshold = (float)(noFocusTrackBar1.Value / 1000.0);
            else if (_mic != null)
                _mic.TriggerThreshold = (float)(noFocusTrackBar1.Value / 1000.0);

            // The template is updated in addition to the live source, so a live panel keeps its
            // template in step.
            if (_template != null)
                _template.TriggerThreshold = (float)(noFocusTrackBar1.Value / 1000.0);
        }

        /// <summary>
        /// Same precedence as the fields; empty when no source is set.
        /// </summary>
        public string TriggerName
        {
            get
            {
                if (_asc != null)
                    return _asc.Name;
                else if (_mic != null)
                    return _mic.Name;
                else if (_template != null)
                    return _template.DisplayName;
                else
                    return "";
            }
        }

        public object Source
        {
            get
            {
                if (_asc != null)
                    return _asc;
                else if (_mic != null)
                    return _mic;
                else if (_template != null)
                    return _template;
                else
                    return null;
            }
        }

        /// <summary>
        /// TriggerList compares this value to find a panel already showing the same source, so a
        /// session or microphone and its template match when their identifiers agree.
        /// </summary>
        public string Identifier
        {
            get
            {
                if (_asc != null)
                    return _asc.SessionIdentifier;
                else if (_mic != null)
                    return _mic.GetIdentifier();
                else if (_template != null)
                    return _template.SessionIdentifier;
                else
                    return "";
            }
        }

        public bool IsTemplate
        {
            get { return _isTemplate; }
        }

        private void Trigger_Resize(object sender, EventArgs e)
        {
            // Keeps the label between the icon and the on/off button: with the button at 140 and
            // the label at 34, the label may be at most 103 pixels wide and as tall as the icon.
            label1.MaximumSize = new System.Drawing.Size(onOffButton1.Location.X - label1.Location.X - 3, pictureBoxWI1.Size.Height);
        }

        /// <summary>
        /// The button flips IsOn itself, and the new state is copied into the live source and the
        /// template.
        /// </summary>
        private void onOffButton1_MouseClick(object sender, MouseEventArgs e)
        {
            if (_asc != null)
                _asc.TriggerOn = onOffButton1.IsOn;
            else if (_mic != null)
                _mic.TriggerOn = onOffButton1.IsOn;

            if (_template != null)
                _template.TriggerOn = onOffButton1.IsOn;
        }

        /// <summary>
        /// Left handle edits TriggerThreshold; the right handle below edits DynamicThreshold in the
        /// same way.
        /// </summary>
        private void customTrackBar1_LeftChanged(float f)
        {
            if (_asc != null)
                _asc.TriggerThreshold = f;
            else if (_mic != null)
                _mic.TriggerThreshold = f;

            if (_template != null)
                _template.TriggerThreshold = f;
        }

        private void customTrackBar1_RightChanged(float f)
        {
            if (_asc != null)
                _asc.DynamicThreshold = f;
            else if (_mic != null)
                _mic.DynamicThreshold = f;

            if (_template != null)
                _template.DynamicThreshold = f;
        }

        private void label1_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Invoke blocks until the action has run on the UI thread, so the caller sees the changes
        /// on return.
        /// </summary>
        private void InvokeAction(Action a)
        {
            if (this.InvokeRequired)
                this.Invoke(a);
            else
                a();
        }
    }
}
