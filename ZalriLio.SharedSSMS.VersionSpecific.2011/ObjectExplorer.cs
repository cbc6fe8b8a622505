/*
 * Exposes ObjectExplorer2011Plus under the name ObjectExplorer, adding no members of its own.
 */
namespace ZalriLio.SharedSSMS.VersionSpecific
{
    public sealed class ObjectExplorer : ObjectExplorer2011Plus
    {
    }
}
