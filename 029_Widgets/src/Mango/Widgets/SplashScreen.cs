using System.Drawing;
using System.Windows.Forms;

namespace Mango.Widgets
{
	/// <summary>
	/// A borderless window the size of the given picture, centred on the screen, shown while a
	/// program starts; close or dispose it when start-up is done.
	/// </summary>
	public class SplashScreen : Form
	{
		private readonly PictureBox pictureBox;

		/// <param name="image">The picture the window shows; the window takes its size.</param>
		/// <param name="topMost">True keeps the window above all others, false lets other windows (such as start-up messages) come in front.</param>
		public SplashScreen(Image image, bool topMost)
		{
			pictureBox = new PictureBox
			{
				Image = image,
				SizeMode = PictureBoxSizeMode.Normal,
				Dock = DockStyle.Fill,
			};
			Controls.Add(pictureBox);

			FormBorderStyle = FormBorderStyle.None;
			StartPosition = FormStartPosition.CenterScreen;
			ControlBox = false;
			TopMost = topMost;
			ClientSize = image.Size;
		}

		/// <summary>The picture shown.</summary>
		public Image Image
		{
			get { return pictureBox.Image; }
		}
	}
}
