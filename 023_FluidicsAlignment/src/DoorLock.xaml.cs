using System.Windows;
using System.Windows.Controls;

namespace Fluidics.Alignment
{
    /// <summary>
    /// Interaction logic for DoorLock.xaml
    /// </summary>
    public partial class DoorLock : UserControl
    {
        /// <summary>
        /// The view binds to a DoorLockVM that is set as its DataContext from outside.
        /// </summary>
        public DoorLock()
        {
            InitializeComponent();
        }
    }
}
