using System;

namespace ZalriLio.SharedSSMS.Interface
{
    /// <summary>
    /// Class that holds connection properties - irrespective of whether you're using
    /// 2008 or 2005.
    /// </summary>
    public interface IConnectionProperties : IEquatable<IConnectionProperties>
    {
        string ServerName { get; }
        string DatabaseName { get; }
        bool IntegratedSecurity { get; }
        string UserName { get; }
        /// <summary>
        /// Carries a plain-text password when IntegratedSecurity is false.
        /// </summary>
        string Password { get; }
        string ApplicationName { get; }
        Guid ServerType { get; }
    }
}
