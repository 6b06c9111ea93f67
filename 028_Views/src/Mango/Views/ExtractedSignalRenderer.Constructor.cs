namespace Mango.Views
{
    public partial class ExtractedSignalRenderer
    {
        public ExtractedSignalRenderer() : base(128, true) { }
    }
}
