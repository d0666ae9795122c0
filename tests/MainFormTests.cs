/*
 * Drives the real MainForm and its dialogs on a MixerFixture folder: each test builds the form
 * from the fixture's settings file, finds controls by their designer names, reaches the form's
 * Ducker through its private field, and checks panels, Ducker state and the volumes in the
 * fixture. A button that opens a modal dialog blocks in PerformClick until that dialog closes, so
 * the action for the dialog is queued beforehand with WhenOpen, whose timer ticks inside the
 * dialog's own message loop. No test here calls Tick; volume changes are awaited with WaitUntil.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DuckerLibrary;
using SelviTec;
using UserControls;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The program's main window and NewTrigger, driven under Xvfb.
    /// </summary>
    public class MainFormTests
    {
        private const int WM_KEYDOWN = 0x100, WM_KEYUP = 0x101;

        private static DuckerASC Session(Ducker ducker, int pid)
        {
            return ducker.AudioSessions.Single(s => s.ProcessID == pid);
        }

        /// <summary>
        /// Controls.Find searches every nested level; Single throws when the name is missing or
        /// appears twice, and the cast throws for a control of another type.
        /// </summary>
        private static T Find<T>(Control root, string name) where T : Control
        {
            return (T)root.Controls.Find(name, true).Single();
        }

        private static Ducker DuckerOf(MainForm form)
        {
            // Reflection on the private field named ducker: renaming or retyping that field breaks
            // every test that calls this.
            return (Ducker)typeof(MainForm).GetField("ducker", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        private static string[] Names(Control list)
        {
            // Each entry of _controlList has to be a Trigger or a Target; any other control fails
            // the cast to Target.
            return ((UserControlList)list)._controlList.Select(c => c is Trigger ? ((Trigger)c).TriggerName : ((Target)c).TargetName).ToArray();
        }

        /// <summary>
        /// Starts the main window on a trigger and a target session, with a settings file whose
        /// default template "Work" has the trigger, the target, and a trigger whose process
        /// doesn't run.
        /// </summary>
        private static MainForm StartWithTemplate(MixerFixture mixer, string triggerPeak, out int trigger, out int target)
        {
            trigger = mixer.Start("trigger-app");
            target = mixer.Start("target-app");
            mixer.Write("playback spk Speakers", "session " + trigger + " 1 " + triggerPeak, "session " + target + " 0.8 0.5");
            Ducker first = mixer.NewDucker();
            TemplateDASC trig = Session(first, trigger).GetTemplate();
            trig.Trigger = true;
            TemplateDASC targ = Session(first, target).GetTemplate();
            targ.Target = true;
            // gone copies the trigger's template but points at a process that is never started, so
            // its panel comes up as a template panel.
            TemplateDASC gone = new TemplateDASC(trig) { SessionIdentifier = "spk|gone-app", DisplayName = "gone-app" };
            Settings settings = new Settings(true) { DefaultTemplate = "Work" };
            settings.TemplateDictionary["Work"] = new List<TemplateDASC> { trig, targ, gone };
            SaveLoad.SaveSettings(mixer.Folder, "settings.json", settings, true);
            return Start(mixer);
        }

        private static MainForm Start(MixerFixture mixer)
        {
            MainForm form = new MainForm(mixer.Folder);
            form.Show();
            // DoEvents runs the messages queued by Show, among them the form's load, before the
            // test goes on.
            Application.DoEvents();
            return form;
        }

        /// <summary>
        /// Runs the action on the first visible window that fits, once it is open: a modal dialog
        /// runs its own message loop, which ticks this timer.
        /// </summary>
        private static void WhenOpen(Func<Form, bool> which, Action<Form> act)
        {
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += (sender, e) =>
            {
                Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && which(f));
                if (form == null)
                    return;
                // The timer is disposed before act runs, since act may close or open a window
                // whose message loop would tick this timer again and run act a second time.
                timer.Dispose();
                act(form);
            };
            timer.Start();
        }

        [Fact]
        public void Start_BuildsThePanelsFromTheDefaultTemplate()
        {
            using (MixerFixture mixer = new MixerFixture())
            {
                int trigger, target;
                MainForm form = StartWithTemplate(mixer, "0", out trigger, out target);

                Control triggers = Find<TriggerList>(form, "triggerList1"), targets = Find<TargetList>(form, "targetList1");
                // Names are cut at the colon because a session name can carry a title after the
                // process name; the running trigger comes first and the template-only gone-app
                // after it.
                Assert.Equal(new[] { "trigger-app", "gone-app" }, Names(triggers).Select(n => n.Split(':')[0]));
                Assert.Equal(new[] { false, true }, ((UserControlList)triggers)._controlList.Select(c => ((Trigger)c).IsTemplate));
                Assert.Equal("target-app", Names(targets).Single().Split(':')[0]);
                // The target panel's Source is the very DuckerASC object held by the form's
                // Ducker.
                Assert.Same(Session(DuckerOf(form), target), ((Target)((UserControlList)targets)._controlList[0]).Source);
                form.Close();
            }
        }

        [Fact]
        public void AddedTriggerAndTarget_DuckInTheFile()
        {
            using (MixerFixture mixer = new MixerFixture())
            {
                int trigger = mixer.Start("trigger-app"), target = mixer.Start("target-app");
                string[] quiet = { "playback spk Speakers", "session " + trigger + " 1 0", "session " + target + " 0.8 0.5" };
                mixer.Write(quiet);
                MainForm form = Start(mixer);
                Ducker ducker = DuckerOf(form);

                // DefaultTrigger on the target session makes the dialog show Default when that
                // session is picked, while the trigger session, which lacks it, shows Advanced.
                Session(ducker, target).DefaultTrigger = true;
                bool[] modes = null;
                WhenOpen(f => f is NewTrigger, dialog =>
                {
                    // Each source picked shows its own mode: Default, then Advanced.
                    Find<ComboBox>(dialog, "comboBox1").SelectedItem = Session(ducker, target);
                    bool shownDefault = Find<RadioButton>(dialog, "radioButton1").Checked;
                    Find<ComboBox>(dialog, "comboBox1").SelectedItem = Session(ducker, trigger);
                    modes = new[] { shownDefault, Find<RadioButton>(dialog, "radioButton2").Checked };
                    Find<Button>(dialog, "button1").PerformClick();
                });
                // PerformClick returns only after the dialog has closed, so modes is filled by the
                // time of the assert.
                Find<Button>(form, "buttonAddTrigger").PerformClick();
                Assert.Equal(new[] { true, true }, modes);
                WhenOpen(f => f.Text == "New Target", dialog =>
                {
                    Find<ComboBox>(dialog, "comboBoxTarget").SelectedItem = Session(ducker, target);
                    // The New Target dialog is found by its title and has a single button, which
                    // confirms it.
                    dialog.Controls.OfType<Button>().Single().PerformClick();
                });
                Find<Button>(form, "buttonAddTarget").PerformClick();
                Assert.True(Session(ducker, trigger).Trigger);
                Assert.True(Session(ducker, target).Target);

                mixer.Write(quiet[0], "session " + trigger + " 1 0.9", quiet[2]);
                // The expected 0.08 is 0.8 times 0.1 once the trigger's peak goes to 0.9; the
                // quiet lines then bring back 0.8.
                Assert.True(MixerFixture.WaitUntil(() => mixer.Volume("session " + target) == 0.08f));
                mixer.Write(quiet);
                Assert.True(MixerFixture.WaitUntil(() => mixer.Volume("session " + target) == 0.8f));
                form.Close();
            }
        }

        [Fact]
        public void NewTrigger_WithoutConfirmPutsTheSettingsBack_WithConfirmTheyStayInTheTemplate()
        {
            using (MixerFixture mixer = new MixerFixture())
            {
                int trigger, target;
                MainForm form = StartWithTemplate(mixer, "0", out trigger, out target);
                Ducker ducker = DuckerOf(form);
                DuckerASC trig = Session(ducker, trigger);
                Trigger panel = (Trigger)Find<TriggerList>(form, "triggerList1")._controlList[0];
                CogWheelButton cog = panel.Controls.OfType<CogWheelButton>().Single();

                float edited = 0f;
                WhenOpen(f => f is NewTrigger, dialog =>
                {
                    Find<ASRbox>(dialog, "asRbox1").DuckPercent = 0.5f;
                    edited = trig.Function.DuckPercent;
                    dialog.Close();
                });
                // A click at (5, 5) on the cog button opens the NewTrigger dialog for that panel.
                // While it is open, an ASRbox change already shows in trig.Function (edited reads
                // 0.5); closing without button1 puts it back to 0.1.
                UserControlsTests.Mouse(cog, "Click", 5, 5);
                Assert.Equal(0.5f, edited);
                Assert.Equal(0.1f, trig.Function.DuckPercent);

                WhenOpen(f => f is NewTrigger, dialog =>
                {
                    Find<ASRbox>(dialog, "asRbox1").DuckPercent = 0.5f;
                    Find<Button>(dialog, "button1").PerformClick();
                });
                UserControlsTests.Mouse(cog, "Click", 5, 5);
                Assert.Equal(0.5f, trig.Function.DuckPercent);
                // Confirming with button1 keeps 0.5 and also writes it as the duck level of this
                // session's entry in the working template.
                Assert.Equal(0.5f, ducker.GetRealCurrentTemplate(trig.SessionIdentifier).DF_DuckLevel);
                form.Close();
            }
        }

        [Fact]
        public void SaveClearLoad_BringsThePanelsBack_AndTheTemplateIsTheDefault()
        {
            using (MixerFixture mixer = new MixerFixture())
            {
                int trigger, target;
                MainForm form = StartWithTemplate(mixer, "0", out trigger, out target);
                Control triggers = Find<TriggerList>(form, "triggerList1"), targets = Find<TargetList>(form, "targetList1");
                string[] before = Names(triggers).Concat(Names(targets)).ToArray();

                // The name typed into the template box is the one Save stores under, and the saved
                // file then names Night as the default.
                Find<ComboBox>(form, "comboBoxTemplates").Text = "Night";
                Find<Button>(form, "buttonSave").PerformClick();
                Find<Button>(form, "buttonClear").PerformClick();
                Assert.Empty(Names(triggers).Concat(Names(targets)));
                Find<ComboBox>(form, "comboBoxTemplates").Text = "Night";
                Find<Button>(form, "buttonLoad").PerformClick();

                // Load with the same name brings the panels back with the same names in the same
                // order; the saved template holds 3 entries, gone-app included even though its
                // process is not running.
                Assert.Equal(before, Names(triggers).Concat(Names(targets)));
                Settings saved = SaveLoad.LoadSettings(mixer.Folder, "settings.json");
                Assert.Equal("Night", saved.DefaultTemplate);
                Assert.Equal(3, saved.TemplateDictionary["Night"].Count);
                form.Close();
            }
        }

        [Fact]
        public void HotkeyControls_StoreTheirKeys_AndTheDuckingBoxFollowsTheOnOffHotkey()
        {
            using (MixerFixture mixer = new MixerFixture())
            {
                mixer.Write("playback spk Speakers");
                MainForm form = Start(mixer);
                Ducker ducker = DuckerOf(form);
                CheckBox ducking = Find<CheckBox>(form, "checkBoxDucking");

                // While the text box inside a HotkeyControl has focus, the next key messages set
                // that hotkey instead of acting as one.
                Find<HotkeyControl>(form, "hotkeyPTD").Controls[0].Controls.OfType<TextBox>().Single().Focus();
                MixerFixture.Send(WM_KEYDOWN, (long)Keys.F8);
                MixerFixture.Send(WM_KEYUP, (long)Keys.F8);
                Assert.Equal(Keys.F8, ducker.Settings.HotkeyPTD.Key);

                Find<HotkeyControl>(form, "hotkeyOnOff").Controls[0].Controls.OfType<TextBox>().Single().Focus();
                MixerFixture.Send(WM_KEYDOWN, (long)Keys.F9);
                MixerFixture.Send(WM_KEYUP, (long)Keys.F9);
                Assert.Equal(Keys.F9, ducker.Settings.HotkeyToggleOnOff.Key);
                // Focus leaves the hotkey boxes, so the next F9 works as the on/off hotkey, and
                // the ducking check box has to follow the new state.
                Find<Button>(form, "buttonSave").Focus();
                bool before = ducker.Ducking;
                MixerFixture.Send(WM_KEYDOWN, (long)Keys.F9);
                MixerFixture.Send(WM_KEYUP, (long)Keys.F9);
                Assert.Equal(!before, ducker.Ducking);
                Assert.Equal(ducker.Ducking, ducking.Checked);
                form.Close();
            }
        }

        [Fact]
        public void Closing_SavesTheSettings_AndGivesTheVolumesBack()
        {
            using (MixerFixture mixer = new MixerFixture())
            {
                int trigger, target;
                MainForm form = StartWithTemplate(mixer, "0.9", out trigger, out target);
                // The trigger's peak is 0.9 from the start, so the target is already ducked to
                // 0.08 before the form closes.
                Assert.True(MixerFixture.WaitUntil(() => mixer.Volume("session " + target) == 0.08f));
                Find<CheckBox>(form, "checkBoxUpdateNames").Checked = false;

                // Closing gives the 0.8 back at once, since no wait comes before the assert, and
                // writes the settings with UpdateNames off, as the box was left.
                form.Close();

                Assert.Equal(0.8f, mixer.Volume("session " + target));
                Assert.False(SaveLoad.LoadSettings(mixer.Folder, "settings.json").UpdateNames);
            }
        }
    }
}
