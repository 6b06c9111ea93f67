internal sealed partial class SpectralRegionRenderer
{
    public SpectralRegionRenderer() : base(128, false) { }
}
