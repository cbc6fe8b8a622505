namespace SqlCodeGuard.Addin
{
    /// <summary>
    /// Stands for the shipped build's string encoding: the Issues window names its texts, resource
    /// keys and settings path by number. It decodes nothing, so every text is empty.
    /// </summary>
    internal static class StringTable
    {
        internal static string cd(int id)
        {
            return string.Empty;
        }
    }
}
