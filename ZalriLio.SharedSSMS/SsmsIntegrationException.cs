/*
 * A serializable exception type with the conventional Exception constructors, each forwarding to
 * the base class; the protected one rebuilds an instance from serialized data.
 */
using System;
using System.Runtime.Serialization;
using EnvDTE;
using JetBrains.Annotations;

namespace ZalriLio.SharedSSMS
{
    [Serializable]
    public class SsmsIntegrationException : Exception
    {
        public SsmsIntegrationException()
        {
        }

        public SsmsIntegrationException([CanBeNull] string message) : base(message)
        {
        }

        public SsmsIntegrationException([CanBeNull] string message, [CanBeNull] Exception innerException)
            : base(message, innerException)
        {
        }

        protected SsmsIntegrationException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
