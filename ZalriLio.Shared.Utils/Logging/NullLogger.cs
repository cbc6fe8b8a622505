/*
 * Implements ILog with empty bodies, so every debug, warning and error call returns at once,
 * whether formatted or given an exception, and writes nothing.
 */
using System;

namespace ZalriLio.Shared.Utils.Logging
{
    /// <summary>
    /// A log that drops everything.
    /// </summary>
    public class NullLogger : ILog
    {
        public void Debug(string message)
        {
        }

        public void Debug(string message, Exception exception)
        {
        }

        public void DebugFormat(string format, params object[] args)
        {
        }

        public void Warn(string message, Exception exception)
        {
        }

        public void Error(string message)
        {
        }

        public void Error(string message, Exception exception)
        {
        }
    }
}
