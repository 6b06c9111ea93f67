using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// The folder tree's image list, one image per index ShellItem hands out: 0 desktop, 1 computer,
/// 2 network, 3 folder, 4 entire network, 5 Windows network. The images are blank placeholders
/// made in code (the project ships no image files).
/// </summary>
internal static class ImageListManager
{
    private const int ImageCount = 6;
    private static ImageList s_ImageList;

    public static ImageList GetImageList()
    {
        if (s_ImageList == null)
        {
            var list = new ImageList { ColorDepth = ColorDepth.Depth32Bit, ImageSize = new Size(16, 16) };
            for (int i = 0; i < ImageCount; i++)
            {
                list.Images.Add(new Bitmap(16, 16));
            }
            s_ImageList = list;
        }
        return s_ImageList;
    }
}
