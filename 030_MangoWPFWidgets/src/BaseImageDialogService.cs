namespace Mango.WPFWidgets
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Windows;

	using FenteRia;

	using Image = System.Windows.Controls.Image;
	/// <summary>
	/// A base dialog service that implements the <see cref="IImageDialogService"/> interface.
	/// </summary>
	public class BaseImageDialogService : ModalDialogService, IImageDialogService, IDisposable
	{
	    /// <summary>
	    /// String to set the yesButton parameter to in order to have a 'Yes' choice
	    /// </summary>
	    public const string YES = "Yes";

	    /// <summary>
	    /// String to set the noButton parameter to in order to have a 'No' choice
	    /// </summary>
	    public const string NO = "No";

	    /// <summary>
	    /// Owns the bitmaps added through AddBitmap: Dispose disposes every one of them, so callers
	    /// must not dispose or reuse them afterwards.
	    /// </summary>
	    private readonly Dictionary<string, Bitmap> _images = new Dictionary<string, Bitmap>();

	    /// <summary>
	    /// Looks up a bitmap previously added with <see cref="AddBitmap"/> and wraps it in an image control
	    /// </summary>
	    /// <param name="name">name the bitmap was added with</param>
	    /// <returns>Image control showing the bitmap</returns>
		public Image GetImageToDisplay(string name)
		{
			Image image = new Image();

			// An unknown name is logged and raised as ArgumentException instead of showing an
			// empty image.
			if (!this._images.TryGetValue(name, out Bitmap result))
			{
				string errStr = A.Strings.STR_EN_01441 + name;
				Log.TraceError(errStr);
				throw new ArgumentException(errStr);
			}
			// A new BitmapSource is built on every call, so one stored bitmap can back several
			// dialogs.
			image.Source = BitmapHelpers.ConvertBitmapToBitmapSource(result);
			return image;
		}

	    /// <summary>
	    /// Add a bitmap to the dialog service so it is ready when dialog is needed
	    /// </summary>
	    /// <param name="name">name of Bitmap to add to dialog service</param>
	    /// <param name="image">image to be show by dialog service when needed</param>
	    public void AddBitmap(string name, Bitmap image)
		{
			// Dictionary.Add throws on a duplicate name, so each name can be added only once until
			// Dispose clears the store.
			this._images.Add(name, image);
		}

	    /// <inheritdoc />
	    public void Dispose()
		{
			// Each bitmap is disposed before the store is cleared, after which the service can be
			// filled again.
			foreach (var map in this._images)
			{
				map.Value.Dispose();
			}
			this._images.Clear();
		}

	    /// <summary>
	    /// Shows dialog with image and yes no captions
	    /// </summary>
	    /// <param name="imageName">key to look for image</param>
	    /// <param name="message">text to be shown on dialog window</param>
	    /// <param name="caption">caption of the dialog window</param>
	    /// <param name="yesButton">text of 'Yes' button -> returns <see cref="MessageBoxResult.Yes"/></param>
	    /// <param name="noButton">text of 'No' button -> returns <see cref="MessageBoxResult.No"/></param>
	    /// <returns>
	    /// <see cref="MessageBoxResult.Yes"/> or <see cref="MessageBoxResult.No"/>
	    /// </returns>
		public MessageBoxResult ShowImageDialogWithYesNo(string imageName, string message, string caption, string yesButton = YES, string noButton = NO)
		{

			// The final false leaves the retry option off; ShowImageDialogWithYesNoRetry passes
			// true.
			var dlg = new ImageDialog(message, caption, this.GetImageToDisplay(imageName), yesButton, noButton, false);
		    dlg.ShowDialog();
		    return dlg.Result;
		}

	    /// <summary>
	    /// Shows dialog with image and yes no captions, with the retry option enabled
	    /// </summary>
	    /// <param name="imageName">key to look for image</param>
	    /// <param name="message">text to be shown on dialog window</param>
	    /// <param name="caption">caption of the dialog window</param>
	    /// <param name="yesButton">text of 'Yes' button -> returns <see cref="MessageBoxResult.Yes"/></param>
	    /// <param name="noButton">text of 'No' button -> returns <see cref="MessageBoxResult.No"/></param>
	    /// <returns>
	    /// The result chosen in the dialog
	    /// </returns>
		public MessageBoxResult ShowImageDialogWithYesNoRetry(string imageName, string message, string caption, string yesButton = YES, string noButton = NO)
		{
			var dlg = new ImageDialog(message, caption, this.GetImageToDisplay(imageName), yesButton, noButton, true);
			dlg.ShowDialog();
			return dlg.Result;
		}
	}
}
