/*
 * Works out which SSMS host is running from a loaded workbench assembly. It scans the app domain
 * for the first assembly that has a fixed public key token and one of four names. It then maps
 * that assembly's version to an SsmsVersion, using the file version and the assembly name to split
 * releases that share an assembly version. Every read rescans, because nothing is cached.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using ZalriLio.Shared.Utils;

namespace ZalriLio.SharedSSMS.Util
{
    public class VersionUtils
    {
        /// <summary>
        /// Return version of running SSMS/VSTA host.
        /// </summary>
        public static SsmsVersion RunningSsmsVersion
        {
            get
            {
                Version version = null;
                Assembly workbenchInterfaces = null;
                string assemblyName = null;

                foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                {
                    AssemblyName name = a.GetName();
                    // The token is compared as BitConverter's dash-separated hex text.
                    if (BitConverter.ToString(name.GetPublicKeyToken()) == "89-84-5D-CD-80-80-CC-91")
                    {
                        if (name.Name == "SqlWorkbench.Interfaces" ||
                            name.Name == "Microsoft.SqlServer.Express.SqlWorkbench.Interfaces" ||
                            name.Name == "Microsoft.SqlServer.Express.VSIntegration" ||
                            name.Name == "Microsoft.SqlServer.SqlTools.VSIntegration")
                        {
                            version = name.Version;
                            workbenchInterfaces = a;
                            assemblyName = name.Name;
                            // Stops at the first match, so if several listed names are loaded, the
                            // GetAssemblies order decides which one is used.
                            break;
                        }
                    }
                }

                // If nothing matched, the property throws instead of falling back to a default.
                if (version == null)
                {
                    throw new ApplicationException("Could not find loaded version of SqlWorkbench.Interfaces");
                }

                FileVersionInfo fviWorkbenchInterfaces = FileVersionInfo.GetVersionInfo(workbenchInterfaces.Location);

                if (version == new Version(9, 0, 242, 0))
                {
                    if (fviWorkbenchInterfaces.FileBuildPart < 3000)
                    {
                        if (assemblyName == "Microsoft.SqlServer.Express.VSIntegration"
                            || assemblyName == "Microsoft.SqlServer.Express.SqlWorkbench.Interfaces")
                        {
                            return SsmsVersion.Ssms2005expresssp1;
                        }
                        else
                        {
                            return SsmsVersion.Ssms2005rtm;
                        }
                    }

                    if (assemblyName == "Microsoft.SqlServer.Express.VSIntegration"
                         || assemblyName == "Microsoft.SqlServer.Express.SqlWorkbench.Interfaces")
                    {
                        return SsmsVersion.Ssms2005express;
                    }
                    return SsmsVersion.Ssms2005sp2;
                }
                else if (version == new Version(10, 0, 0, 0))
                {
                    if (fviWorkbenchInterfaces.FileMinorPart < 50)
                    {
                        return SsmsVersion.Ssms2008;
                    }
                    return SsmsVersion.Ssms2008r2;
                }
                else if (version == new Version(11, 0, 0, 0))
                {
                    return SsmsVersion.Ssms2011;
                }
                else if (version == new Version(12, 0, 0, 0))
                {
                    return SsmsVersion.Ssms2014;
                }
                else
                {
                    throw new ApplicationException(string.Format("Encountered unknown SSMS version {0}", version));
                }
            }
        }
    }
}
