using System;

namespace DuckerLibrary
{
    /// <summary>
    /// The process that owns an audio session isn't running.
    /// </summary>
    public class ProcessNotFoundException : Exception
    {
        public ProcessNotFoundException(string message) : base(message)
        {
        }
    }
}
