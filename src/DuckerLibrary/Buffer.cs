/*
 * Keeps a sliding window of the most recent float samples, capped at a fixed length, and averages
 * the newest ones on request.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace DuckerLibrary
{
    public class Buffer
    {
        List<float> _buffer = new List<float>();
        int _maxLength;

        public Buffer(int length)
        {
            _maxLength = length;
        }

        public void AddSample(float f)
        {
            _buffer.Add(f);

            if (_buffer.Count > _maxLength)
            {
                // Dropping the oldest sample keeps Count at most _maxLength. For example, length 3
                // after adding 1, 2, 3, 4 holds 2, 3, 4.
                _buffer.RemoveAt(0);
            }
        }

        public float Average(int count)
        {
            // A zero, negative or too-large count yields 0 instead of a partial average.
            if (count > _buffer.Count || count <= 0)
            {
                return 0;
            }
            // With 2, 3, 4 stored, Average(2) takes the last two and returns 3.5.
            return _buffer.GetRange(_buffer.Count - count, count).Average();
        }
    }
}
