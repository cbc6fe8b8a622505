using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using ZalriLio.SharedSSMS.Util;
using ZalriLio.Shared.Utils;

namespace ZalriLio.SharedSSMS
{
    /// <summary>
    /// Factory for version-specific objects in software that supports multiple SSMS versions.
    /// Will return an instance of the only type that matches in the version-specific assembly.
    /// </summary>
    public class VersionSpecificObjectFactory
    {
        /// <summary>
        /// Maps each host version to the name passed to Assembly.Load. A version missing from the
        /// map fails on the first Create.
        /// </summary>
        protected readonly IDictionary<SsmsVersion, string> m_VersionSpecificAssemblies;

        /// <summary>
        /// Loaded lazily and then cached. There is no lock, so concurrent first calls may each run
        /// Assembly.Load.
        /// </summary>
        protected Assembly m_VersionSpecificAssembly;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="versionSpecificAssemblies">Version specific assemblies.</param>
        public VersionSpecificObjectFactory(IDictionary<SsmsVersion, string> versionSpecificAssemblies)
        {
            if (versionSpecificAssemblies == null)
            {
                throw new ArgumentNullException("versionSpecificAssemblies");
            }
            m_VersionSpecificAssemblies = versionSpecificAssemblies;
        }

        /// <summary>
        /// Gets the version specific assembly.
        /// </summary>
        /// <value>The version specific assembly.</value>
        protected virtual Assembly VersionSpecificAssembly
        {
            get
            {
                if (m_VersionSpecificAssembly == null)
                {
                    SsmsVersion version = VersionUtils.RunningSsmsVersion;
                    if (!m_VersionSpecificAssemblies.ContainsKey(version))
                    {
                        throw new ApplicationException(string.Format("No assembly provided for SSMS version {0}", version));
                    }

                    // The stored string is passed to Assembly.Load as it is, so it may be a simple
                    // or a full display name.
                    m_VersionSpecificAssembly = Assembly.Load(m_VersionSpecificAssemblies[version]);
                }

                return m_VersionSpecificAssembly;
            }
        }

        /// <summary>
        /// Creates an instance of the only type that matches in the version-specific assembly.
        /// </summary>
        /// <typeparam name="T">Required type.</typeparam>
        /// <returns>An instance of the required type.</returns>
        [SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists")]
        public T Create<T>()
        {
            Assembly versionSpecific = VersionSpecificAssembly;
            List<Type> types = new List<Type>();
            // Only public types are considered. Abstract types are skipped, and interfaces are
            // abstract, so they are skipped too.
            foreach (Type type in versionSpecific.GetExportedTypes())
            {
                if (typeof(T).IsAssignableFrom(type) && !type.IsAbstract)
                {
                    types.Add(type);
                }
            }

            // Exactly one concrete public type must implement T. Zero or several matches throw,
            // and the message names the assembly location.
            if (types.Count == 0)
            {
                throw new InvalidOperationException(
                    string.Format("No suitable candidate type found for type {0} in assembly {1} ({2})",
                        typeof(T), versionSpecific, versionSpecific.Location));
            }
            else if (types.Count > 1)
            {
                throw new InvalidOperationException(
                    string.Format("Cannot choose between multiple possible candidate types found for type {0} in assembly {1} ({2})",
                        typeof(T), versionSpecific, versionSpecific.Location));
            }
            // Needs a public parameterless constructor. If there is none, ctor is null and the
            // Invoke throws NullReferenceException.
            ConstructorInfo ctor = types[0].GetConstructor(new Type[] { });
            return (T)ctor.Invoke(new object[] { });
        }
    }
}
