using System;
using System.Collections.Generic;

namespace DuckerLibrary
{
    /// <summary>
    /// Smooths the peaks: y[n] = Multiplier * sum(InputCoefficients[i] * x[n - i])
    /// + sum(OutputCoefficients[j] * y[n - 1 - j]).
    /// </summary>
    public class PeakFilter
    {
        private readonly List<float> _inputs = new List<float>();
        private readonly List<float> _outputs = new List<float>();

        public List<float> InputCoefficients { get; set; }
        public float[] OutputCoefficients { get; set; }
        public float Multiplier { get; set; }

        /// <param name="defaults">true: the mean of the last four peaks, weighted toward the newest;
        /// false: no coefficients yet.</param>
        public PeakFilter(bool defaults)
        {
            Multiplier = 1f;
            InputCoefficients = defaults ? new List<float> { .4f, .3f, .2f, .1f } : new List<float>();
            OutputCoefficients = new float[0];
        }

        public void SetRawInput(List<float> coefficients)
        {
            InputCoefficients = new List<float>(coefficients);
        }

        public float Filter(float input)
        {
            List<float> b = InputCoefficients ?? new List<float>();
            float[] a = OutputCoefficients ?? new float[0];

            Push(_inputs, input, b.Count);
            float output = 0f;
            for (int i = 0; i < _inputs.Count; i++)
                output += b[i] * _inputs[i];
            output *= Multiplier;
            for (int j = 0; j < Math.Min(a.Length, _outputs.Count); j++)
                output += a[j] * _outputs[j];
            Push(_outputs, output, a.Length);
            return output;
        }

        /// <summary>
        /// Puts the newest value first and keeps as many as there are coefficients.
        /// </summary>
        private static void Push(List<float> history, float value, int length)
        {
            history.Insert(0, value);
            if (history.Count > length)
                history.RemoveRange(length, history.Count - length);
        }
    }
}
