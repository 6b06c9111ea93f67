using System.Windows;
using System.Windows.Controls;

namespace Mango.WPFWidgets
{
    /// <summary>
    /// Interaction logic for ImageDialog.xaml
    /// </summary>
    public partial class ImageDialog : Window
    {
        /// <summary>
        /// The result defaults to None, so closing the window without a button also reads as None,
        /// the same as Retry.
        /// </summary>
        public ImageDialog(string message, string caption, Image image, string yesName = "Yes", string noName = "No", bool showRetry = false)
        {
            this.InitializeComponent();

            // The XAML binds directly to this window's own properties.
            this.DataContext = this;

            // These properties have no change notification, so they must be set here, before the
            // dialog is shown, for the bindings to pick them up.
            this.MessageText = message;
            this.CaptionText = caption;
            this.DisplayImage = image;

            this.SetYesButtonName(yesName);
            this.SetNoButtonName(noName);

            this.ShowRetry = showRetry;
        }

        public string MessageText { get; private set; }
        public string CaptionText { get; private set; }
        public Image DisplayImage { get; private set; }
        public MessageBoxResult Result { get; private set; }
        private void SetResult(MessageBoxResult value)
        {
            this.Result = value;
        }

        public bool ShowRetry { get; private set; }

        public string YesButtonName { get; private set; }
        private void SetYesButtonName(string value)
        {
            this.YesButtonName = value;
        }

        public string NoButtonName { get; private set; }
        private void SetNoButtonName(string value)
        {
            this.NoButtonName = value;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.SetResult(MessageBoxResult.Yes);
            this.Close();
        }

        /// <summary>
        /// The Retry button reports None, because MessageBoxResult has no retry value; callers must
        /// treat None as retry.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            this.SetResult(MessageBoxResult.None);
            this.Close();
        }

        private void NoButton_Click(object sender, RoutedEventArgs e)
        {
            this.SetResult(MessageBoxResult.No);
            this.Close();
        }
    }
}
