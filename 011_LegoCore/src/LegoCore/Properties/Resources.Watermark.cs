using System.Drawing;
using System.Globalization;
using System.Resources;

namespace LegoCore.Properties
{
    // The .resx behind Resources.Designer.cs is not in the repo: its only entry, the Watermark
    // image, is served by this resource manager as a blank placeholder bitmap made in code.
    internal partial class Resources
    {
        static Resources()
        {
            resourceMan = new PlaceholderResourceManager();
        }

        private sealed class PlaceholderResourceManager : ResourceManager
        {
            public override object GetObject(string name, CultureInfo culture)
            {
                return name == "Watermark" ? new Bitmap(256, 256) : null;
            }
        }
    }
}
