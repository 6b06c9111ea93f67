/*
 * Sets up the main window: a title with the application version, the view model as DataContext, a
 * busy overlay whose show command is published through GlobalCommands, and first navigation to the
 * home editor. While the overlay is busy, key presses are swallowed, and closing is cancelled when
 * the view model reports it cannot close.
 */
using Prinera.Fluidics;
using FenteRia;
using Lego.Widgets;
using Mango.WPFWidgets;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace Fluidics.Alignment
{
    public partial class MainWindow : Window
    {
        MainWindowViewModel viewModel;

        public MainWindow()
        {
            InitializeComponent();
            string assemblyVersion = AssemblyUtil.FormattedVersion(AssemblyUtil.ApplicationVersion());
            Title = "Alignment Mode" + " : " + assemblyVersion;

            Closing += MainWindow_Closing;
            PreviewKeyDown += OnPreviewKeyDown;
            viewModel = new MainWindowViewModel();
            DataContext = viewModel;

            viewModel.BusyOverlayViewModel = new BusyOverlayViewModel(500);
            // Set before the first navigation, so the global busy command already exists when the
            // home editor opens.
            GlobalCommands.ShowBusyCommand = viewModel.BusyOverlayViewModel.ShowBusyCommand;
            GlobalCommands.GoToEditor(EditorType.Home);
    
        }

        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Marking the tunnelling preview event handled keeps key presses from reaching
            // controls under the overlay.
            if ((this.DataContext as MainWindowViewModel).BusyOverlayViewModel.IsBusy)
                e.Handled = true;
        }

        /// <summary>
        /// Returns to the home screen, which every screen without its own way back needs.
        /// </summary>
        private void OnHomeClick(object sender, RoutedEventArgs e)
        {
            GlobalCommands.GoToEditor(EditorType.Home);
        }

        public void Shutdown()
        {
            // Hides the current editor, which lets it run its own PrepareToHide steps.
            viewModel.HideCurrentControl();
        }

        void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            if (!(this.DataContext as MainWindowViewModel).CheckCanClose())
                e.Cancel = true;
        }
    }
}
