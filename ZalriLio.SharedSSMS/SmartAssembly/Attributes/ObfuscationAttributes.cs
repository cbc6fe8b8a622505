using System;

namespace SmartAssembly.Attributes
{
    // Marker attributes for the build tool, as those beside them; they have no runtime behaviour here.

    // keeps the name of the marked type and its members when obfuscating
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DoNotObfuscateAttribute : Attribute
    {
    }

    // keeps the name of the marked type only
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DoNotObfuscateTypeAttribute : Attribute
    {
    }

    // keeps the marked type when unused code is pruned
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DoNotPruneAttribute : Attribute
    {
    }
}
