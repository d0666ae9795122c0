/*
 * Exercises Ducker against MixerFixture: each test starts processes by name, writes lines for a
 * playback device, its sessions and sometimes a capture device, builds a Ducker on that, sets
 * trigger and target flags, then advances it with Tick or TickUntil and checks both the Ducker's
 * objects and the volumes read back from the fixture. Hotkeys reach the Ducker as window messages
 * from MixerFixture.Send, which the stub listeners take through the program's message filter; the
 * tests using them set the hotkeys before calling InitializePhase2. Settings and templates are
 * saved into the fixture's folder, so a second Ducker built there starts from what the first one
 * saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DuckerLibrary;
using NAudio.CoreAudioApi;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The ducking core's jobs, through Ducker as the program calls it.
    /// </summary>
    public class DuckerTests
    {
        /// <summary>
        /// Key down and up, and extra-button down and up; for the button messages the stub listener
        /// reads which extra button it was from the high word of wParam.
        /// </summary>
        private const int WM_KEYDOWN = 0x100, WM_KEYUP = 0x101, WM_XBUTTONDOWN = 0x20B, WM_XBUTTONUP = 0x20C;

        /// <summary>
        /// Single throws when no session or more than one session has the pid, so a session that
        /// did not show up fails the test here.
        /// </summary>
        private static DuckerASC Session(Ducker ducker, int pid)
        {
            return ducker.AudioSessions.Single(s => s.ProcessID == pid);
        }

        [Fact]
        public void Initialize_FindsSessionsAndMicrophones_AndAppliesTheDefaultTemplate()
        {
            using (MixerFixture mixer = new MixerFixture())
            {
                int trigger = mixer.Start("trigger-app"), target = mixer.Start("target-app");
                mixer.Write("playback spk Speakers", "session " + trigger + " 1 0", "session " + target + " 0.8 0.5",
                    "capture mic 0.6 0.5 Desk microphone");
                // This first Ducker only yields templates that carry the sessions' real
                // identifiers; the settings file saved from them is what the second Ducker reads.
                Ducker first = mixer.NewDucker();
                TemplateDASC session = Session(first, target).GetTemplate();
                session.Target = true;
                TemplateDASC mic = first.Mics.Single().GetTemplate();
                mic.Trigger = true;
                Settings settings = new Settings(true) { DefaultTemplate = "Work" };
                // The template marks the target session and the microphone as trigger; the trigger
                // session is left out of it, so it must come up without Target.
                settings.TemplateDictionary["Work"] = new List<TemplateDASC> { session, mic };
                SaveLoad.SaveSettings(mixer.Folder, "settings.json", settings, true);

                // Built after the save, this Ducker applies the default template during
                // construction, with no further call before the asserts.
                Ducker ducker = mixer.NewDucker();

                Assert.Equal(2, ducker.AudioSessions.Count);
                Assert.Equal("Desk microphone", ducker.Mics.Single().Name);
                Assert.Equal("Work", ducker.Settings.CurrentTemplateName);
                Assert.True(Session(ducker, target).Target);
                Assert.False(Session(ducker, trigger).Target);
                Assert.True(ducker.Mics[0].Trigger);
            }
        }

        /// <summary>
        /// factor is the share of its volume each target keeps while ducked: 0.1 from the trigger's
        /// own function (0.8 becomes 0.08, the mic's 0.6 becomes 0.06), 0.5 from
        /// Settings.TriggerDuckFunction, 0.2 for the dynamic case traced below, and 1 where ducking
        /// is off.
        /// </summary>
        [Theory]
        [InlineData("own function", 0.1f)]
        [InlineData("default trigger", 0.5f)]
        [InlineData("dynamic", 0.2f)]
        [InlineData("ducking off", 1f)]
        public void ALoudTrigger_DucksTheTargets_AndTheyComeBack(string mode, float factor)
        {
            using (MixerFixture mixer = new MixerFixture())
            {
                int trigger = mixer.Start("trigger-app"), target = mixer.Start("target-app");
                // In a session line the first number after the pid is the volume, which later
                // asserts read back as 0.8, and the second is the peak, which the test raises to
                // 0.9 to make the trigger loud.
                string[] quiet = { "playback spk Speakers", "session " + trigger + " 1 0", "session " + target + " 0.8 0.5", "capture mic 0.6 0.5 Mic" };
                mixer.Write(quiet);
                Ducker ducker = mixer.NewDucker();
                DuckerASC trig = Session(ducker, trigger), targ = Session(ducker, target);
                Microphone mic = ducker.Mics[0];
                trig.Trigger = true;
                targ.Target = true;
                // The microphone is a target as well, so it is expected to drop by the same factor
                // as the target session.
                mic.Target = true;
                // With DefaultTrigger set, the default-trigger branch gives the shared
                // Settings.TriggerDuckFunction the same 300 ms length, since its 0.5 duck level is
                // what that case expects.
                trig.Function.Length = 300;
                if (mode == "default trigger")
                {
                    trig.DefaultTrigger = true;
                    ducker.Settings.TriggerDuckFunction.DuckPercent = 0.5f;
                    ducker.Settings.TriggerDuckFunction.Length = 300;
                }
                else if (mode == "dynamic")
                {
                    // A filtered peak of 0.9 lies 8/9 of the way from the trigger threshold 0.5 to
                    // 0.95: 1 - 8/9 * (1 - 0.1) leaves 0.2 of the volume.
                    trig.DynamicOn = true;
                    trig.DynamicThreshold = 0.95f;
                }
                else if (mode == "ducking off")
                {
                    ducker.Ducking = false;
                }
                // With the trigger's peak at 0 nothing should move: 100 ms of ticks leave the
                // target at 0.8.
                MixerFixture.Tick(ducker, 100);
                Assert.Equal(0.8f, targ.Volume);

                // Only the trigger's peak changes, from 0 to 0.9, which is over its threshold.
                mixer.Write(quiet[0], "session " + trigger + " 1 0.9", quiet[2], quiet[3]);
                if (mode == "ducking off")
                {
                    // With ducking off no volume changes, so the test ticks for a fixed time and
                    // checks only that the trigger still counts as over its threshold; factor 1
                    // makes the asserts below expect unchanged volumes.
                    MixerFixture.Tick(ducker, 600);
                    Assert.True(trig.TriggerThresholdExeeded());
                }
                else
                {
                    // Fades move the volume in steps, so the target is awaited to within 0.005 of
                    // the ducked value rather than exactly.
                    Assert.True(MixerFixture.TickUntil(ducker, () => Math.Abs(targ.Volume - 0.8f * factor) < 0.005f));
                }
                Assert.Equal(0.6f * factor, mic.Volume, 2);
                Assert.Equal(0.8f * factor, mixer.Volume("session " + target), 2);
                Assert.Equal(0.6f * factor, mixer.Volume("capture mic"), 2);

                // Back to quiet lines; the volumes are compared with ==, so they must come back
                // exactly as the originals 0.8 and 0.6, not merely close to them.
                mixer.Write(quiet);
                Assert.True(MixerFixture.TickUntil(ducker, () => targ.Volume == 0.8f && mic.Volume == 0.6f));
                Assert.Equal(0.8f, mixer.Volume("session " + target));
            }
        }

        [Fact]
        public void PushToDuck_DucksWhileHeld_AndTheOnOffHotkeyFlipsDucking()
        {
            using (MixerFixture mixer = new MixerFixture())
            {
                int target = mixer.Start("target-app");
                mixer.Write("playback spk Speakers", "session " + target + " 0.8 0.5");
                Ducker ducker = mixer.NewDucker();
                DuckerASC targ = Session(ducker, target);
                targ.Target = true;
                // The expected push-to-duck level of 0.08 is 0.8 times 0.1, reached within 500 ms
                // of a 300 ms function.
                ducker.Settings.TriggerDuckFunction.Length = 300;
                ducker.Settings.HotkeyPTD = new KeyData { Key = Keys.F8 };
                ducker.Settings.HotkeyToggleOnOff = new KeyData { Key = Keys.F9 };
                ducker.InitializePhase2();

                MixerFixture.Send(WM_KEYDOWN, (long)Keys.F8);
                MixerFixture.Tick(ducker, 500);
                Assert.Equal(0.08f, targ.Volume, 3);
                MixerFixture.Send(WM_KEYUP, (long)Keys.F8);
                Assert.True(MixerFixture.TickUntil(ducker, () => targ.Volume == 0.8f));

                // Swapping HotkeyPTD to a mouse button takes effect without calling
                // InitializePhase2 again.
                ducker.Settings.HotkeyPTD = new KeyData { MouseButtons = MouseButtons.XButton1 };
                // High word 1 of wParam makes the stub listener report XButton1; a 2 would give
                // XButton2.
                MixerFixture.Send(WM_XBUTTONDOWN, 1 << 16);
                MixerFixture.Tick(ducker, 100);
                Assert.Equal(0.08f, targ.Volume, 3);
                MixerFixture.Send(WM_XBUTTONUP, 1 << 16);
                Assert.True(MixerFixture.TickUntil(ducker, () => targ.Volume == 0.8f));

                // changed stays null until the event fires, so Assert.False(changed) fails both
                // when DuckingChanged never comes and when it carries true.
                bool? changed = null;
                ducker.DuckingChanged += state => changed = state;
                MixerFixture.Send(WM_KEYDOWN, (long)Keys.F9);
                MixerFixture.Send(WM_KEYUP, (long)Keys.F9);
                Assert.False(ducker.Ducking);
                Assert.False(changed);
                // After UnRegister the hotkeys no longer reach this Ducker, as the last test in
                // this class checks, so its handlers do not answer the key messages of later
                // tests.
                ducker.UnRegister();
            }
        }

        [Fact]
        public void ASavedTemplate_IsLoadedBackAsTheDefault_AndClearEmptiesTheWorkingTemplate()
        {
            using (MixerFixture mixer = new MixerFixture())
            {
                int trigger = mixer.Start("trigger-app");
                mixer.Write("playback spk Speakers", "session " + trigger + " 1 0", "capture mic 0.6 0.5 Mic");
                Ducker first = mixer.NewDucker();
                DuckerASC trig = Session(first, trigger);
                trig.Trigger = true;
                trig.TriggerThreshold = 0.3f;
                first.Mics[0].Target = true;
                // ReplaceTemplate stores the trigger and mic settings under Work; together with
                // DefaultTemplate, SaveSettings writes the file the second Ducker starts from.
                first.ReplaceTemplate("Work", new List<TemplateDASC> { trig.GetTemplate(), first.Mics[0].GetTemplate() });
                first.Settings.DefaultTemplate = "Work";
                first.SaveSettings();

                Ducker second = mixer.NewDucker();

                Assert.True(Session(second, trigger).Trigger);
                Assert.Equal(0.3f, Session(second, trigger).TriggerThreshold);
                Assert.True(second.Mics[0].Target);
                // The two entries are the trigger session and the mic; after the clear both the
                // list and the current template name are empty.
                Assert.Equal(2, second.RealCurrentTemplate().Count);
                second.ClearCurrentTemplate();
                Assert.Empty(second.RealCurrentTemplate());
                Assert.Equal("", second.Settings.CurrentTemplateName);
            }
        }

        [Fact]
        public void AClosedProcess_GetsItsVolumeBack_AndANewSessionLineGetsItsTemplate()
        {
            using (MixerFixture mixer = new MixerFixture())
            {
                int trigger = mixer.Start("trigger-app"), target = mixer.Start("target-app");
                // The trigger's peak is 0.9 from the start, so the target ducks without any change
                // to the lines.
                string[] lines = { "playback spk Speakers", "session " + trigger + " 1 0.9", "session " + target + " 0.8 0.5" };
                mixer.Write(lines);
                Ducker ducker = mixer.NewDucker();
                DuckerASC trig = Session(ducker, trigger), targ = Session(ducker, target);
                trig.Trigger = true;
                targ.Target = true;
                Assert.True(MixerFixture.TickUntil(ducker, () => targ.Volume < 0.1f));

                DuckerASC closed = null;
                ducker.ProcessClosed += s => closed = s;
                // The close comes in as an event, not on a tick, so the checks use WaitUntil: the
                // file gets 0.8 back, and the session object stays alive but expired, with pid -1,
                // an (Expired) name and an empty identifier.
                mixer.Kill(target);
                Assert.True(MixerFixture.WaitUntil(() => closed == targ));
                Assert.True(MixerFixture.WaitUntil(() => mixer.Volume("session " + target) == 0.8f));
                Assert.DoesNotContain(targ, ducker.AudioSessions);
                Assert.True(MixerFixture.WaitUntil(() => targ.ProcessID == -1));
                Assert.EndsWith("(Expired)", targ.ToString());
                Assert.Equal("", targ.SessionIdentifier);

                TemplateDASC late = trig.GetTemplate();
                // Identifiers have the form device id, bar, process name; this entry copies the
                // trigger's template and changes only the identifier and the threshold, for a
                // process that is not running yet.
                late.SessionIdentifier = "spk|late-app";
                late.TriggerThreshold = 0.3f;
                ducker.ReplaceTemplate("Late", new List<TemplateDASC> { late });
                // Loading Late makes it the working template, so the session that appears next is
                // matched against it.
                ducker.LoadSettings("Late");
                DuckerASC created = null;
                ducker.NewSession += s => created = s;
                int pid = mixer.Start("late-app");
                // The first three lines are written again unchanged; the new line names the
                // process instead of a pid, and the test expects the session to carry the pid that
                // Start returned.
                mixer.Write(lines[0], lines[1], lines[2], "session late-app 0.7 0");

                Assert.True(MixerFixture.WaitUntil(() => created != null));
                Assert.Equal(pid, created.ProcessID);
                Assert.True(created.Trigger);
                Assert.Equal(0.3f, created.TriggerThreshold);
            }
        }

        [Fact]
        public void AVolumeChangedInTheFile_BecomesTheOriginalVolume_AndWidensMinMax()
        {
            using (MixerFixture mixer = new MixerFixture())
            {
                int target = mixer.Start("target-app");
                mixer.Write("playback spk Speakers", "session " + target + " 0.5 0.5");
                Ducker ducker = mixer.NewDucker();
                DuckerASC targ = Session(ducker, target);
                targ.MinVolume = 0.4f;
                // A range narrowed below the volume and widened again keeps the original volume.
                targ.MaxVolume = 0.45f;
                // One 50 ms tick clamps the volume in the file down to MaxVolume, 0.45.
                MixerFixture.Tick(ducker, 50);
                Assert.Equal(0.45f, mixer.Volume("session " + target));
                targ.MaxVolume = 0.6f;
                int changes = 0;
                targ.MinMaxChanged += sender => changes++;
                // After a duck, FadeIn sets the volume on every tick: the change in the file must win.
                targ.Target = true;
                ducker.Settings.TriggerDuckFunction.Length = 300;
                ducker.Settings.HotkeyPTD = new KeyData { Key = Keys.F8 };
                ducker.InitializePhase2();
                MixerFixture.Send(WM_KEYDOWN, (long)Keys.F8);
                // A 0.1 duck of 0.5 would give 0.05, below MinVolume 0.4, so the expected ducked
                // volume is 0.4; release brings back the original 0.5.
                Assert.True(MixerFixture.TickUntil(ducker, () => targ.Volume == 0.4f));
                MixerFixture.Send(WM_KEYUP, (long)Keys.F8);
                Assert.True(MixerFixture.TickUntil(ducker, () => targ.Volume == 0.5f));

                // A volume written while the session is not ducked becomes the new original: 0.9
                // raises MaxVolume from 0.6 to 0.9, and 0.2 then lowers MinVolume from 0.4 to 0.2,
                // which makes two MinMaxChanged events in all.
                mixer.Write("playback spk Speakers", "session " + target + " 0.9 0.5");
                Assert.True(MixerFixture.TickUntil(ducker, () => targ.OriginalVolume == 0.9f));
                Assert.Equal(0.9f, targ.MaxVolume);
                mixer.Write("playback spk Speakers", "session " + target + " 0.2 0.5");
                Assert.True(MixerFixture.TickUntil(ducker, () => targ.OriginalVolume == 0.2f));
                Assert.Equal(0.2f, targ.MinVolume);
                Assert.Equal(2, changes);
                // After all the ticks the file still holds 0.2, so none of them wrote the old
                // original 0.5 back.
                Assert.Equal(0.2f, mixer.Volume("session " + target));
                ducker.UnRegister();
            }
        }

        [Fact]
        public void UpdateName_ReturnVolumes_AndUnRegister()
        {
            using (MixerFixture mixer = new MixerFixture())
            {
                int trigger = mixer.Start("trigger-app"), target = mixer.Start("target-app");
                mixer.Write("playback spk Speakers", "session " + trigger + " 1 0.9", "session " + target + " 0.8 0.5");
                // A DuckerASM built straight on the first active render endpoint, apart from any
                // Ducker; UpdateName takes the pid as a uint.
                DuckerASM device = new DuckerASM(new MMDeviceEnumerator().EnumerateAudioEndPoints(DataFlow.Render, DeviceState.Active)[0]);
                string other = device.AudioSessions.Single(s => s.ProcessID == trigger).Name;
                device.UpdateName((uint)target, "Song");
                // A renamed session shows the process name, a colon, a space and the title, while
                // the other session keeps the name it had.
                Assert.Equal("target-app: Song", device.AudioSessions.Single(s => s.ProcessID == target).Name);
                Assert.Equal(other, device.AudioSessions.Single(s => s.ProcessID == trigger).Name);

                Ducker ducker = mixer.NewDucker();
                DuckerASC targ = Session(ducker, target);
                Session(ducker, trigger).Trigger = true;
                targ.Target = true;
                Assert.True(MixerFixture.TickUntil(ducker, () => targ.Volume < 0.1f));
                // ReturnVolumes restores at once: no tick runs between the call and the asserts on
                // the session and the file.
                ducker.ReturnVolumes();
                Assert.Equal(0.8f, targ.Volume);
                Assert.Equal(0.8f, mixer.Volume("session " + target));

                ducker.Settings.HotkeyToggleOnOff = new KeyData { Key = Keys.F9 };
                ducker.InitializePhase2();
                DuckerASC closed = null;
                ducker.ProcessClosed += s => closed = s;
                // After UnRegister neither the F9 toggle nor the process close reaches this
                // Ducker; the half-second sleep gives a close event time to arrive if it were
                // still being listened for.
                ducker.UnRegister();
                MixerFixture.Send(WM_KEYDOWN, (long)Keys.F9);
                MixerFixture.Send(WM_KEYUP, (long)Keys.F9);
                mixer.Kill(target);
                Thread.Sleep(500);
                Assert.True(ducker.Ducking);
                Assert.Null(closed);
            }
        }
    }
}
