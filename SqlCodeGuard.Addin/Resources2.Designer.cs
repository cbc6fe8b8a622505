/// <summary>
/// The add-in's tool-bar images (blank placeholders in Resources2.resx: the art is missing).
/// </summary>
internal sealed partial class Resources2
{
    internal static global::System.Resources.ResourceManager ResourceManager
    {
        get
        {
            if (resourceMan == null)
            {
                resourceMan = new global::System.Resources.ResourceManager("Resources2", typeof(Resources2).Assembly);
            }
            return resourceMan;
        }
    }

    /// <summary>
    /// The Issues window's Analyze button.
    /// </summary>
    internal static global::System.Drawing.Image GetAnalyzeImage()
    {
        return (global::System.Drawing.Image)ResourceManager.GetObject("Analyze", resourceCulture);
    }

    /// <summary>
    /// The Dependencies window's Analyze-all button.
    /// </summary>
    internal static global::System.Drawing.Image GetAnalyzeAllImage()
    {
        return (global::System.Drawing.Image)ResourceManager.GetObject("AnalyzeAll", resourceCulture);
    }

    /// <summary>
    /// The Code Outline's Refresh button.
    /// </summary>
    internal static global::System.Drawing.Image GetRefreshImage()
    {
        return (global::System.Drawing.Image)ResourceManager.GetObject("Refresh", resourceCulture);
    }
}
