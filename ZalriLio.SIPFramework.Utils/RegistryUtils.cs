/*
 * Builds registry locations from fixed constants, with no state or call order: plugin entries sit
 * in a subkey under the base key, while the log level is a named value on the base key itself.
 */
namespace ZalriLio.SIPFramework.Utils
{
    public static class RegistryUtils
    {
        private const string c_BaseRegistryPath = @"Software\ZalriLio\SIPFramework\";
        private const string c_PluginsRegistrySubPath = "Plugins";
        private const string c_LogLevelString = "LogLevel";

        public static string PluginsRegistryPath
        {
            // Yields "Software\ZalriLio\SIPFramework\Plugins"; the base path's trailing backslash
            // supplies the separator.
            get { return string.Format(@"{0}{1}", c_BaseRegistryPath, c_PluginsRegistrySubPath);}
        }

        public static string LogLevelRegistryPath
        {
            get
            {
                // Returned unchanged, trailing backslash included, so this key is the parent of
                // the plugins key.
                return c_BaseRegistryPath;
            }
        }
        
        public static string LogLevelStringName
        {
            get
            {
                return c_LogLevelString;
            }
        }
    }
}
