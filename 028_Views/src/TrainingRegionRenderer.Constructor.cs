sealed partial class TrainingRegionRenderer
{
    public TrainingRegionRenderer() : base(128, true) { }
}
