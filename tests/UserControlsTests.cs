/*
 * Drives the program's panels, lists and editors in a shown form through mouse calls, raw window
 * messages and mixer file changes, then reads back both the controls and the Ducker objects behind
 * them. The list tests share a pattern: add live, microphone and template panels, check that a
 * live panel takes over a matching template, remove panels by button or from another thread, and
 * kill a session's process to see its panel become a template. The editor tests derive each drag
 * point from the control's size and border, so each expected value is a pixel position scaled
 * back.
 */
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using DuckerLibrary;
using UserControls;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The panels, lists and editors, in a window under Xvfb, on the live sources of an
    /// initialized Ducker.
    /// </summary>
    public class UserControlsTests
    {
        /// <summary>
        /// These are the Win32 message numbers for a key press, a key release and an extra mouse
        /// button press, fed straight into the message filters.
        /// </summary>
        private const int WM_KEYDOWN = 0x100, WM_KEYUP = 0x101, WM_XBUTTONDOWN = 0x20B;

        private static Form Show(Control control)
        {
            Form form = new Form { ClientSize = new Size(420, 420) };
            form.Controls.Add(control);
            form.Show();
            // Pumping once lets the form and its child create their handles and lay out before a
            // test reads or clicks them.
            Application.DoEvents();
            return form;
        }

        /// <summary>Calls the control's OnMouse... method, as its window's mouse messages do.</summary>
        internal static void Mouse(Control control, string what, int x, int y)
        {
            // Reflection reaches the protected OnMouse handlers, so events arrive without real
            // input; the button is always the left one with a click count of 1.
            typeof(Control).GetMethod("OnMouse" + what, BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(control, new object[] { new MouseEventArgs(MouseButtons.Left, 1, x, y, 0) });
        }

        internal static void Drag(Control control, int fromX, int fromY, int toX, int toY)
        {
            // A drag has a single move, so the control has to act on the final position alone.
            Mouse(control, "Down", fromX, fromY);
            Mouse(control, "Move", toX, toY);
            Mouse(control, "Up", toX, toY);
        }

        internal static T Find<T>(Control parent) where T : Control
        {
            // First throws when the parent has no child of type T, so a missing control fails the
            // test at the lookup.
            return parent.Controls.OfType<T>().First();
        }

        private static DuckerASC Session(Ducker ducker, int pid)
        {
            return ducker.AudioSessions.Single(s => s.ProcessID == pid);
        }

        [Fact]
        public void TriggerList_PanelsForSessionsMicrophonesAndTemplates()
        {
            using (MixerFixture mixer = new MixerFixture())
            {
                int a = mixer.Start("a-app"), b = mixer.Start("b-app");
                string[] lines = { "playback spk Speakers", "session " + a + " 1 0.4", "session " + b + " 1 0", "capture mic 1 0.2 Mic" };
                mixer.Write(lines);
                Ducker ducker = mixer.NewDucker();
                DuckerASC sa = Session(ducker, a), sb = Session(ducker, b);
                Microphone mic = ducker.Mics[0];
                TriggerList list = new TriggerList();
                using (Show(list))
                {
                    Trigger live = new Trigger(sa);
                    live.SetRealTemplate(sa.GetTemplate());
                    Trigger micPanel = new Trigger(mic);
                    Trigger template = new Trigger(sb.GetTemplate());
                    list.addTrigger(live);
                    list.addTrigger(micPanel);
                    list.addTrigger(template);
                    // Each source gets one panel, and adding one marks its source as a trigger; sb
                    // only lent its template, so its flag stays off.
                    Assert.Equal(3, list._controlList.Count);
                    Assert.True(sa.Trigger && mic.Trigger);
                    Assert.False(sb.Trigger);

                    sa.TriggerThreshold = 0.7f;
                    sa.DynamicOn = true;
                    // setPeaks copies the source's threshold into the slider and shows its second
                    // knob when dynamic ducking is on.
                    list.setPeaks();
                    Assert.Equal(0.7f, Find<CustomTrackBar>(live).LeftVal);
                    Assert.True(Find<CustomTrackBar>(live).TwoButtons);

                    Trigger taker = new Trigger(sb);
                    taker.SetRealTemplate(sb.GetTemplate());
                    list.addTrigger(taker);
                    // A live panel for sb, which the template panel stands for, adds no fourth
                    // panel: the template panel takes sb as its source.
                    Assert.Equal(3, list._controlList.Count);
                    Assert.Same(sb, template.Source);
                    // Once taken over, the panel stays with its source.
                    int b2 = mixer.Start("b-app");
                    mixer.Write(lines.Concat(new[] { "session " + b2 + " 1 0" }).ToArray());
                    // WaitUntil pumps messages but never ticks, so the Ducker has to pick up the
                    // changed file on its own.
                    Assert.True(MixerFixture.WaitUntil(() => ducker.AudioSessions.Any(s => s.ProcessID == b2)));
                    list.addTrigger(new Trigger(Session(ducker, b2)));
                    Assert.Same(sb, template.Source);

                    // A panel removed on another thread; the list's scroll bar goes with it.
                    Trigger other = new Trigger(new TemplateDASC(sb.GetTemplate()) { SessionIdentifier = "spk|other-app" });
                    // The changed SessionIdentifier matches no shown panel, so this adds a fourth
                    // one, which is enough to need the scroll bar.
                    list.addTrigger(other);
                    Assert.True(list.ScrollBarVisible);
                    // With this set, touching a control from a pool thread throws, so Remove has
                    // to hand its work to the window's thread; WaitUntil keeps that thread pumping
                    // so the task can finish.
                    Control.CheckForIllegalCrossThreadCalls = true;
                    try
                    {
                        Task removal = Task.Run(() => other.Remove());
                        Assert.True(MixerFixture.WaitUntil(() => removal.IsCompleted));
                        // Wait rethrows any exception the removal raised, and the finally block
                        // turns the check off again for later tests.
                        removal.Wait();
                    }
                    finally { Control.CheckForIllegalCrossThreadCalls = false; }
                    Assert.False(list.ScrollBarVisible);
                    Assert.Equal(3, list._controlList.Count);

                    Mouse(Find<CloseButton>(micPanel), "Click", 5, 5);
                    Assert.False(mic.Trigger);
                    Assert.DoesNotContain(micPanel, list._controlList);

                    // The panel changes on its own thread, once that thread handles its messages.
                    Image icon = Find<PictureBoxWI>(live).Image;
                    mixer.Kill(a);
                    // Thread.Sleep pumps no messages, so the panel cannot change yet; WaitUntil
                    // then pumps until it has become a template with another icon.
                    Thread.Sleep(500);
                    Assert.Same(icon, Find<PictureBoxWI>(live).Image);
                    Assert.True(MixerFixture.WaitUntil(() => live.IsTemplate));
                    Assert.IsType<TemplateDASC>(live.Source);
                    Assert.NotSame(icon, Find<PictureBoxWI>(live).Image);
                    // A panel made for a session whose process has exited.
                    Assert.NotNull(Find<PictureBoxWI>(new Trigger(sa)).Image);

                    // Clearing drops every panel and turns off the trigger flag of the sources
                    // they held.
                    list.ClearTriggers();
                    Assert.Empty(list._controlList);
                    Assert.False(sb.Trigger);
                }
            }
        }

        [Fact]
        public void TargetList_PanelsReachTheirSourceAndTemplate()
        {
            using (MixerFixture mixer = new MixerFixture())
            {
                int a = mixer.Start("a-app"), b = mixer.Start("b-app");
                string[] lines = { "playback spk Speakers", "session " + a + " 0.5 0.4", "session " + b + " 1 0", "capture mic 1 0.2 Mic" };
                mixer.Write(lines);
                Ducker ducker = mixer.NewDucker();
                DuckerASC sa = Session(ducker, a), sb = Session(ducker, b);
                Microphone mic = ducker.Mics[0];
                TargetList list = new TargetList();
                using (Show(list))
                {
                    Target live = new Target(sa);
                    TemplateDASC linked = sa.GetTemplate();
                    live.SetRealTemplate(linked);
                    Target micPanel = new Target(mic);
                    Target template = new Target(sb.GetTemplate());
                    list.addTarget(live);
                    list.addTarget(micPanel);
                    list.addTarget(template);
                    Assert.Equal(3, list._controlList.Count);
                    Assert.True(sa.Target && mic.Target);
                    list.setVolumes();

                    Target taker = new Target(sb);
                    taker.SetRealTemplate(sb.GetTemplate());
                    list.addTarget(taker);
                    Assert.Equal(3, list._controlList.Count);
                    Assert.Same(sb, template.Source);

                    PeakBar range = live.Controls.OfType<PeakBar>().Single(p => p.Type == PeakBarType.VolumeBar);
                    // The bar maps x from 0 to ClientSize.Width − 1 onto 0..1, so dragging its
                    // ends to a quarter and three quarters of that span sets 0.25 and 0.75.
                    int width = range.ClientSize.Width - 1;
                    Drag(range, 0, 5, width / 4, 5);
                    Drag(range, width, 5, width * 3 / 4, 5);
                    Assert.Equal(0.25f, sa.MinVolume, 2);
                    Assert.Equal(0.75f, sa.MaxVolume, 2);
                    // The template linked with SetRealTemplate receives the same values as the
                    // live session.
                    Assert.Equal(sa.MinVolume, linked.MinVolume);
                    Assert.Equal(sa.MaxVolume, linked.MaxVolume);

                    TrackBar threshold = Find<TrackBar>(live);
                    threshold.Value = 250;
                    // Setting Value from code raises no Scroll event, so OnScroll is called to
                    // stand in for a user scroll; 250 on the bar reads as 0.25.
                    typeof(TrackBar).GetMethod("OnScroll", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(threshold, new object[] { System.EventArgs.Empty });
                    Assert.Equal(0.25f, sa.DuckThreshold);
                    Assert.Equal(0.25f, linked.DuckThreshold);

                    Mouse(Find<OnOffButton>(live), "Click", 5, 5);
                    Assert.False(sa.TargetOn);
                    Assert.False(linked.TargetOn);

                    Mouse(Find<CloseButton>(micPanel), "Click", 5, 5);
                    Assert.False(mic.Target);
                    Assert.Equal(2, list._controlList.Count);
                    // The removed row no longer follows its microphone's range.
                    mic.MaxVolume = 0.5f;
                    mixer.Write(lines[0], lines[1], lines[2], "capture mic 0.9 0.2 Mic");
                    Assert.True(MixerFixture.TickUntil(ducker, () => mic.MaxVolume == 0.9f));
                    // The bar keeps its maximum of 1 through both the 0.5 set from code and the
                    // 0.9 read from the file.
                    Assert.Equal(1f, micPanel.Controls.OfType<PeakBar>().Single(p => p.Type == PeakBarType.VolumeBar).Max);

                    Image icon = Find<PictureBoxWI>(live).Image;
                    mixer.Kill(a);
                    Thread.Sleep(500);
                    // As in the trigger list, the icon changes only once messages are pumped.
                    Assert.Same(icon, Find<PictureBoxWI>(live).Image);
                    Assert.True(MixerFixture.WaitUntil(() => live.IsTemplate));
                    Assert.NotSame(icon, Find<PictureBoxWI>(live).Image);
                    list.ClearTargets();
                    Assert.Empty(list._controlList);
                }
            }
        }

        [Fact]
        public void Editors_ChangeWhatTheyWereGiven()
        {
            DuckFunction duck = new DuckFunction(false);
            ASRbox asr = new ASRbox { Size = new Size(220, 120), Function = duck };
            DuckFunction peak = new DuckFunction(true);
            Abox gain = new Abox { Size = new Size(220, 120), Function = peak };
            PeakFilter filter = new PeakFilter(true);
            PeakSmoothingControl smoothing = new PeakSmoothingControl { Size = new Size(200, 100) };
            smoothing.SetFilter(filter);
            // The track bar is 208 px wide with knobs at 0.2 and 0.8. The drags below imply 200 px
            // per unit with a 4 px margin, which puts the knobs at x = 44 and x = 164.
            CustomTrackBar track = new CustomTrackBar { Size = new Size(208, 22), TwoButtons = true, LeftVal = 0.2f, RightVal = 0.8f };
            Panel panel = new Panel { Dock = DockStyle.Fill };
            panel.Controls.AddRange(new Control[] { asr, gain, smoothing, track });
            using (Show(panel))
            {
                System.Collections.Generic.HashSet<object> changed = new System.Collections.Generic.HashSet<object>();
                // A HashSet counts each editor once, however many Changed events it raises.
                asr.Changed += sender => changed.Add(sender);
                gain.Changed += sender => changed.Add(sender);
                smoothing.Changed += sender => changed.Add(sender);

                // The plots have a 10 px border: the end of the sustain (0.5, 0.1) lies at (110, 100).
                Drag(asr, 110, 100, 70, 60);
                // The drag ends at x = 70, (70 − 10) / 200 = 0.3, and y = 60, 1 − (60 − 10) / 100
                // = 0.5, which become the sustain length and the duck level.
                Assert.Equal(0.3f, duck.SustainLength, 2);
                Assert.Equal(0.5f, duck.DuckPercent, 2);
                // The peak curve reaches its gain 1 at a peak of 1, at (210, 60) on a 0..2 scale.
                Drag(gain, 210, 60, 110, 35);
                // On the 0..2 scale, y = 35 gives 2 − 2 × (35 − 10) / 100 = 1.5, and x = 110 gives
                // a peak of 0.5, where the curve now reaches that gain.
                Assert.Equal(0.5f, peak.AttackLength, 2);
                Assert.Equal(1.5f, peak.DuckPercent, 2);
                // Four bars of 50 px: the second one, set to 0.8.
                Drag(smoothing, 75, 20, 75, 20);
                // A drag that does not move acts as a click: x = 75 lies in the second bar, and y
                // = 20 of 100 px sets 1 − 0.2 = 0.8, which also reaches the filter the editor was
                // given.
                Assert.Equal(0.8f, smoothing.GetInputCoefficients()[1], 2);
                Assert.Equal(0.8f, filter.InputCoefficients[1], 2);
                // Each of the three editors raised Changed with itself as sender.
                Assert.Equal(3, changed.Count);

                float left = -1, right = -1;
                track.LeftChanged += f => left = f;
                track.RightChanged += f => right = f;
                Drag(track, 164, 10, 184, 10);
                Drag(track, 44, 10, 24, 10);
                // Each 20 px drag moves a knob by 0.1: the right one from 0.8 to 0.9 and the left
                // one from 0.2 to 0.1.
                Assert.Equal(0.9f, right, 2);
                Assert.Equal(0.1f, left, 2);
            }
        }

        [Fact]
        public void HotkeyControl_RecordsAKeyAndAMouseButton_AndUnbindResetsIt()
        {
            HotkeyControl hotkey = new HotkeyControl();
            using (Show(hotkey))
            {
                KeyData recorded = null;
                hotkey.HotkeyChanged += d => recorded = d;
                Control panel = hotkey.Controls[0];
                // The key messages go to the focused text box, so the box is focused and the focus
                // change is pumped first.
                Find<TextBox>(panel).Focus();
                Application.DoEvents();

                // Control is held around F7, so the recorded key is F7 and the modifier is the
                // Control flag, not ControlKey.
                MixerFixture.Send(WM_KEYDOWN, (long)Keys.ControlKey);
                MixerFixture.Send(WM_KEYDOWN, (long)Keys.F7);
                MixerFixture.Send(WM_KEYUP, (long)Keys.F7);
                MixerFixture.Send(WM_KEYUP, (long)Keys.ControlKey);
                Assert.Equal(Keys.F7, recorded.Key);
                Assert.Equal(Keys.Control, recorded.Modifiers);
                Assert.Equal("Ctrl + F7", Find<TextBox>(panel).Text);

                // The high word of wParam, 1, names the first extra button, and lParam packs x = 5
                // and y = 5 into its low and high words.
                Message m = Message.Create(hotkey.Handle, WM_XBUTTONDOWN, new System.IntPtr(1 << 16), new System.IntPtr(5 | 5 << 16));
                Application.FilterMessage(ref m);
                Assert.Equal(MouseButtons.XButton1, recorded.MouseButtons);
                Assert.Equal(Keys.None, recorded.Key);

                // The unbind button resets the hotkey to no mouse button and shows None.
                Find<Button>(panel).PerformClick();
                Assert.Equal(MouseButtons.None, hotkey.Hotkey.MouseButtons);
                Assert.Equal("None", Find<TextBox>(panel).Text);
            }
        }

        [Fact]
        public void RotaryButton_ADragChangesTheValue_AndADoubleClickGoesBack()
        {
            RotaryButton knob = new RotaryButton();
            using (Show(knob))
            {
                Rectangle painted = Rectangle.Empty;
                knob.Paint += (sender, e) => painted = e.ClipRectangle;
                knob.Value = 300;
                Application.DoEvents();
                // The whole knob is drawn again for a value set from code.
                Assert.Equal(knob.ClientRectangle, painted);
                int changed = -1;
                knob.Changed += (sender, value) => changed = value;
                Point origin = knob.PointToScreen(new Point(80, 80));

                // The cursor moves along with the event coordinates, so the drag is 20 px upward
                // whether the knob reads the event or the screen cursor.
                Cursor.Position = origin;
                Mouse(knob, "Down", 80, 80);
                Cursor.Position = new Point(origin.X, origin.Y - 20);
                Mouse(knob, "Move", 80, 60);
                Mouse(knob, "Up", 80, 60);
                // Moving 20 px upward raised the value from 300 to 400, which is 5 per pixel.
                Assert.Equal(400, knob.Value);
                Assert.Equal(400, changed);

                // A double click restores the value from before the drag and reports it through
                // Changed.
                Mouse(knob, "DoubleClick", 80, 60);
                Assert.Equal(300, knob.Value);
                Assert.Equal(300, changed);
            }
        }
    }
}
