/*
 * Exposes MenuManager2011Plus under the name MenuManager, adding no members of its own.
 */
namespace ZalriLio.SharedSSMS.VersionSpecific
{
    public sealed class MenuManager : MenuManager2011Plus
    {
    }
}
