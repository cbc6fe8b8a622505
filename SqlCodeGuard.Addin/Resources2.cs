[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
internal sealed partial class Resources2
{

    /// <summary>
    /// Static, so every use of the class shares one resource manager.
    /// </summary>
    private static global::System.Resources.ResourceManager resourceMan;

    private static global::System.Globalization.CultureInfo resourceCulture;

    /// <summary>
    /// Internal, so only this assembly can create an instance.
    /// </summary>
    internal Resources2()
    {
    }
}
