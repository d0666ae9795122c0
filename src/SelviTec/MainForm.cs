/*
 * Hosts the Ducker and keeps the window in step with it. Loading creates the Ducker, points it at
 * the settings file, runs its two initialization phases and copies the settings into the controls.
 * It then builds one panel for each working-template entry and starts the timer. Each entry is
 * bound to a live session or microphone with its identifier if one exists, else to the entry
 * itself. The template buttons save, load or clear that working template. Closing stops the timer
 * before the Ducker is saved and released.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DuckerLibrary;
using UserControls;

namespace SelviTec
{
    /// <summary>
    /// The main window: joins the Ducker, the trigger and target panels, the templates, the
    /// hotkeys and the default duck level, and ticks the Ducker.
    /// </summary>
    public class MainForm : Form
    {
        /// <summary>
        /// The folder that holds settings.json; Program passes the Ducker folder under the user's
        /// application data.
        /// </summary>
        private readonly string _settingsPath;
        /// <summary>
        /// Created in MainForm_Load rather than the constructor. The timer starts only after it
        /// exists, so Tick never sees null.
        /// </summary>
        private Ducker ducker;

        public MainForm(string settingsPath)
        {
            InitializeComponent();
            _settingsPath = settingsPath;
        }

        /// <summary>
        /// SetFilePath must come before Initialize, which reads the settings. Events are subscribed
        /// only after both phases, so a NewSession raised during initialization reaches no handler
        /// here.
        /// </summary>
        private void MainForm_Load(object sender, EventArgs e)
        {
            ducker = new Ducker();
            ducker.SetFilePath(_settingsPath, "settings.json");
            ducker.Initialize();
            ducker.InitializePhase2();
            ducker.NewSession += ducker_NewSession;
            ducker.DuckingChanged += ducker_DuckingChanged;

            Settings settings = ducker.Settings;
            hotkeyPTD.Hotkey = settings.HotkeyPTD;
            hotkeyOnOff.Hotkey = settings.HotkeyToggleOnOff;
            checkBoxUpdateNames.Checked = settings.UpdateNames;
            // Setting Checked raises CheckedChanged, which writes the same value back to
            // ducker.Ducking.
            checkBoxDucking.Checked = ducker.Ducking;
            // The level is stored as a fraction and shown as a rotary position. The int cast
            // truncates: with a maximum of 1000, 0.2505 becomes 250.
            rotaryDuckLevel.Value = (int)(settings.TriggerDuckFunction.DuckPercent * RotaryButton.MaxValue);

            BuildPanels();
            ShowTemplateNames();
            // Started last, so no tick refreshes panels that don't exist yet.
            timer1.Start();
        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Stopped first, so no tick runs while the Ducker is saved, its volumes returned and
            // it is unregistered.
            timer1.Stop();
            ducker.SaveSettings();
            ducker.ReturnVolumes();
            ducker.UnRegister();
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            // The Ducker ticks before the lists read from it, so peaks and volumes show this
            // tick's state. A Windows Forms timer runs on the UI thread, so no marshalling is
            // needed.
            ducker.Tick();
            triggerList1.setPeaks();
            targetList1.setVolumes();
        }

        #region Panels
        /// <summary>
        /// The live session or microphone with the identifier, or null.
        /// </summary>
        private object LiveSource(string identifier)
        {
            // Sessions are searched before microphones. The object cast lets ?? join the two
            // types. Null means no live source, and callers then bind to the template entry.
            return (object)ducker.AudioSessions.FirstOrDefault(s => s.SessionIdentifier == identifier)
                ?? ducker.Mics.FirstOrDefault(m => m.Device.ID == identifier);
        }

        /// <summary>
        /// The settings of a source as a template; a template stands for itself.
        /// </summary>
        private static TemplateDASC Template(object source)
        {
            // Anything that is neither session nor microphone is cast to a template. A template
            // comes back as the same instance, not a copy, and null comes back as null.
            if (source is DuckerASC)
                return ((DuckerASC)source).GetTemplate();
            if (source is Microphone)
                return ((Microphone)source).GetTemplate();
            return (TemplateDASC)source;
        }

        /// <summary>
        /// The source's entry in the working template, added when it has none.
        /// </summary>
        private TemplateDASC Entry(object source)
        {
            // Every non-session is cast to Microphone, so only live sources belong here. An
            // existing entry is reused. Otherwise the source's template is added to the working
            // template.
            string identifier = source is DuckerASC ? ((DuckerASC)source).SessionIdentifier : ((Microphone)source).GetIdentifier();
            TemplateDASC entry = ducker.GetRealCurrentTemplate(identifier);
            if (entry == null)
            {
                entry = Template(source);
                ducker.AddRealCurrentTemplate(entry);
            }
            // Set even on a reused entry, so buttonSave_Click keeps it in the saved template.
            entry.Save = true;
            return entry;
        }

        /// <summary>
        /// A panel on the live source where there is one, else on the template entry itself.
        /// </summary>
        private Trigger TriggerPanel(object source, TemplateDASC entry)
        {
            // A null source gives a panel over the entry alone. The add handlers pass a null entry
            // with a live source and then call SetRealTemplate again with Entry(source).
            Trigger panel = source is DuckerASC ? new Trigger((DuckerASC)source)
                : source is Microphone ? new Trigger((Microphone)source) : new Trigger(entry);
            panel.SetRealTemplate(entry);
            panel.SettingsClicked += Trigger_SettingsClicked;
            return panel;
        }

        private Target TargetPanel(object source, TemplateDASC entry)
        {
            Target panel = source is DuckerASC ? new Target((DuckerASC)source)
                : source is Microphone ? new Target((Microphone)source) : new Target(entry);
            panel.SetRealTemplate(entry);
            return panel;
        }

        private void BuildPanels()
        {
            // Iterates a copy, so the working template can change while panels are made. One entry
            // can yield both a trigger and a target panel.
            foreach (TemplateDASC entry in ducker.RealCurrentTemplate().ToList())
            {
                object source = LiveSource(entry.SessionIdentifier);
                if (entry.Trigger)
                    triggerList1.addTrigger(TriggerPanel(source, entry));
                if (entry.Target)
                    targetList1.addTarget(TargetPanel(source, entry));
            }
        }

        private void buttonAddTrigger_Click(object sender, EventArgs e)
        {
            using (NewTrigger dialog = new NewTrigger(ducker.AudioSessions, ducker.Mics))
            {
                // Cancel or an empty selection leaves source null, and nothing is added.
                object source = dialog.ShowDialog(this) == DialogResult.OK ? dialog.getSelectedSource() : null;
                if (source != null)
                {
                    Trigger panel = TriggerPanel(source, null);
                    panel.SetRealTemplate(Entry(source));
                    triggerList1.addTrigger(panel);
                }
            }
        }

        private void Trigger_SettingsClicked(object sender)
        {
            Trigger panel = (Trigger)sender;
            using (NewTrigger dialog = new NewTrigger(panel))
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    panel.SetFunctionsAndFilter(Template(panel.Source));
            }
        }

        private void buttonAddTarget_Click(object sender, EventArgs e)
        {
            // Offers only sources that are not yet targets, microphones first.
            List<object> sources = new List<object>();
            sources.AddRange(ducker.Mics.Where(m => !m.Target));
            sources.AddRange(ducker.AudioSessions.Where(s => !s.Target));

            using (Form dialog = new Form())
            {
                ComboBox comboBox = new ComboBox { Name = "comboBoxTarget", DropDownStyle = ComboBoxStyle.DropDownList, Location = new System.Drawing.Point(12, 12), Width = 360 };
                // Its DialogResult closes the dialog with OK.
                Button confirm = new Button { Text = "Confirm", DialogResult = DialogResult.OK, Location = new System.Drawing.Point(297, 45) };
                dialog.Text = "New Target";
                dialog.ClientSize = new System.Drawing.Size(384, 80);
                dialog.FormBorderStyle = FormBorderStyle.FixedDialog;
                dialog.StartPosition = FormStartPosition.CenterParent;
                dialog.Controls.Add(comboBox);
                dialog.Controls.Add(confirm);
                dialog.AcceptButton = confirm;
                comboBox.DataSource = sources;

                // Closing by the title bar returns Cancel. An empty list leaves SelectedItem null.
                if (dialog.ShowDialog(this) == DialogResult.OK && comboBox.SelectedItem != null)
                {
                    Target panel = TargetPanel(comboBox.SelectedItem, null);
                    panel.SetRealTemplate(Entry(comboBox.SelectedItem));
                    targetList1.addTarget(panel);
                }
            }
        }

        /// <summary>
        /// Raised on the audio system's thread. A session whose identifier has a template panel
        /// takes that panel over.
        /// </summary>
        private void ducker_NewSession(DuckerASC newSession)
        {
            // BeginInvoke moves the work to the UI thread, and the entry is looked up when it runs
            // there. A live panel is added to a list only if that list already holds a template
            // panel for the same identifier.
            BeginInvoke(new Action(() =>
            {
                TemplateDASC entry = ducker.GetRealCurrentTemplate(newSession.SessionIdentifier);
                if (entry == null)
                    return;
                if (triggerList1._controlList.OfType<Trigger>().Any(t => t.IsTemplate && t.Identifier == entry.SessionIdentifier))
                    triggerList1.addTrigger(TriggerPanel(newSession, entry));
                if (targetList1._controlList.OfType<Target>().Any(t => t.IsTemplate && t.Identifier == entry.SessionIdentifier))
                    targetList1.addTarget(TargetPanel(newSession, entry));
            }));
        }
        #endregion

        #region Templates
        private void ShowTemplateNames()
        {
            // Kept before Items.Clear so typed text survives the refresh. If it was empty, the
            // current template name is shown.
            string name = comboBoxTemplates.Text;
            comboBoxTemplates.Items.Clear();
            comboBoxTemplates.Items.AddRange(ducker.Settings.TemplateDictionary.Keys.ToArray());
            comboBoxTemplates.Text = String.IsNullOrEmpty(name) ? ducker.Settings.CurrentTemplateName : name;
        }

        /// <summary>
        /// Saves the entries still kept, refreshed from their live sources, under the typed name.
        /// </summary>
        private void buttonSave_Click(object sender, EventArgs e)
        {
            string name = comboBoxTemplates.Text.Trim();
            if (name == "")
                return;
            // Only entries marked Save are kept. Each is re-read from its live source when there
            // is one, else stored as it stands. ReplaceTemplate then copies them.
            List<TemplateDASC> entries = ducker.RealCurrentTemplate().Where(t => t.Save)
                .Select(t => Template(LiveSource(t.SessionIdentifier) ?? t)).ToList();
            ducker.ReplaceTemplate(name, entries);
            ducker.Settings.CurrentTemplateName = name;
            // The saved template also becomes the default, and the settings go to disk at once.
            ducker.Settings.DefaultTemplate = name;
            ducker.SaveSettings();
            ShowTemplateNames();
        }

        private void buttonLoad_Click(object sender, EventArgs e)
        {
            string name = comboBoxTemplates.Text.Trim();
            // An unknown name returns before the panels are cleared.
            if (!ducker.Settings.TemplateDictionary.ContainsKey(name))
                return;
            triggerList1.ClearTriggers();
            targetList1.ClearTargets();
            ducker.LoadSettings(name);
            // Only in memory; it reaches disk at the next save or on closing.
            ducker.Settings.DefaultTemplate = name;
            BuildPanels();
        }

        private void buttonClear_Click(object sender, EventArgs e)
        {
            ducker.ClearCurrentTemplate();
            triggerList1.ClearTriggers();
            targetList1.ClearTargets();
        }
        #endregion

        #region Hotkeys and switches
        private void hotkeyPTD_HotkeyChanged(KeyData d)
        {
            // Hotkeys change only the settings in memory, which are written on save or close.
            ducker.Settings.HotkeyPTD = d;
        }

        private void hotkeyOnOff_HotkeyChanged(KeyData d)
        {
            ducker.Settings.HotkeyToggleOnOff = d;
        }

        private void ducker_DuckingChanged(bool state)
        {
            // Setting the same value raises no CheckedChanged, so this doesn't loop back into the
            // Ducker.
            checkBoxDucking.Checked = state;
        }

        private void checkBoxDucking_CheckedChanged(object sender, EventArgs e)
        {
            ducker.Ducking = checkBoxDucking.Checked;
        }

        private void checkBoxUpdateNames_CheckedChanged(object sender, EventArgs e)
        {
            ducker.Settings.UpdateNames = checkBoxUpdateNames.Checked;
        }

        /// <summary>
        /// The default duck level, which default triggers and push-to-duck use: 0..1000 for 0..1.
        /// </summary>
        private void rotaryDuckLevel_Changed(object sender, int value)
        {
            // Float division: a rotary value of 250 gives 0.25.
            ducker.Settings.TriggerDuckFunction.DuckPercent = value / (float)RotaryButton.MaxValue;
        }
        #endregion

        #region Designer
        /// <summary>
        /// Lays out the fixed-size window and wires each control event to the handlers above.
        /// timer1's 10 ms interval sets how often the Ducker ticks.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.labelTemplate = new System.Windows.Forms.Label();
            this.comboBoxTemplates = new System.Windows.Forms.ComboBox();
            this.buttonSave = new System.Windows.Forms.Button();
            this.buttonLoad = new System.Windows.Forms.Button();
            this.buttonClear = new System.Windows.Forms.Button();
            this.labelTriggers = new System.Windows.Forms.Label();
            this.labelTargets = new System.Windows.Forms.Label();
            this.triggerList1 = new UserControls.TriggerList();
            this.targetList1 = new UserControls.TargetList();
            this.buttonAddTrigger = new System.Windows.Forms.Button();
            this.buttonAddTarget = new System.Windows.Forms.Button();
            this.labelPTD = new System.Windows.Forms.Label();
            this.hotkeyPTD = new UserControls.HotkeyControl();
            this.labelOnOff = new System.Windows.Forms.Label();
            this.hotkeyOnOff = new UserControls.HotkeyControl();
            this.checkBoxDucking = new System.Windows.Forms.CheckBox();
            this.checkBoxUpdateNames = new System.Windows.Forms.CheckBox();
            this.labelDuckLevel = new System.Windows.Forms.Label();
            this.rotaryDuckLevel = new UserControls.RotaryButton();
            this.SuspendLayout();
            // 
            // timer1
            // 
            this.timer1.Interval = 10;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // labelTemplate
            // 
            this.labelTemplate.AutoSize = true;
            this.labelTemplate.Location = new System.Drawing.Point(12, 15);
            this.labelTemplate.Name = "labelTemplate";
            this.labelTemplate.Text = "Template";
            // 
            // comboBoxTemplates
            // 
            this.comboBoxTemplates.Location = new System.Drawing.Point(75, 12);
            this.comboBoxTemplates.Name = "comboBoxTemplates";
            this.comboBoxTemplates.Size = new System.Drawing.Size(273, 21);
            // 
            // buttonSave
            // 
            this.buttonSave.Location = new System.Drawing.Point(360, 11);
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.Size = new System.Drawing.Size(75, 23);
            this.buttonSave.Text = "Save";
            this.buttonSave.Click += new System.EventHandler(this.buttonSave_Click);
            // 
            // buttonLoad
            // 
            this.buttonLoad.Location = new System.Drawing.Point(441, 11);
            this.buttonLoad.Name = "buttonLoad";
            this.buttonLoad.Size = new System.Drawing.Size(75, 23);
            this.buttonLoad.Text = "Load";
            this.buttonLoad.Click += new System.EventHandler(this.buttonLoad_Click);
            // 
            // buttonClear
            // 
            this.buttonClear.Location = new System.Drawing.Point(522, 11);
            this.buttonClear.Name = "buttonClear";
            this.buttonClear.Size = new System.Drawing.Size(75, 23);
            this.buttonClear.Text = "Clear";
            this.buttonClear.Click += new System.EventHandler(this.buttonClear_Click);
            // 
            // labelTriggers
            // 
            this.labelTriggers.AutoSize = true;
            this.labelTriggers.Location = new System.Drawing.Point(12, 45);
            this.labelTriggers.Name = "labelTriggers";
            this.labelTriggers.Text = "Triggers";
            // 
            // labelTargets
            // 
            this.labelTargets.AutoSize = true;
            this.labelTargets.Location = new System.Drawing.Point(360, 45);
            this.labelTargets.Name = "labelTargets";
            this.labelTargets.Text = "Targets";
            // 
            // triggerList1
            // 
            this.triggerList1.Location = new System.Drawing.Point(12, 63);
            this.triggerList1.Name = "triggerList1";
            this.triggerList1.Size = new System.Drawing.Size(336, 330);
            // 
            // targetList1
            // 
            this.targetList1.Location = new System.Drawing.Point(360, 63);
            this.targetList1.Name = "targetList1";
            this.targetList1.Size = new System.Drawing.Size(336, 330);
            // 
            // buttonAddTrigger
            // 
            this.buttonAddTrigger.Location = new System.Drawing.Point(12, 399);
            this.buttonAddTrigger.Name = "buttonAddTrigger";
            this.buttonAddTrigger.Size = new System.Drawing.Size(100, 23);
            this.buttonAddTrigger.Text = "Add trigger";
            this.buttonAddTrigger.Click += new System.EventHandler(this.buttonAddTrigger_Click);
            // 
            // buttonAddTarget
            // 
            this.buttonAddTarget.Location = new System.Drawing.Point(360, 399);
            this.buttonAddTarget.Name = "buttonAddTarget";
            this.buttonAddTarget.Size = new System.Drawing.Size(100, 23);
            this.buttonAddTarget.Text = "Add target";
            this.buttonAddTarget.Click += new System.EventHandler(this.buttonAddTarget_Click);
            // 
            // labelPTD
            // 
            this.labelPTD.AutoSize = true;
            this.labelPTD.Location = new System.Drawing.Point(12, 447);
            this.labelPTD.Name = "labelPTD";
            this.labelPTD.Text = "Push to duck";
            // 
            // hotkeyPTD
            // 
            this.hotkeyPTD.Location = new System.Drawing.Point(110, 440);
            this.hotkeyPTD.Name = "hotkeyPTD";
            this.hotkeyPTD.Size = new System.Drawing.Size(171, 27);
            this.hotkeyPTD.HotkeyChanged += new UserControls.HotkeyControl.HotkeyChangedEventHandler(this.hotkeyPTD_HotkeyChanged);
            // 
            // labelOnOff
            // 
            this.labelOnOff.AutoSize = true;
            this.labelOnOff.Location = new System.Drawing.Point(12, 482);
            this.labelOnOff.Name = "labelOnOff";
            this.labelOnOff.Text = "Ducking on/off";
            // 
            // hotkeyOnOff
            // 
            this.hotkeyOnOff.Location = new System.Drawing.Point(110, 475);
            this.hotkeyOnOff.Name = "hotkeyOnOff";
            this.hotkeyOnOff.Size = new System.Drawing.Size(171, 27);
            this.hotkeyOnOff.HotkeyChanged += new UserControls.HotkeyControl.HotkeyChangedEventHandler(this.hotkeyOnOff_HotkeyChanged);
            // 
            // checkBoxDucking
            // 
            this.checkBoxDucking.AutoSize = true;
            this.checkBoxDucking.Location = new System.Drawing.Point(320, 445);
            this.checkBoxDucking.Name = "checkBoxDucking";
            this.checkBoxDucking.Text = "Ducking";
            this.checkBoxDucking.CheckedChanged += new System.EventHandler(this.checkBoxDucking_CheckedChanged);
            // 
            // checkBoxUpdateNames
            // 
            this.checkBoxUpdateNames.AutoSize = true;
            this.checkBoxUpdateNames.Location = new System.Drawing.Point(320, 480);
            this.checkBoxUpdateNames.Name = "checkBoxUpdateNames";
            this.checkBoxUpdateNames.Text = "Update names from window titles";
            this.checkBoxUpdateNames.CheckedChanged += new System.EventHandler(this.checkBoxUpdateNames_CheckedChanged);
            // 
            // labelDuckLevel
            // 
            this.labelDuckLevel.AutoSize = true;
            this.labelDuckLevel.Location = new System.Drawing.Point(586, 417);
            this.labelDuckLevel.Name = "labelDuckLevel";
            this.labelDuckLevel.Text = "Default duck level";
            // 
            // rotaryDuckLevel
            // 
            this.rotaryDuckLevel.Location = new System.Drawing.Point(596, 435);
            this.rotaryDuckLevel.Name = "rotaryDuckLevel";
            this.rotaryDuckLevel.Size = new System.Drawing.Size(90, 90);
            this.rotaryDuckLevel.Changed += new UserControls.RotaryButton.ChangedEventHandler(this.rotaryDuckLevel_Changed);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(708, 540);
            this.Controls.Add(this.labelTemplate);
            this.Controls.Add(this.comboBoxTemplates);
            this.Controls.Add(this.buttonSave);
            this.Controls.Add(this.buttonLoad);
            this.Controls.Add(this.buttonClear);
            this.Controls.Add(this.labelTriggers);
            this.Controls.Add(this.labelTargets);
            this.Controls.Add(this.triggerList1);
            this.Controls.Add(this.targetList1);
            this.Controls.Add(this.buttonAddTrigger);
            this.Controls.Add(this.buttonAddTarget);
            this.Controls.Add(this.labelPTD);
            this.Controls.Add(this.hotkeyPTD);
            this.Controls.Add(this.labelOnOff);
            this.Controls.Add(this.hotkeyOnOff);
            this.Controls.Add(this.checkBoxDucking);
            this.Controls.Add(this.checkBoxUpdateNames);
            this.Controls.Add(this.labelDuckLevel);
            this.Controls.Add(this.rotaryDuckLevel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "MainForm";
            this.Text = "Ducker";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                // Disposing the container also disposes timer1, which was created in it.
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Owns timer1, the only component created with this container.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.Label labelTemplate;
        private System.Windows.Forms.ComboBox comboBoxTemplates;
        private System.Windows.Forms.Button buttonSave;
        private System.Windows.Forms.Button buttonLoad;
        private System.Windows.Forms.Button buttonClear;
        private System.Windows.Forms.Label labelTriggers;
        private System.Windows.Forms.Label labelTargets;
        private UserControls.TriggerList triggerList1;
        private UserControls.TargetList targetList1;
        private System.Windows.Forms.Button buttonAddTrigger;
        private System.Windows.Forms.Button buttonAddTarget;
        private System.Windows.Forms.Label labelPTD;
        private UserControls.HotkeyControl hotkeyPTD;
        private System.Windows.Forms.Label labelOnOff;
        private UserControls.HotkeyControl hotkeyOnOff;
        private System.Windows.Forms.CheckBox checkBoxDucking;
        private System.Windows.Forms.CheckBox checkBoxUpdateNames;
        private System.Windows.Forms.Label labelDuckLevel;
        private UserControls.RotaryButton rotaryDuckLevel;
        #endregion
    }
}
