using System;

namespace ZalriLio.Shared.Utils.Logging
{
    /// <summary>
    /// The log the library writes to; callers hand in a Func&lt;Type, ILog&gt; to make one per class.
    /// </summary>
    public interface ILog
    {
        void Debug(string message);
        void Debug(string message, Exception exception);
        void DebugFormat(string format, params object[] args);
        void Warn(string message, Exception exception);
        void Error(string message);
        void Error(string message, Exception exception);
    }
}
