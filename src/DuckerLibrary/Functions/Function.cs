using System;

namespace DuckerLibrary.Functions
{
    /// <summary>
    /// The curve shapes of an attack or a release. Templates store a Formula as its int value.
    /// </summary>
    public class Function
    {
        public enum Formula
        {
            /// <summary>A straight line; the power is not used.</summary>
            Linear,
            /// <summary>x to the power: starts slowly when the power is above 1.</summary>
            Exponential,
            /// <summary>1 - (1 - x) to the power: starts quickly when the power is above 1.</summary>
            Logarithmic
        }

        /// <summary>
        /// Maps x, held to 0..1, onto 0..1 along the shape.
        /// </summary>
        public static float ValueAt(Formula formula, float x, float power)
        {
            x = Math.Max(0f, Math.Min(1f, x));
            switch (formula)
            {
                case Formula.Exponential:
                    return (float)Math.Pow(x, power);
                case Formula.Logarithmic:
                    return 1f - (float)Math.Pow(1f - x, power);
                default:
                    return x;
            }
        }
    }
}
