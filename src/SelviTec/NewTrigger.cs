/*
 * Dialog that lets the user pick an audio source that is not yet a trigger (a DuckerASC or
 * Microphone), or edit the source of an existing trigger, and tune its trigger settings. The
 * constructors fill the source combo box. LoadSettings copies the selected source's values into
 * the controls, and SetTemplate snapshots those values into template and records
 * PreviousSelection. Control handlers write each change straight into the selected source object,
 * so edits apply live; for a TemplateDASC, the peak and ducking functions are copied back through
 * the editors' Changed events. When the selection moves, or the form closes without Confirm, the
 * previously selected DuckerASC or Microphone is reset from template, while a 10 ms timer keeps
 * redrawing the peak bar.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DuckerLibrary;
using Functions = DuckerLibrary.Functions;
using System.Linq;

namespace SelviTec
{
    /// <summary>
    /// After the dialog is hidden, the caller reads DialogResult and the chosen source through
    /// getSelectedSource.
    /// </summary>
    public class NewTrigger : Form
    {
        /// <summary>
        /// Snapshot of the selected source's settings, taken by SetTemplate and retaken on each
        /// selection change; passing it to LoadSettings on a DuckerASC or Microphone undoes the
        /// live edits made while that source was selected.
        /// </summary>
        private TemplateDASC template;

        /// <summary>
        /// Source that template was taken from; it stays null if the combo box was empty at
        /// construction, and the selection and closing handlers use it to know which object to
        /// reset.
        /// </summary>
        private object PreviousSelection;

        /// <summary>
        /// Puts the given microphone first if it is not already a trigger, followed by every
        /// DuckerASC whose Trigger flag is false, in list order.
        /// </summary>
        public NewTrigger(List<DuckerLibrary.DuckerASC> ascList, Microphone mic)
        {
            InitializeComponent();
            // The name label is used only by the constructor that edits an existing trigger; here
            // the combo box picks the source.
            this.labelSource.Visible = false;

            List<object> sources = new List<object>();
            if (mic != null && !mic.Trigger)
            {
                sources.Add(mic);
            }

            sources.AddRange(ascList.FindAll(a => !a.Trigger));
            // Binding happens before LoadSettings subscribes the SelectedIndexChanged handler, so
            // any selection change raised by binding never reaches the handler while
            // PreviousSelection is still null.
            comboBox1.DataSource = sources;

            // Fills the controls from the first bound item, if there is one.
            LoadSettings();

            // Stays None until Confirm sets OK; FormClosing treats any other value as a cancel and
            // reverts.
            this.DialogResult = DialogResult.None;

            // With no eligible sources nothing is selected, so no template is taken and
            // PreviousSelection stays null.
            if (comboBox1.Items.Count <= 0)
            {
                return;
            }

            comboBox1.SelectedIndex = 0;
            // The snapshot must exist before the user can change the selection, because the
            // selection handler restores the source being left from it.
            this.SetTemplate();
        }

        /// <summary>
        /// Lists microphones first, then DuckerASCs that are active or inactive; each group skips
        /// null entries and existing triggers and is sorted by its ToString text.
        /// </summary>
        public NewTrigger(List<DuckerLibrary.DuckerASC> ascList, List<Microphone> mics)
        {
            InitializeComponent();
            this.labelSource.Visible = false;

            List<object> sources = new List<object>();
            sources.AddRange(mics.FindAll(a => a != null && !a.Trigger).OrderBy(o => o.ToString()).ToList());
            sources.AddRange(ascList.FindAll(a => a != null && (!a.Trigger && (a.isActive || a.isInActive))).OrderBy(o => o.ToString()).ToList());
            comboBox1.DataSource = sources;

            LoadSettings();

            this.DialogResult = DialogResult.None;

            if (comboBox1.Items.Count <= 0)
            {
                return;
            }

            comboBox1.SelectedIndex = 0;
            this.SetTemplate();
        }

        /// <summary>
        /// Edits the source of an existing trigger: the combo box holds only that source and is
        /// hidden, and the label shows its name instead.
        /// </summary>
        public NewTrigger(UserControls.Trigger _t)
        {
            InitializeComponent();
                this.Text = "Trigger settings";
            this.comboBox1.Items.Add(_t.Source);
            this.comboBox1.SelectedIndex = 0;
            this.labelSource.Visible = true;
            this.comboBox1.Visible = false;
            // Caps the label width at 30 pixels less than the client width (504 - 30 = 474 with
            // the designer size), so a long name stops short of the form edge.
            labelSource.MaximumSize = new System.Drawing.Size(this.ClientSize.Width - 30, labelSource.Height);
            LoadSettings();
            this.DialogResult = DialogResult.None;

            // No empty check is needed here, because one item was just added and selected.
            SetTemplate();
        }


        /// <summary>
        /// Copies the selected source's settings into the controls, with one branch per exact
        /// source type, then subscribes the combo box handler; each constructor calls it once,
        /// after the combo box has its items.
        /// </summary>
        private void LoadSettings()
        {
            peakBar1.Type = UserControls.PeakBarType.TRIGGER;
            if (getSelectedSource() != null)
            {
                // GetType equality is an exact match, so an object of a derived type falls through
                // to the logging branch.
                if (getSelectedSource().GetType() == typeof(DuckerLibrary.DuckerASC))
                {

                    DuckerASC t = getSelectedSource() as DuckerASC;

                    this.labelSource.Text = t.Name;
                    this.abox1.Function = t.PeakFunction;
                    if (t.Function != null)
                    {
                        this.asRbox1.Function = t.Function;
                    }
                    else
                    {
                        // A source without a ducking function gets fixed defaults in the editor:
                        // no attack, sustain and release of 0.5, and a duck percent of 0.1.
                        this.asRbox1.AttackLength = 0f;
                        this.asRbox1.SustainLength = 0.5f;
                        this.asRbox1.ReleaseLength = 0.5f;
                        this.asRbox1.DuckPercent = 0.1f;
                    }
                    this.radioButton1.Checked = t.DefaultTrigger;
                    this.peakSmoothingControl1.SetFilter(t.Filter);

                    // The hidden track bar stores the threshold scaled by its Maximum of 1000 and
                    // truncated, so 0.2537 becomes 253.
                    this.noFocusTrackBar1.Value = (int)(t.TriggerThreshold * this.noFocusTrackBar1.Maximum);

                    this.checkBoxDynamic.Checked = t.DynamicOn;
                    // On the two-handle bar, the right handle holds the dynamic threshold and the
                    // left handle holds the trigger threshold.
                    this.customTrackBar1.RightVal = t.DynamicThreshold;
                    this.customTrackBar1.LeftVal = t.TriggerThreshold;

                }
                else if (getSelectedSource().GetType() == typeof(DuckerLibrary.Microphone))
                {
                    DuckerLibrary.Microphone t = getSelectedSource() as DuckerLibrary.Microphone;

                    this.labelSource.Text = t.Name;
                    this.abox1.Function = t.PeakFunction;
                    if (t.Function != null)
                    {
                        this.asRbox1.Function = t.Function;
                    }
                    else
                    {
                        this.asRbox1.AttackLength = 0f;
                        this.asRbox1.SustainLength = 0.5f;
                        this.asRbox1.ReleaseLength = 0.5f;
                        this.asRbox1.DuckPercent = 0.1f;
                    }
                    this.radioButton1.Checked = t.DefaultTrigger;
                    this.peakSmoothingControl1.SetFilter(t.Filter);

                    this.noFocusTrackBar1.Value = (int)(t.TriggerThreshold * this.noFocusTrackBar1.Maximum);

                    this.checkBoxDynamic.Checked = t.DynamicOn;
                    this.customTrackBar1.RightVal = t.DynamicThreshold;
                    this.customTrackBar1.LeftVal = t.TriggerThreshold;

                }
                else if (getSelectedSource().GetType() == typeof(DuckerLibrary.TemplateDASC))
                {
                    // A TemplateDASC keeps both functions as flat fields, so DuckFunction objects
                    // are rebuilt here for the two editors.
                    DuckerLibrary.TemplateDASC t = getSelectedSource() as DuckerLibrary.TemplateDASC;

                    this.labelSource.Text = t.DisplayName;

                    // Built with true here and with false for the ducking function below.
                    DuckFunction peakFunction = new DuckFunction(true);
                    // Formulas are stored as ints and cast back to the enum here; Abox1_Changed
                    // and AsRbox1_Changed cast them back to int.
                    peakFunction.AttackFormula = (Functions.Function.Formula)t.Peak_AttackFormula;
                    peakFunction.AttackLength = t.Peak_AttackLength;
                    peakFunction.AttackPower = t.Peak_AttackPower;
                    peakFunction.DuckPercent = t.Peak_DuckLevel;
                    peakFunction.Length = t.Peak_TotalLength;
                    peakFunction.LimitControl = t.Peak_LimitControl;
                    peakFunction.ReleaseFormula = (Functions.Function.Formula)t.Peak_ReleaseFormula;
                    peakFunction.ReleaseLength = t.Peak_ReleaseLength;
                    peakFunction.ReleasePower = t.Peak_ReleasePower;
                    peakFunction.ReleasePower2 = t.Peak_ReleasePower2;
                    peakFunction.SustainLength = t.Peak_SustainLength;
                    this.abox1.Function = peakFunction;

                    DuckFunction duckFunction = new DuckFunction(false);
                    duckFunction.AttackFormula = (Functions.Function.Formula)t.DF_AttackFormula;
                    duckFunction.AttackLength = t.DF_AttackLength;
                    duckFunction.AttackPower = t.DF_AttackPower;
                    duckFunction.DuckPercent = t.DF_DuckLevel;
                    duckFunction.Length = t.DF_TotalLength;
                    duckFunction.LimitControl = t.DF_LimitControl;
                    duckFunction.ReleaseFormula = (Functions.Function.Formula)t.DF_ReleaseFormula;
                    duckFunction.ReleaseLength = t.DF_ReleaseLength;
                    duckFunction.ReleasePower = t.DF_ReleasePower;
                    duckFunction.ReleasePower2 = t.DF_ReleasePower2;
                    duckFunction.SustainLength = t.DF_SustainLength;
                    this.asRbox1.Function = duckFunction;

                    this.radioButton1.Checked = t.DefaultTrigger;

                    // The smoothing filter is rebuilt from only the template's coefficients and
                    // multiplier.
                    PeakFilter filter = new PeakFilter(false);
                    filter.InputCoefficients = t.InputCoefficients;
                    filter.Multiplier = t.Multiplier;
                    filter.OutputCoefficients = t.OutputCoefficients;
                    this.peakSmoothingControl1.SetFilter(filter);

                    this.checkBoxDynamic.Checked = t.DynamicOn;
                    this.customTrackBar1.RightVal = t.DynamicThreshold;
                    this.customTrackBar1.LeftVal = t.TriggerThreshold;

                    // Write-back handlers are attached only for a TemplateDASC, whose settings
                    // live in flat fields rather than in the editors' function objects; each
                    // handler also re-checks the type before writing.
                    this.asRbox1.Changed += AsRbox1_Changed;
                    this.abox1.Changed += Abox1_Changed;
                    this.peakSmoothingControl1.Changed += PeakSmoothingControl1_Changed;

                }
                else
                {
                    // For an unknown source type, only a log entry is written, and the controls
                    // keep their designer values.
                    Logger.Log.AddEntry("NewTrigger: Source type error.");
                }
            }
            // Attached after the controls are filled, and also when nothing is selected; since
            // LoadSettings runs once per form, it is attached once.
            comboBox1.SelectedIndexChanged += new EventHandler(this.comboBox1_SelectedIndexChanged);
        }

        /// <summary>
        /// Copies only the input coefficients from the smoothing control into a TemplateDASC
        /// source; other source types are ignored.
        /// </summary>
        private void PeakSmoothingControl1_Changed(object sender)
        {
            if (getSelectedSource() != null && getSelectedSource().GetType() == typeof(DuckerLibrary.TemplateDASC))
            {
                DuckerLibrary.TemplateDASC asc = getSelectedSource() as DuckerLibrary.TemplateDASC;
                asc.InputCoefficients = peakSmoothingControl1.GetInputCoefficients();
            }
        }

        /// <summary>
        /// Copies every field of the peak gain editor's function into the Peak_ fields of a
        /// TemplateDASC source, converting the formula enums to int.
        /// </summary>
        private void Abox1_Changed(object sender)
        {
            if (getSelectedSource() != null && getSelectedSource().GetType() == typeof(DuckerLibrary.TemplateDASC))
            {
                DuckerLibrary.TemplateDASC asc = getSelectedSource() as DuckerLibrary.TemplateDASC;
                DuckFunction f = abox1.Function;
                asc.Peak_AttackFormula = (int)f.AttackFormula;
                asc.Peak_AttackLength = f.AttackLength;
                asc.Peak_AttackPower = f.AttackPower;
                asc.Peak_DuckLevel = f.DuckPercent;
                asc.Peak_TotalLength = f.Length;
                asc.Peak_LimitControl = f.LimitControl;
                asc.Peak_ReleaseFormula = (int)f.ReleaseFormula;
                asc.Peak_ReleaseLength = f.ReleaseLength;
                asc.Peak_ReleasePower = f.ReleasePower;
                asc.Peak_ReleasePower2 = f.ReleasePower2;
                asc.Peak_SustainLength = f.SustainLength;
            }
        }

        /// <summary>
        /// Copies every field of the ducking editor's function into the DF_ fields of a
        /// TemplateDASC source, converting the formula enums to int.
        /// </summary>
        private void AsRbox1_Changed(object sender)
        {
            if (getSelectedSource() != null && getSelectedSource().GetType() == typeof(DuckerLibrary.TemplateDASC))
            {
                DuckerLibrary.TemplateDASC asc = getSelectedSource() as DuckerLibrary.TemplateDASC;
                DuckFunction f = asRbox1.Function;
                asc.DF_AttackFormula = (int)f.AttackFormula;
                asc.DF_AttackLength = f.AttackLength;
                asc.DF_AttackPower = f.AttackPower;
                asc.DF_DuckLevel = f.DuckPercent;
                asc.DF_TotalLength = f.Length;
                asc.DF_LimitControl = f.LimitControl;
                asc.DF_ReleaseFormula = (int)f.ReleaseFormula;
                asc.DF_ReleaseLength = f.ReleaseLength;
                asc.DF_ReleasePower = f.ReleasePower;
                asc.DF_ReleasePower2 = f.ReleasePower2;
                asc.DF_SustainLength = f.SustainLength;
            }
        }

        /// <summary>
        /// Snapshots the current selection: a DuckerASC or Microphone produces its template through
        /// GetTemplate, while a TemplateDASC is copied with the copy constructor. With nothing
        /// selected, template is left unchanged.
        /// </summary>
        private void SetTemplate()
        {
            // Set first, so PreviousSelection matches the selection even when the type is unknown
            // and no new template is taken.
            PreviousSelection = getSelectedSource();

            if (getSelectedSource() != null)
            {
                if (getSelectedSource().GetType() == typeof(DuckerLibrary.DuckerASC))
                {
                    this.template = (getSelectedSource() as DuckerLibrary.DuckerASC).GetTemplate();
                }
                else if (getSelectedSource().GetType() == typeof(DuckerLibrary.Microphone))
                {
                    this.template = (getSelectedSource() as DuckerLibrary.Microphone).GetTemplate();
                }
                else if (getSelectedSource().GetType() == typeof(TemplateDASC))
                {
                    this.template = new TemplateDASC(getSelectedSource() as TemplateDASC);
                }
                else
                {
                    Logger.Log.AddEntry("NewTrigger: Source type error.");
                }
            }

        }

        /// <summary>
        /// Sets both radio buttons from DefaultTrigger; the button turned on runs its
        /// CheckedChanged handler, which sizes the form and shows or hides the advanced controls.
        /// It then fits both editors into their tab pages.
        /// </summary>
        private void NewTrigger_Load(object sender, EventArgs e)
        {
            if (getSelectedSource() != null)
            {
                if (getSelectedSource().GetType() == typeof(DuckerLibrary.DuckerASC))
                {
                    this.radioButton1.Checked = (getSelectedSource() as DuckerLibrary.DuckerASC).DefaultTrigger;
                    this.radioButton2.Checked = !(getSelectedSource() as DuckerLibrary.DuckerASC).DefaultTrigger;
                }
                else if (getSelectedSource().GetType() == typeof(DuckerLibrary.Microphone))
                {
                    this.radioButton1.Checked = (getSelectedSource() as DuckerLibrary.Microphone).DefaultTrigger;
                    this.radioButton2.Checked = !(getSelectedSource() as DuckerLibrary.Microphone).DefaultTrigger;
                }
                else if (getSelectedSource().GetType() == typeof(DuckerLibrary.TemplateDASC))
                {
                    this.radioButton1.Checked = (getSelectedSource() as DuckerLibrary.TemplateDASC).DefaultTrigger;
                    this.radioButton2.Checked = !(getSelectedSource() as DuckerLibrary.TemplateDASC).DefaultTrigger;
                }
                else
                {
                    Logger.Log.AddEntry("NewTrigger: Source type error.");
                }
            }

            // Both editors sit at (3, 3) and are 6 pixels narrower than their tab page, leaving 3
            // pixels on each side; the peak editor also takes the ducking editor's height.
            this.abox1.Location = new System.Drawing.Point(3, 3);
            abox1.Width = tabControl1.TabPages[0].Width - 6;
            abox1.Height = asRbox1.Height;

            this.asRbox1.Location = new System.Drawing.Point(3, 3);
            asRbox1.Width = tabControl1.TabPages[1].Width - 6;

        }

        /// <summary>
        /// Marks the dialog confirmed and hides it; the live edits on the selected source are kept
        /// because FormClosing reverts only when the result is not OK.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.OK;
            this.Hide();
        }

        /// <summary>
        /// Public so the caller can read the chosen source; it returns null when the combo box has
        /// no selection.
        /// </summary>
        public object getSelectedSource()
        {
            return comboBox1.SelectedItem;
        }

        /// <summary>
        /// Runs every 10 ms. A live source's Peak is clamped to 0..1 before drawing, so 1.3 draws
        /// as 1 and -0.2 as 0; a TemplateDASC has no live level, so only its threshold marker is
        /// drawn over an empty bar.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            if (getSelectedSource() != null)
            {
                if (getSelectedSource().GetType() == typeof(DuckerLibrary.DuckerASC))
                {

                    float peak = Math.Max(Math.Min((getSelectedSource() as DuckerLibrary.DuckerASC).Peak, 1f), 0f);
                    peakBar1.Redraw(peak, (getSelectedSource() as DuckerLibrary.DuckerASC).TriggerThreshold);
                }
                else if (getSelectedSource().GetType() == typeof(DuckerLibrary.Microphone))
                {
                    float peak = Math.Max(Math.Min((getSelectedSource() as DuckerLibrary.Microphone).Peak, 1f), 0f);
                    peakBar1.Redraw(peak, (getSelectedSource() as DuckerLibrary.Microphone).TriggerThreshold);
                }
                else if (getSelectedSource().GetType() == typeof(DuckerLibrary.TemplateDASC))
                {
                    peakBar1.Redraw(0f, (getSelectedSource() as DuckerLibrary.TemplateDASC).TriggerThreshold);
                }
                else
                {
                    Logger.Log.AddEntry("NewTrigger: Source type error.");
                }
            }
        }


        /// <summary>
        /// Reverses the scaling in LoadSettings: a value of 253 out of 1000 gives a threshold of
        /// 0.253. The cast to double keeps integer division from turning every value below the
        /// maximum into 0.
        /// </summary>
        private void noFocusTrackBar1_ValueChanged(object sender, EventArgs e)
        {
            if (getSelectedSource() != null)
            {
                if (getSelectedSource().GetType() == typeof(DuckerLibrary.DuckerASC))
                {
                    (getSelectedSource() as DuckerLibrary.DuckerASC).TriggerThreshold = (float)((double)this.noFocusTrackBar1.Value / this.noFocusTrackBar1.Maximum);

                }
                else if (getSelectedSource().GetType() == typeof(DuckerLibrary.Microphone))
                {
                    (getSelectedSource() as DuckerLibrary.Microphone).TriggerThreshold = (float)((double)this.noFocusTrackBar1.Value / this.noFocusTrackBar1.Maximum);

                }
                else if (getSelectedSource().GetType() == typeof(DuckerLibrary.TemplateDASC))
                {
                    (getSelectedSource() as DuckerLibrary.TemplateDASC).TriggerThreshold = (float)((double)this.noFocusTrackBar1.Value / this.noFocusTrackBar1.Maximum);

                }
                else
                {
                    Logger.Log.AddEntry("NewTrigger: Source type error.");
                }
            }
        }

        /// <summary>
        /// Runs when the user picks another source. It first resets the source being left from
        /// template, discarding its live edits, then loads the new source into the controls and
        /// snapshots it; the reset and load branches cover DuckerASC and Microphone.
        /// </summary>
        private void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (PreviousSelection.GetType() == typeof(DuckerLibrary.DuckerASC))
            {
                (PreviousSelection as DuckerLibrary.DuckerASC).LoadSettings(template);
            }
            else if (PreviousSelection.GetType() == typeof(DuckerLibrary.Microphone))
            {
                (PreviousSelection as DuckerLibrary.Microphone).LoadSettings(template);
            }

            if (getSelectedSource() != null)
            {
                if (getSelectedSource().GetType() == typeof(DuckerLibrary.DuckerASC))
                {
                    DuckerLibrary.DuckerASC t = getSelectedSource() as DuckerLibrary.DuckerASC;

                    this.noFocusTrackBar1.Value = (int)(t.TriggerThreshold * this.noFocusTrackBar1.Maximum);
                    this.customTrackBar1.RightVal = t.DynamicThreshold;
                    this.customTrackBar1.LeftVal = t.TriggerThreshold;

                    this.checkBoxDynamic.Checked = t.DynamicOn;
                    // The mode is shown for the new source, as NewTrigger_Load does for the first.
                    this.radioButton1.Checked = t.DefaultTrigger;
                    this.radioButton2.Checked = !t.DefaultTrigger;
                    // The editors receive the source's own function and filter objects for
                    // display.
                    this.asRbox1.Function = t.Function;
                    this.abox1.Function = t.PeakFunction;
                    peakSmoothingControl1.SetFilter(t.Filter);
                    // Retaken from the newly loaded source, so the next switch or a cancel
                    // restores this source.
                    this.template = t.GetTemplate();
                }
                else if (getSelectedSource().GetType() == typeof(DuckerLibrary.Microphone))
                {
                    DuckerLibrary.Microphone t = getSelectedSource() as DuckerLibrary.Microphone;

                    this.noFocusTrackBar1.Value = (int)(t.TriggerThreshold * this.noFocusTrackBar1.Maximum);

                    this.customTrackBar1.RightVal = t.DynamicThreshold;
                    this.customTrackBar1.LeftVal = t.TriggerThreshold;

                    this.checkBoxDynamic.Checked = t.DynamicOn;
                    this.radioButton1.Checked = t.DefaultTrigger;
                    this.radioButton2.Checked = !t.DefaultTrigger;
                    this.asRbox1.Function = t.Function;
                    this.abox1.Function = t.PeakFunction;
                    peakSmoothingControl1.SetFilter(t.Filter);
                    this.template = t.GetTemplate();
                }
                else
                {
                    Logger.Log.AddEntry("NewTrigger: Source type error.");
                }
            }

            // Recorded last, so the next change resets this source.
            PreviousSelection = getSelectedSource();
        }

        /// <summary>
        /// Default mode hides the tab pages and the Dynamic box and shows a single threshold
        /// handle. It shrinks the form by the tab control height plus 30, giving 455 - 273 - 30 =
        /// 152 with the designer sizes, and NewTrigger_Resize then moves Confirm up.
        /// </summary>
        private void radioButton1_CheckedChanged(object sender, EventArgs e)
        {
            if (radioButton1.Checked)
            {
                this.radioButton2.Checked = false;

                tabControl1.Visible = false;

                checkBoxDynamic.Visible = false;

                customTrackBar1.TwoButtons = false;

                this.Height = 455 - tabControl1.Height - 30;

                // The mode is written into the source at once, like every other edit in this
                // dialog.
                if (getSelectedSource() != null)
                {
                    if (getSelectedSource().GetType() == typeof(DuckerLibrary.DuckerASC))
                    {
                        (getSelectedSource() as DuckerLibrary.DuckerASC).DefaultTrigger = true;
                    }
                    else if (getSelectedSource().GetType() == typeof(DuckerLibrary.Microphone))
                    {
                        (getSelectedSource() as DuckerLibrary.Microphone).DefaultTrigger = true;
                    }
                    else if (getSelectedSource().GetType() == typeof(DuckerLibrary.TemplateDASC))
                    {
                        (getSelectedSource() as DuckerLibrary.TemplateDASC).DefaultTrigger = true;
                    }
                    else
                    {
                        Logger.Log.AddEntry("NewTrigger: Source type error.");
                    }
                }
            }
        }

        /// <summary>
        /// Advanced mode restores the full 455-pixel height and the advanced controls. The second
        /// threshold handle appears only if the source's DynamicOn is set.
        /// </summary>
        private void radioButton2_CheckedChanged(object sender, EventArgs e)
        {
            if (radioButton2.Checked)
            {
                this.radioButton1.Checked = false;

                tabControl1.Visible = true;

                checkBoxDynamic.Visible = true;

                this.Height = 455;

                if (getSelectedSource() != null)
                {
                    if (getSelectedSource().GetType() == typeof(DuckerLibrary.DuckerASC))
                    {
                        DuckerLibrary.DuckerASC t = getSelectedSource() as DuckerLibrary.DuckerASC;

                        t.DefaultTrigger = false;
                        customTrackBar1.TwoButtons = t.DynamicOn;

                    }
                    else if (getSelectedSource().GetType() == typeof(DuckerLibrary.Microphone))
                    {
                        DuckerLibrary.Microphone t = getSelectedSource() as DuckerLibrary.Microphone;

                        t.DefaultTrigger = false;
                        customTrackBar1.TwoButtons = t.DynamicOn;
                    }
                    else if (getSelectedSource().GetType() == typeof(DuckerLibrary.TemplateDASC))
                    {
                        DuckerLibrary.TemplateDASC t = getSelectedSource() as DuckerLibrary.TemplateDASC;

                        t.DefaultTrigger = false;
                        customTrackBar1.TwoButtons = t.DynamicOn;
                    }
                    else
                    {
                        Logger.Log.AddEntry("NewTrigger: Source type error.");
                    }
                }
            }
        }

        /// <summary>
        /// Any close other than Confirm resets the last selected DuckerASC or Microphone from
        /// template. In every case the timer is stopped and disposed, so Tick stops reading sources
        /// once the form closes.
        /// </summary>
        private void NewTrigger_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (this.DialogResult != DialogResult.OK && PreviousSelection != null)
            {
                if (PreviousSelection.GetType() == typeof(DuckerLibrary.DuckerASC))
                {
                    (PreviousSelection as DuckerLibrary.DuckerASC).LoadSettings(template);
                }
                else if (PreviousSelection.GetType() == typeof(DuckerLibrary.Microphone))
                {
                    (PreviousSelection as DuckerLibrary.Microphone).LoadSettings(template);
                }
            }
            timer1.Stop();
            timer1.Dispose();
        }

        /// <summary>
        /// Keeps Confirm 8 pixels above the bottom of the client area when the Default or Advanced
        /// button changes the form height.
        /// </summary>
        private void NewTrigger_Resize(object sender, EventArgs e)
        {
            this.button1.Location = new System.Drawing.Point(this.button1.Location.X, this.ClientSize.Height - this.button1.Height - 8);
        }

        /// <summary>
        /// The left handle writes TriggerThreshold directly as a float in 0..1; the hidden integer
        /// track bar is not updated here.
        /// </summary>
        private void customTrackBar1_LeftChanged(float f)
        {
            if (getSelectedSource() != null)
            {
                if (getSelectedSource().GetType() == typeof(DuckerLibrary.DuckerASC))
                {
                    (getSelectedSource() as DuckerLibrary.DuckerASC).TriggerThreshold = f;

                }
                else if (getSelectedSource().GetType() == typeof(DuckerLibrary.Microphone))
                {
                    (getSelectedSource() as DuckerLibrary.Microphone).TriggerThreshold = f;

                }
                else if (getSelectedSource().GetType() == typeof(DuckerLibrary.TemplateDASC))
                {
                    (getSelectedSource() as DuckerLibrary.TemplateDASC).TriggerThreshold = f;
                }
                else
                {
                    Logger.Log.AddEntry("NewTrigger: Source type error.");
                }
            }
        }

        /// <summary>
        /// The right handle writes DynamicThreshold directly as a float; it is visible only in
        /// Advanced mode with Dynamic checked.
        /// </summary>
        private void customTrackBar1_RightChanged(float f)
        {
            if (getSelectedSource() != null)
            {
                if (getSelectedSource().GetType() == typeof(DuckerLibrary.DuckerASC))
                {
                    (getSelectedSource() as DuckerLibrary.DuckerASC).DynamicThreshold = f;

                }
                else if (getSelectedSource().GetType() == typeof(DuckerLibrary.Microphone))
                {
                    (getSelectedSource() as DuckerLibrary.Microphone).DynamicThreshold = f;

                }
                else if (getSelectedSource().GetType() == typeof(DuckerLibrary.TemplateDASC))
                {
                    (getSelectedSource() as DuckerLibrary.TemplateDASC).DynamicThreshold = f;
                }
                else
                {
                    Logger.Log.AddEntry("NewTrigger: Source type error.");
                }
            }
        }

        /// <summary>
        /// The second handle is shown only when Dynamic is checked and Advanced mode is on, but the
        /// flag is saved to the source in either mode.
        /// </summary>
        private void checkBoxDynamic_CheckedChanged(object sender, EventArgs e)
        {
            customTrackBar1.TwoButtons = checkBoxDynamic.Checked && radioButton2.Checked;
            if (getSelectedSource() != null)
            {
                if (getSelectedSource().GetType() == typeof(DuckerLibrary.DuckerASC))
                {
                    (getSelectedSource() as DuckerLibrary.DuckerASC).DynamicOn = checkBoxDynamic.Checked;

                }
                else if (getSelectedSource().GetType() == typeof(DuckerLibrary.Microphone))
                {
                    (getSelectedSource() as DuckerLibrary.Microphone).DynamicOn = checkBoxDynamic.Checked;

                }
                else if (getSelectedSource().GetType() == typeof(DuckerLibrary.TemplateDASC))
                {
                    (getSelectedSource() as DuckerLibrary.TemplateDASC).DynamicOn = checkBoxDynamic.Checked;
                }
                else
                {
                    Logger.Log.AddEntry("NewTrigger: Source type error.");
                }
            }
        }

        #region Designer
        /// <summary>
        /// Disposes the designer container, which also holds timer1 because the timer was created
        /// with this.components.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and places every control and wires its handlers. The timer starts enabled with a
        /// 10 ms interval, the integer track bar is hidden with Maximum 1000, the tab pages run
        /// Peak Gain, Peak Smoothing, Ducking, and the form has a fixed 504 by 431 client area
        /// centred on its parent.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.comboBox1 = new System.Windows.Forms.ComboBox();
            this.button1 = new System.Windows.Forms.Button();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.radioButton1 = new System.Windows.Forms.RadioButton();
            this.radioButton2 = new System.Windows.Forms.RadioButton();
            this.labelSource = new System.Windows.Forms.Label();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.tabPage3 = new System.Windows.Forms.TabPage();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.checkBoxDynamic = new System.Windows.Forms.CheckBox();
            this.customTrackBar1 = new UserControls.CustomTrackBar();
            this.abox1 = new UserControls.Abox();
            this.peakSmoothingControl1 = new UserControls.PeakSmoothingControl();
            this.asRbox1 = new UserControls.ASRbox();
            this.peakBar1 = new UserControls.PeakBar();
            this.noFocusTrackBar1 = new UserControls.NoFocusTrackBar();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.tabPage3.SuspendLayout();
            this.tabPage2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.noFocusTrackBar1)).BeginInit();
            this.SuspendLayout();
            // 
            // comboBox1
            // 
            this.comboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox1.FormattingEnabled = true;
            this.comboBox1.Location = new System.Drawing.Point(12, 12);
            this.comboBox1.Name = "comboBox1";
            this.comboBox1.Size = new System.Drawing.Size(480, 21);
            this.comboBox1.TabIndex = 0;
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(405, 398);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 5;
            this.button1.Text = "Confirm";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // timer1
            // 
            this.timer1.Enabled = true;
            this.timer1.Interval = 10;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // radioButton1
            // 
            this.radioButton1.AutoSize = true;
            this.radioButton1.Location = new System.Drawing.Point(16, 83);
            this.radioButton1.Name = "radioButton1";
            this.radioButton1.Size = new System.Drawing.Size(59, 17);
            this.radioButton1.TabIndex = 9;
            this.radioButton1.TabStop = true;
            this.radioButton1.Text = "Default";
            this.radioButton1.UseVisualStyleBackColor = true;
            this.radioButton1.CheckedChanged += new System.EventHandler(this.radioButton1_CheckedChanged);
            // 
            // radioButton2
            // 
            this.radioButton2.AutoSize = true;
            this.radioButton2.Location = new System.Drawing.Point(81, 83);
            this.radioButton2.Name = "radioButton2";
            this.radioButton2.Size = new System.Drawing.Size(74, 17);
            this.radioButton2.TabIndex = 10;
            this.radioButton2.TabStop = true;
            this.radioButton2.Text = "Advanced";
            this.radioButton2.UseVisualStyleBackColor = true;
            this.radioButton2.CheckedChanged += new System.EventHandler(this.radioButton2_CheckedChanged);
            // 
            // labelSource
            // 
            this.labelSource.AutoSize = true;
            this.labelSource.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelSource.Location = new System.Drawing.Point(15, 10);
            this.labelSource.Name = "labelSource";
            this.labelSource.Size = new System.Drawing.Size(51, 20);
            this.labelSource.TabIndex = 13;
            this.labelSource.Text = "label1";
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage3);
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Location = new System.Drawing.Point(12, 106);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(485, 273);
            this.tabControl1.TabIndex = 15;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.abox1);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(477, 247);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "Peak Gain";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // tabPage3
            // 
            this.tabPage3.Controls.Add(this.peakSmoothingControl1);
            this.tabPage3.Location = new System.Drawing.Point(4, 22);
            this.tabPage3.Name = "tabPage3";
            this.tabPage3.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage3.Size = new System.Drawing.Size(477, 247);
            this.tabPage3.TabIndex = 2;
            this.tabPage3.Text = "Peak Smoothing";
            this.tabPage3.UseVisualStyleBackColor = true;
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.asRbox1);
            this.tabPage2.Location = new System.Drawing.Point(4, 22);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage2.Size = new System.Drawing.Size(477, 247);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "Ducking";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // checkBoxDynamic
            // 
            this.checkBoxDynamic.AutoSize = true;
            this.checkBoxDynamic.Location = new System.Drawing.Point(161, 84);
            this.checkBoxDynamic.Name = "checkBoxDynamic";
            this.checkBoxDynamic.Size = new System.Drawing.Size(67, 17);
            this.checkBoxDynamic.TabIndex = 17;
            this.checkBoxDynamic.Text = "Dynamic";
            this.checkBoxDynamic.UseVisualStyleBackColor = true;
            this.checkBoxDynamic.CheckedChanged += new System.EventHandler(this.checkBoxDynamic_CheckedChanged);
            // 
            // customTrackBar1
            // 
            this.customTrackBar1.LeftVal = 0F;
            this.customTrackBar1.Location = new System.Drawing.Point(7, 54);
            this.customTrackBar1.Name = "customTrackBar1";
            this.customTrackBar1.RightVal = 0F;
            this.customTrackBar1.Size = new System.Drawing.Size(489, 22);
            this.customTrackBar1.TabIndex = 16;
            this.customTrackBar1.TwoButtons = false;
            this.customTrackBar1.LeftChanged += new UserControls.CustomTrackBar.ChangedEventHandler(this.customTrackBar1_LeftChanged);
            this.customTrackBar1.RightChanged += new UserControls.CustomTrackBar.ChangedEventHandler(this.customTrackBar1_RightChanged);
            // 
            // abox1
            // 
            this.abox1.BackColor = System.Drawing.SystemColors.Control;
            this.abox1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.abox1.Location = new System.Drawing.Point(3, 3);
            this.abox1.MinimumSize = new System.Drawing.Size(200, 179);
            this.abox1.Name = "abox1";
            this.abox1.Size = new System.Drawing.Size(465, 241);
            this.abox1.TabIndex = 7;
            // 
            // peakSmoothingControl1
            // 
            this.peakSmoothingControl1.BackColor = System.Drawing.Color.White;
            this.peakSmoothingControl1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.peakSmoothingControl1.Location = new System.Drawing.Point(6, 6);
            this.peakSmoothingControl1.Name = "peakSmoothingControl1";
            this.peakSmoothingControl1.Size = new System.Drawing.Size(462, 235);
            this.peakSmoothingControl1.TabIndex = 0;
            // 
            // asRbox1
            // 
            this.asRbox1.BackColor = System.Drawing.SystemColors.Control;
            this.asRbox1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.asRbox1.Location = new System.Drawing.Point(3, 3);
            this.asRbox1.MinimumSize = new System.Drawing.Size(426, 240);
            this.asRbox1.Name = "asRbox1";
            this.asRbox1.Size = new System.Drawing.Size(465, 240);
            this.asRbox1.TabIndex = 6;
            // 
            // peakBar1
            // 
            this.peakBar1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.peakBar1.Location = new System.Drawing.Point(12, 39);
            this.peakBar1.Max = -1F;
            this.peakBar1.Min = -1F;
            this.peakBar1.Name = "peakBar1";
            this.peakBar1.Size = new System.Drawing.Size(480, 15);
            this.peakBar1.TabIndex = 14;
            this.peakBar1.Type = 0;
            // 
            // noFocusTrackBar1
            // 
            this.noFocusTrackBar1.LargeChange = 0;
            this.noFocusTrackBar1.Location = new System.Drawing.Point(1, 44);
            this.noFocusTrackBar1.Maximum = 1000;
            this.noFocusTrackBar1.Name = "noFocusTrackBar1";
            this.noFocusTrackBar1.Size = new System.Drawing.Size(502, 45);
            this.noFocusTrackBar1.SmallChange = 100;
            this.noFocusTrackBar1.TabIndex = 8;
            this.noFocusTrackBar1.TabStop = false;
            this.noFocusTrackBar1.TickStyle = System.Windows.Forms.TickStyle.TopLeft;
            this.noFocusTrackBar1.Visible = false;
            this.noFocusTrackBar1.ValueChanged += new System.EventHandler(this.noFocusTrackBar1_ValueChanged);
            // 
            // NewTrigger
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(504, 431);
            this.Controls.Add(this.checkBoxDynamic);
            this.Controls.Add(this.customTrackBar1);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.peakBar1);
            this.Controls.Add(this.labelSource);
            this.Controls.Add(this.radioButton2);
            this.Controls.Add(this.radioButton1);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.comboBox1);
            this.Controls.Add(this.noFocusTrackBar1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "NewTrigger";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "New Trigger";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.NewTrigger_FormClosing);
            this.Load += new System.EventHandler(this.NewTrigger_Load);
            this.Resize += new System.EventHandler(this.NewTrigger_Resize);
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage3.ResumeLayout(false);
            this.tabPage2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.noFocusTrackBar1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ComboBox comboBox1;
        private System.Windows.Forms.Button button1;
        /// <summary>
        /// Editor for the ducking function, shown on the Ducking tab.
        /// </summary>
        private UserControls.ASRbox asRbox1;
        private System.Windows.Forms.Timer timer1;
        /// <summary>
        /// Hidden; it holds the trigger threshold as an integer from 0 to 1000.
        /// </summary>
        private UserControls.NoFocusTrackBar noFocusTrackBar1;
        private System.Windows.Forms.RadioButton radioButton1;
        private System.Windows.Forms.RadioButton radioButton2;
        /// <summary>
        /// Editor for the peak gain function, shown on the Peak Gain tab.
        /// </summary>
        private UserControls.Abox abox1;
        private System.Windows.Forms.Label labelSource;
        private UserControls.PeakBar peakBar1;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.TabPage tabPage3;
        private UserControls.PeakSmoothingControl peakSmoothingControl1;
        /// <summary>
        /// Threshold bar whose left handle is the trigger threshold and whose right handle is the
        /// dynamic threshold.
        /// </summary>
        private UserControls.CustomTrackBar customTrackBar1;
        private System.Windows.Forms.CheckBox checkBoxDynamic;
        #endregion
    }
}
