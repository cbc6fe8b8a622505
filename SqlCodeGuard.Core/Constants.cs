/*
 * Holds a shared title that the issue dialog uses as its fallback caption.
 */
namespace SqlCodeGuard.Core
{
    public static class Constants
    {
        public const string SQLCODEGUARD_MESSAGEBOX_TITLE = "SQL Code Guard";
    }
}
