using System.Diagnostics;

namespace SmartAssembly.ReportUsage
{
    /// <summary>
    /// Feature-usage reporting of the build tool (NewQueryWriter reports the query window's child controls).
    /// The build tool is not used here, so a report goes to the trace listeners.
    /// </summary>
    public static class UsageCounter
    {
        public static void ReportUsage(string feature)
        {
            Trace.WriteLine(feature, "Usage");
        }
    }
}
