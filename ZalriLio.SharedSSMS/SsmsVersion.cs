namespace ZalriLio.SharedSSMS
{
    /// <summary>
    /// Mapping directly to VersionSpecific assemblies, so that we can
    /// pick the correct one.
    /// If you add to this list, update SharedSsmsObjectFactory's list accordingly.
    /// Each value is a key in the factory's map to an assembly name. A value left out of that
    /// map throws when it is resolved.
    /// </summary>
    public enum SsmsVersion
    {
        Ssms2005rtm,
        Ssms2005sp2,
        Ssms2008,
        Ssms2008r2,
        Ssms2005express,
        Ssms2005expresssp1,
        Ssms2011,
        Ssms2014
    }
}
