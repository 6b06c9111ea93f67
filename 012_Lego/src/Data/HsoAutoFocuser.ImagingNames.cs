namespace Lego.Data
{
    public partial class HsoAutoFocuser
    {
        // Name and description the focus task is created with (folder and base name of its images).
        private const string ImagingDirectory = "HsoAutoFocus";
        private const string ImagingBasename = "HsoFocus";
    }
}
