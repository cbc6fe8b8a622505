/*
 * Looks up a named resource and returns it as a string, or null when it is missing or is not a
 * string.
 */
using SqlCodeGuard.Ecosystem;

namespace SqlCodeGuard.Ecosystem
{
    public static class ResHelper
    {
        public static string GetString(string stringname)
        {
            return global::Resources2.ResourceManager.GetObject(stringname) as string;
        }
    }
}
