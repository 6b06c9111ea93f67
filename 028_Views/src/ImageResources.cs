/// <summary>
/// Gives static access to two bitmaps stored in the assembly's "ViewsLibrary.Resources" resource
/// set. GetResourceManager creates the ResourceManager on its first call and returns the same
/// instance afterwards. SetCulture stores a culture that both bitmap getters pass to GetObject, so
/// it controls which localized resource is returned. While that culture is null, the resource
/// manager falls back to the current UI culture. Each getter casts the looked-up object to Bitmap:
/// a missing resource yields null, and a resource of another type throws InvalidCastException.
/// </summary>
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
internal sealed class ImageResources
{
    private static global::System.Resources.ResourceManager resourceMan;
    private static global::System.Globalization.CultureInfo resourceCulture;

    [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
    internal static global::System.Resources.ResourceManager GetResourceManager()
    {
        if (object.ReferenceEquals((object)ImageResources.resourceMan, (object)null))
            ImageResources.resourceMan = new global::System.Resources.ResourceManager("ViewsLibrary.Resources", typeof(ImageResources).Assembly);
        return ImageResources.resourceMan;
    }

    [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
    internal static global::System.Globalization.CultureInfo GetCulture()
    {
        return ImageResources.resourceCulture;
    }

    [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
    internal static void SetCulture(global::System.Globalization.CultureInfo culture)
    {
        ImageResources.resourceCulture = culture;
    }

    internal static global::System.Drawing.Bitmap GetPrimaryBitmap()
    {
        return (global::System.Drawing.Bitmap)ImageResources.GetResourceManager().GetObject("PresentationViewsLibrary", ImageResources.resourceCulture);
    }

    internal static global::System.Drawing.Bitmap GetSecondaryBitmap()
    {
        return (global::System.Drawing.Bitmap)ImageResources.GetResourceManager().GetObject("ComponentViewsLibrary", ImageResources.resourceCulture);
    }
}
