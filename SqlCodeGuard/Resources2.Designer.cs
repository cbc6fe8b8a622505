[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0"), global::System.Diagnostics.DebuggerNonUserCodeAttribute(), global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
internal class Resources2
{
    private static global::System.Resources.ResourceManager resourceMan;
    private static global::System.Globalization.CultureInfo resourceCulture;

    internal Resources2()
    {
    }

    internal static global::System.Resources.ResourceManager ResourceManager
    {
        get
        {
            if (object.ReferenceEquals(resourceMan, null))
            {
                global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SqlCodeGuard.Ecosystem.Properties.Resources", typeof(Resources2).Assembly);
                resourceMan = temp;
            }
            return resourceMan;
        }
    }

    internal static global::System.Globalization.CultureInfo Culture
    {
        get { return resourceCulture; }
        set { resourceCulture = value; }
    }

    internal static global::System.Drawing.Bitmap KeyCheck
    {
        get
        {
            object obj = ResourceManager.GetObject("KeyCheck", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }
    }

    internal static global::System.Drawing.Bitmap KeyFix
    {
        get
        {
            object obj = ResourceManager.GetObject("KeyFix", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }
    }

    internal static global::System.Drawing.Bitmap Disabled
    {
        get
        {
            object obj = ResourceManager.GetObject("Disabled", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }
    }
}
