[global::System.CodeDom.Compiler.GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
[global::System.Diagnostics.DebuggerNonUserCode]
internal sealed class ResourceImages
{
    private static global::System.Resources.ResourceManager resourceMan;
    private static global::System.Globalization.CultureInfo resourceCulture;
    internal static global::System.Resources.ResourceManager GetResourceManager()
    {
        if (ResourceImages.resourceMan == null)
            ResourceImages.resourceMan = new global::System.Resources.ResourceManager(StringLookup.ci(-1473636484), typeof(ResourceImages).Assembly);
        return ResourceImages.resourceMan;
    }

    internal static global::System.Globalization.CultureInfo GetResourceCulture() { return ResourceImages.resourceCulture; }

    internal static void SetResourceCulture(global::System.Globalization.CultureInfo culture) => ResourceImages.resourceCulture = culture;

    internal static global::System.Drawing.Bitmap GetBitmapPrimary() =>
        (global::System.Drawing.Bitmap) ResourceImages.GetResourceManager().GetObject(StringLookup.ci(-1473636493), ResourceImages.resourceCulture);

    internal static global::System.Drawing.Icon GetIconFirst() =>
        (global::System.Drawing.Icon) ResourceImages.GetResourceManager().GetObject(StringLookup.ci(-1473634897), ResourceImages.resourceCulture);

    internal static global::System.Drawing.Icon GetIconSecond() =>
        (global::System.Drawing.Icon) ResourceImages.GetResourceManager().GetObject(StringLookup.ci(-1473636510), ResourceImages.resourceCulture);

    internal static global::System.Drawing.Icon GetIconThird() =>
        (global::System.Drawing.Icon) ResourceImages.GetResourceManager().GetObject(StringLookup.ci(-1473636530), ResourceImages.resourceCulture);

    internal static global::System.Drawing.Icon GetIconFourth() =>
        (global::System.Drawing.Icon) ResourceImages.GetResourceManager().GetObject(StringLookup.ci(-1473636541), ResourceImages.resourceCulture);

    internal static global::System.Drawing.Icon GetIconFifth() =>
        (global::System.Drawing.Icon) ResourceImages.GetResourceManager().GetObject(StringLookup.ci(-1473636560), ResourceImages.resourceCulture);

    internal static global::System.Drawing.Icon GetIconSixth() =>
        (global::System.Drawing.Icon) ResourceImages.GetResourceManager().GetObject(StringLookup.ci(-1473636582), ResourceImages.resourceCulture);

    internal static global::System.Drawing.Icon GetIconSeventh() =>
        (global::System.Drawing.Icon) ResourceImages.GetResourceManager().GetObject(StringLookup.ci(-1473636595), ResourceImages.resourceCulture);

    internal static global::System.Drawing.Icon GetIconEighth() =>
        (global::System.Drawing.Icon) ResourceImages.GetResourceManager().GetObject(StringLookup.ci(-1473636607), ResourceImages.resourceCulture);

    internal static global::System.Drawing.Bitmap GetBitmapSecondary() =>
        (global::System.Drawing.Bitmap) ResourceImages.GetResourceManager().GetObject(StringLookup.ci(-1473636369), ResourceImages.resourceCulture);
}
