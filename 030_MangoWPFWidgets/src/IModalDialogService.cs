using System.Windows;

namespace Mango.WPFWidgets
{
    public interface IImageDialogService
    {
        /// <summary>
        /// imageName must match a name registered through AddBitmap.
        /// </summary>
        MessageBoxResult ShowImageDialogWithYesNo(string imageName, string message, string title, string yesButton = "Yes", string noButton = "No");
        /// <summary>
        /// Unlike the Yes/No variant, the second text parameter is named caption rather than title.
        /// </summary>
        MessageBoxResult ShowImageDialogWithYesNoRetry(string imageName, string message, string caption, string yesButton = "Yes", string noButton = "No");

        void AddBitmap(string name, System.Drawing.Bitmap image);
    }

    public interface IModalDialogService
    {
        /// <summary>
        /// Shows an info message box with only the OK button.
        /// </summary>
        void ShowInfoMessageBoxWithOK(string message, string title);

        /// <summary>
        /// Shows an info message box with the Yes And No buttons
        /// </summary>
        /// <param name="message">The message to display</param>
        /// <param name="title">The title of the Message box</param>
        /// <returns>True for yes, false for no</returns>
        bool ShowInfoMessageBoxWithYesNo(string message, string title);

        /// <summary>
        /// Shows an info message box with the OK and Cancel buttons
        /// </summary>
        /// <param name="message">The message to display</param>
        /// <param name="title">The title of the message box</param>
        /// <returns>True for OK, false for Cancel</returns>
        bool ShowInfoMessageBoxWithOKCancel(string message, string title);

        /// <summary>
        /// Show a warning message box with ok
        /// </summary>
        /// <param name="message">The message to display</param>
        /// <param name="title">The title for the message box</param>
        void ShowWarningMessageBoxWithOK(string message, string title);

        /// <summary>
        /// Show a warning message box with ok and cancel
        /// </summary>
        /// <param name="message">The message to display</param>
        /// <param name="title">The title for the message box</param>
        bool ShowWarningMessageBoxWithOKCancel(string message, string title);

        /// <summary>
        /// Shows an info message box with Yes, No and Cancel and returns the raw result, so callers
        /// must handle all three outcomes and the close button.
        /// </summary>
        MessageBoxResult ShowInfoMessageBoxWithYesNoCancel(string message, string title);
    }
}
