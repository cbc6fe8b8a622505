namespace SqlCodeGuard.Ecosystem
{
    /// <summary>
    /// The extension's command names; each is the WindowManager.DoWork case it runs.
    /// </summary>
    public static class Constants
    {
        public const string Checkcurrent = "switchtorun";
        public const string Tabscript = "switchtooutline";
        public const string Addinonoff = "switchtodependencies";
    }
}
