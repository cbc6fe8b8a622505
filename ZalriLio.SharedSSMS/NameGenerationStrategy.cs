namespace ZalriLio.SharedSSMS
{
    /// <summary>
    /// The author of the addin wants to persue a particular name
    /// generation strategy. The SS ConnMgr has the control anyway -
    /// what we do here is to change the name it generates.
    /// Tells the connection manager how the generated window name is altered.
    /// </summary>
    public enum NameGenerationStrategy
    {
        SuppressSsms,
        DeferToSsms,
        Provided
    }
}
