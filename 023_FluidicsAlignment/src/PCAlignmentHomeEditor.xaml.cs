namespace Fluidics.Alignment;

using System.Windows.Controls;
using Cyvirel.NetCoTo.AlignmentAppCore;
using FenteRia;
using Lego.Util;
using Lego.Widgets;

/// <summary>
///     Interaction logic for PCAlignmentHomeEditor.xaml.
/// </summary>
public partial class PCAlignmentHomeEditor : EditorControl
{
    #region Construction

    /// <summary>
    ///     Initializes a new instance of the
    ///     <see cref="PCAlignmentHomeEditor" /> class.
    /// </summary>
    public PCAlignmentHomeEditor()
    {
        // Must run first so the named XAML elements exist before any other setup uses them.
        this.InitializeComponent();
    }

    #endregion
}
