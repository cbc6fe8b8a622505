using System;
using System.Diagnostics;

namespace ZalriLio.SIPFramework.Utils
{
    public static class ExternalBrowserLauncher
    {
        public static bool TryLaunch(string url)
        {
            try
            {
                // Process.Start with a plain url relies on the shell opening it with the default
                // handler; any exception is reported as false rather than thrown.
                Process.Start(url);
                return true;
            }
            catch (Exception)
            {
                // Quite possible failure case as we do not know users machine config
                return false;
            }
        }
    }
}
