using System;
using DuckerLibrary.Functions;
using Newtonsoft.Json;

namespace DuckerLibrary
{
    /// <summary>
    /// A ducking function gives, at t = elapsed / Length, the volume factor: from 1 down to
    /// DuckPercent over the attack, DuckPercent over the sustain, back up to 1 over the release,
    /// and 1 after it. The three lengths are fractions of Length (ms).
    /// A peak function shapes a raw peak before it is filtered: the attack curve, reaching
    /// DuckPercent (the gain) at a peak of AttackLength, and held to 1 with LimitControl.
    /// </summary>
    public class DuckFunction
    {
        public bool IsPeakFunction { get; private set; }
        public Function.Formula AttackFormula { get; set; }
        public Function.Formula ReleaseFormula { get; set; }
        public float AttackLength { get; set; }
        public float SustainLength { get; set; }
        public float ReleaseLength { get; set; }
        public float AttackPower { get; set; }
        public float ReleasePower { get; set; }
        public float ReleasePower2 { get; set; }
        public float DuckPercent { get; set; }
        public int Length { get; set; }
        public bool LimitControl { get; set; }

        /// <param name="isPeakFunction">true: a peak function; false: a ducking function.</param>
        [JsonConstructor]
        public DuckFunction(bool isPeakFunction)
        {
            IsPeakFunction = isPeakFunction;
            if (isPeakFunction)
                PeakDefaults();
            else
                DuckDefaults();
        }

        public DuckFunction(DuckFunction source)
        {
            IsPeakFunction = source.IsPeakFunction;
            AttackFormula = source.AttackFormula;
            ReleaseFormula = source.ReleaseFormula;
            AttackLength = source.AttackLength;
            SustainLength = source.SustainLength;
            ReleaseLength = source.ReleaseLength;
            AttackPower = source.AttackPower;
            ReleasePower = source.ReleasePower;
            ReleasePower2 = source.ReleasePower2;
            DuckPercent = source.DuckPercent;
            Length = source.Length;
            LimitControl = source.LimitControl;
        }

        /// <summary>
        /// The raw peak passes unchanged.
        /// </summary>
        public void PeakDefaults()
        {
            SetShape(1f, 0f, 0f, 1f);
            LimitControl = true;
        }

        /// <summary>
        /// No attack, half the length at a tenth of the volume, half the length to come back.
        /// </summary>
        public void DuckDefaults()
        {
            SetShape(0f, .5f, .5f, .1f);
            LimitControl = false;
        }

        private void SetShape(float attack, float sustain, float release, float duckPercent)
        {
            AttackFormula = Function.Formula.Linear;
            ReleaseFormula = Function.Formula.Linear;
            AttackLength = attack;
            SustainLength = sustain;
            ReleaseLength = release;
            AttackPower = 1f;
            ReleasePower = 1f;
            ReleasePower2 = 0f;
            DuckPercent = duckPercent;
            Length = 1000;
        }

        public float ValueAt(float f)
        {
            if (IsPeakFunction)
            {
                float value = DuckPercent * Function.ValueAt(AttackFormula, f / Math.Max(AttackLength, .01f), AttackPower);
                return LimitControl ? Math.Min(value, 1f) : value;
            }

            if (f < AttackLength)
                return 1f - (1f - DuckPercent) * Function.ValueAt(AttackFormula, f / AttackLength, AttackPower);
            if (f < AttackLength + SustainLength)
                return DuckPercent;
            if (f < AttackLength + SustainLength + ReleaseLength)
                return DuckPercent + (1f - DuckPercent) * Function.ValueAt(ReleaseFormula, (f - AttackLength - SustainLength) / ReleaseLength, ReleasePower);
            return 1f;
        }
    }
}
