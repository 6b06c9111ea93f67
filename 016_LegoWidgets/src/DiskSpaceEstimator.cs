namespace Lego.Widgets;

/// <summary>
/// Shows the data path and the disk space that is still available on it.
/// </summary>
public partial class DiskSpaceEstimator
{
    /// <summary>
    /// Constructor.
    /// </summary>
    public DiskSpaceEstimator()
    {
        // Creates the label and progress bar fields named in the XAML; they are null before this.
        InitializeComponent();
    }
}
