/*
 * Supplies a single factory instance whose map gives an assembly name for each SsmsVersion value.
 * It overrides the assembly lookup so the load request also carries the executing assembly's
 * version. The first read of VersionSpecificAssembly detects the running SSMS, checks the map,
 * loads the assembly and caches it in the base class field, and later Create calls reuse that
 * assembly.
 */
using System.Collections.Generic;

namespace ZalriLio.SharedSSMS.Util
{
    /// <summary>
    /// Class for manufacturing version-specific Shared SSMS objects.
    /// Note that you wouldn't ever use this in SSMS Addins, as Sql Prompt
    /// has its own implementation. Only useful when writing tests that
    /// require SharedSSMS
    /// </summary>
    internal class SharedSsmsObjectFactory : VersionSpecificObjectFactory
    {
        /// <summary>
        /// Built once when the class is first used; the private constructor keeps this the only
        /// instance.
        /// </summary>
        internal static readonly SharedSsmsObjectFactory Instance = new SharedSsmsObjectFactory();

        private SharedSsmsObjectFactory() : base(
            new Dictionary<SsmsVersion,string>
                {
                    {SsmsVersion.Ssms2005rtm, "ZalriLio.SharedSSMS.VersionSpecific.2005rtm"},
                    {SsmsVersion.Ssms2005sp2, "ZalriLio.SharedSSMS.VersionSpecific.2005sp2"},
                    {SsmsVersion.Ssms2008, "ZalriLio.SharedSSMS.VersionSpecific.2008"},
                    {SsmsVersion.Ssms2008r2, "ZalriLio.SharedSSMS.VersionSpecific.2008r2"},
                    {SsmsVersion.Ssms2005express, "ZalriLio.SharedSSMS.VersionSpecific.2005express"},
                    {SsmsVersion.Ssms2005expresssp1, "ZalriLio.SharedSSMS.VersionSpecific.2005expresssp1"},
                    {SsmsVersion.Ssms2011, "ZalriLio.SharedSSMS.VersionSpecific.2011"},
                    {SsmsVersion.Ssms2014, "ZalriLio.SharedSSMS.VersionSpecific.2014"}
                }) {}
        protected override System.Reflection.Assembly VersionSpecificAssembly
        {
            get
            {
                // Still null until a load succeeds; a throw below leaves it null, so the next read
                // tries again.
                if (m_VersionSpecificAssembly == null)
                {
                    SsmsVersion version = VersionUtils.RunningSsmsVersion;
                    if (!m_VersionSpecificAssemblies.ContainsKey(version))
                    {
                        // A version missing from the map fails here, before any load is attempted.
                        throw new System.ApplicationException(string.Format("No assembly provided for SSMS version {0}", version));
                    }

                    // For example, Ssms2008 yields "ZalriLio.SharedSSMS.VersionSpecific.2008,
                    // Version=" followed by the executing assembly's version.
                    m_VersionSpecificAssembly = System.Reflection.Assembly.Load(m_VersionSpecificAssemblies[version] + ", Version=" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version);
                }

                return m_VersionSpecificAssembly;
            }
        }
    }
}
