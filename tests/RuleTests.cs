/*
 * Checks the pieces that ducking is built from: the sample buffer, template equality, the peak
 * smoothing filter and the duck curves, first on plain objects and then in two runs on a
 * MixerFixture, where real processes own the sessions. Those two runs build a Ducker from a
 * written mixer file, then either call PeakLogic directly or tick the Ducker until a volume
 * settles.
 */
using System.Collections.Generic;
using System.Linq;
using DuckerLibrary;
using DuckerLibrary.Functions;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The rules that the ducking jobs rest on.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void Buffer_KeepsTheNewestSamples_AndAveragesOnlyWhatItHolds()
        {
            Buffer buffer = new Buffer(3);
            foreach (float f in new[] { 9f, 1f, 2f, 3f })
                buffer.AddSample(f);

            // With a capacity of 3 the first sample, 9, is dropped, so the newest three average (1
            // + 2 + 3) / 3 = 2 and the newest two (2 + 3) / 2 = 2.5; asking for more samples than
            // are held, or for none, gives 0.
            Assert.Equal(2f, buffer.Average(3));
            Assert.Equal(2.5f, buffer.Average(2));
            Assert.Equal(0f, buffer.Average(4));
            Assert.Equal(0f, buffer.Average(0));
        }

        [Fact]
        public void TemplateDASC_EqualsACopy_AndNotATemplateThatDiffers()
        {
            TemplateDASC template = new TemplateDASC { SessionIdentifier = "spk|app", TriggerThreshold = 0.5f, InputCoefficients = new List<float> { 1f } };
            TemplateDASC copy = new TemplateDASC(template);
            // Save is changed after the copy and the two still compare equal, so equality and the
            // hash leave Save out.
            template.Save = true;

            Assert.True(template == copy);
            Assert.Equal(template.GetHashCode(), copy.GetHashCode());
            copy.TriggerThreshold = 0.6f;
            Assert.True(template != copy);
            Assert.False(template.Equals((object)"spk|app"));
            Assert.False(template == null);
            Assert.True((TemplateDASC)null == null);
            // Coefficients compare by reference.
            copy = new TemplateDASC(template) { InputCoefficients = new List<float> { 1f } };
            Assert.NotEqual(template, copy);
        }

        [Fact]
        public void PeakFilter_WeighsPastInputsAndOutputs()
        {
            PeakFilter smoothing = new PeakFilter(true);
            float[] step = Enumerable.Range(0, 5).Select(i => smoothing.Filter(1f)).ToArray();
            // A step of 1 gives the running sums of the default weights: 0.4, then + 0.3, + 0.2
            // and + 0.1, after which the output stays at 1.
            Assert.Equal(new[] { 0.4f, 0.7f, 0.9f, 1f, 1f }, step.Select(f => (float)System.Math.Round(f, 4)));

            PeakFilter feedback = new PeakFilter(false) { Multiplier = 2f, OutputCoefficients = new[] { 0.5f } };
            List<float> source = new List<float> { 1f };
            feedback.SetRawInput(source);
            // Changing the list after SetRawInput does not change the results below, so the filter
            // keeps its own values.
            source[0] = 9f;
            // Each output is 2 × 1 × input plus 0.5 × the previous output: 2, then 0.5 × 2 = 1,
            // then 0.5 × 1 = 0.5.
            Assert.Equal(2f, feedback.Filter(1f));
            Assert.Equal(1f, feedback.Filter(0f));
            Assert.Equal(0.5f, feedback.Filter(0f));

            Assert.Equal(0f, new PeakFilter(false).Filter(1f));
        }

        [Fact]
        public void DuckFunction_Shapes()
        {
            DuckFunction duck = new DuckFunction(false);
            // With the defaults the duck holds at 0.1 until 0.5, then rises linearly to 1 at 1: at
            // 0.75 it is 0.1 + 0.9 × 0.5 = 0.55.
            Assert.Equal(0.1f, duck.ValueAt(0f));
            Assert.Equal(0.1f, duck.ValueAt(0.4f));
            Assert.Equal(0.55f, duck.ValueAt(0.75f), 4);
            Assert.Equal(1f, duck.ValueAt(1f));
            Assert.Equal(1f, duck.ValueAt(5f));

            duck.AttackLength = 0.2f;
            // An attack of 0.2 starts at full volume and falls to 0.1, so halfway, at 0.1, the
            // linear curve gives 0.55.
            Assert.Equal(1f, duck.ValueAt(0f));
            Assert.Equal(0.55f, duck.ValueAt(0.1f), 4);
            duck.AttackFormula = Function.Formula.Exponential;
            duck.AttackPower = 2f;
            // At halfway the exponential curve with power 2 covers 0.5² = 0.25 of the drop, and
            // the logarithmic one covers 1 − 0.5² = 0.75.
            Assert.Equal(1f - 0.9f * 0.25f, duck.ValueAt(0.1f), 4);
            duck.AttackFormula = Function.Formula.Logarithmic;
            Assert.Equal(1f - 0.9f * 0.75f, duck.ValueAt(0.1f), 4);

            DuckFunction peak = new DuckFunction(true);
            // The peak curve rises as DuckPercent × peak / AttackLength until the peak reaches
            // AttackLength. With 2, a peak of 0.8 gives 1.6, which stays capped at 1 until
            // LimitControl is off; with AttackLength 0.5 that peak is past the attack and gets the
            // full 2.
            Assert.Equal(0.3f, peak.ValueAt(0.3f));
            peak.DuckPercent = 2f;
            Assert.Equal(1f, peak.ValueAt(0.8f));
            peak.LimitControl = false;
            Assert.Equal(1.6f, peak.ValueAt(0.8f));
            peak.AttackLength = 0.5f;
            Assert.Equal(2f, peak.ValueAt(0.8f));
        }

        [Fact]
        public void DynamicLevel_ScalesTheDuckBetweenTheThresholds()
        {
            using (MixerFixture mixer = new MixerFixture())
            {
                int low = mixer.Start("low-app"), mid = mixer.Start("mid-app"), high = mixer.Start("high-app");
                mixer.Write("playback spk Speakers", "session " + low + " 1 0.3", "session " + mid + " 1 0.7", "session " + high + " 1 0.95");
                Ducker ducker = mixer.NewDucker();
                foreach (DuckerASC session in ducker.AudioSessions)
                {
                    session.DynamicOn = true;
                    session.DynamicThreshold = 0.9f;
                    session.MinReduction = 0.1f;
                    for (int i = 0; i < 6; i++)
                        session.PeakLogic();
                }
                float Percent(int pid) => ducker.AudioSessions.Single(s => s.ProcessID == pid).GetDuckFunction().DuckPercent;

                // Below the trigger threshold only the minimal reduction is left; halfway to the
                // dynamic threshold half of the rest; above it the function's own level.
                Assert.Equal(0.9f, Percent(low), 3);
                // With a duck level of 0.1 and MinReduction 0.1, the low session keeps 1 − 0.1 =
                // 0.9 and the mid one keeps 0.9 − (0.9 − 0.1) / 2 = 0.5.
                Assert.Equal(0.5f, Percent(mid), 3);
                Assert.Equal(0.1f, Percent(high), 3);

                DuckerASC plain = ducker.AudioSessions[0];
                plain.DynamicOn = false;
                // With DynamicOn off the session returns its own Function, not a scaled one.
                Assert.Same(plain.Function, plain.GetDuckFunction());
            }
        }

        [Fact]
        public void AMicrophoneOverItsThreshold_DucksATargetSession()
        {
            using (MixerFixture mixer = new MixerFixture())
            {
                int target = mixer.Start("target-app");
                mixer.Write("playback spk Speakers", "session " + target + " 0.8 0.5", "capture mic 1 0.9 Mic");
                Ducker ducker = mixer.NewDucker();
                DuckerASC targ = ducker.AudioSessions.Single();
                targ.Target = true;
                ducker.Mics[0].Trigger = true;

                // Ticking brings the target down from 0.8 to under 0.1 while the microphone's own
                // volume is left at 1; with TriggerOn off the target returns to exactly its
                // starting volume.
                Assert.True(MixerFixture.TickUntil(ducker, () => targ.Volume < 0.1f));
                Assert.Equal(1f, ducker.Mics[0].Volume);
                ducker.Mics[0].TriggerOn = false;
                Assert.True(MixerFixture.TickUntil(ducker, () => targ.Volume == 0.8f));
            }
        }
    }
}
