namespace Lego.Widgets;

/// <summary>
/// Displays the status of the leak sensor in a progress bar.
/// </summary>
public partial class LeakSensorStatus
{
    /// <summary>
    /// Constructor.
    /// </summary>
    public LeakSensorStatus()
    {
        // Creates the text block and progress bar fields named in the XAML; they are null before
        // this.
        InitializeComponent();
    }
}
