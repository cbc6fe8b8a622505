using System;

namespace ZalriLio.Shared.Utils
{
    /// <summary>
    /// Thrown when the code finds itself, or the host, in a state it does not expect.
    /// </summary>
    public class InvalidStateException : Exception
    {
        public InvalidStateException(string message) : base(message)
        {
        }

        public InvalidStateException(string format, params object[] args) : base(string.Format(format, args))
        {
        }
    }
}
