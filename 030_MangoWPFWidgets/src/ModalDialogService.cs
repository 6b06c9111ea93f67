using System.Linq;
using System.Windows;

namespace Mango.WPFWidgets
{
    /// <summary>
    /// Shows standard message boxes on the UI thread, owned by the main window or by its first
    /// owned window when that window is modal.
    /// </summary>
    public class ModalDialogService : IModalDialogService
    {
        public void ShowInfoMessageBoxWithOK(string message, string title)
        {
            this.ShowMessageBox(message, title, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        public bool ShowInfoMessageBoxWithYesNo(string message, string title)
        {
            return this.ShowMessageBox(message, title, MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes;
        }

        public bool ShowInfoMessageBoxWithOKCancel(string message, string title)
        {
            return this.ShowMessageBox(message, title, MessageBoxButton.OKCancel, MessageBoxImage.Information) == MessageBoxResult.OK;
        }

        public bool ShowWarningMessageBoxWithOKCancel(string message, string title)
        {
            // Unlike the info variant, any result other than Cancel counts as confirmation,
            // including closing the box.
            return this.ShowMessageBox(message, title, MessageBoxButton.OKCancel, MessageBoxImage.Warning) != MessageBoxResult.Cancel;
        }

        public void ShowWarningMessageBoxWithOK(string message, string title)
        {
            this.ShowMessageBox(message, title, MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        public MessageBoxResult ShowInfoMessageBoxWithYesNoCancel(string message, string title)
        {
            return this.ShowMessageBox(message, title, MessageBoxButton.YesNoCancel, MessageBoxImage.Information);
        }

        /// <summary>
        /// Can be called from any thread; Invoke blocks the caller until the box is closed, so the
        /// result is ready on return.
        /// </summary>
        private MessageBoxResult ShowMessageBox(string message, string title, MessageBoxButton button, MessageBoxImage image)
        {
            MessageBoxResult ret = MessageBoxResult.None;
            Application.Current.Dispatcher.Invoke(() =>
            {
                var app = Application.Current.MainWindow;
                // Only the first owned window is checked; a modal dialog owned by another owned
                // window is not found.
                var owner = app.OwnedWindows.Cast<Window>().FirstOrDefault();
                var w = (owner != null && IsModal(owner)) ? owner : app;
                ret = MessageBox.Show(w, message, title, button, image);
            }, System.Windows.Threading.DispatcherPriority.Normal);
            return ret;
        }

        private static bool IsModal(Window window)
        {
            // Reads a private WPF field by reflection. If the framework renames it, fi is null and
            // GetValue throws.
            var fi = typeof(Window).GetField("_showingAsDialog", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            return (bool)fi.GetValue(window);
        }
    }
}
