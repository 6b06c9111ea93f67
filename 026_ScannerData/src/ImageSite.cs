using Dralaren.Acquisition;

namespace Scanner.Data
{
    // Describe the stage location and static offsets for an image to support PInvoke marshalling
    // without copy. 
    public class ImageSite
    {
        private bool _isBlank;
        private FenteRia.PointD_3D _location;

        public ImageSite(FenteRia.PointD_3D p, bool isBlank = false)
        {
            Location = p;
            IsBlank = isBlank;
        }

        // Specify blank image siteswithout real images (with null data pointers), which are scanned 
        // so that underlying firmware state does not change. These images are deleted by the firmware 
        // when they are scanned though they are ignored by the GUI because of the null data pointer.
        public bool IsBlank
        {
            get => _isBlank;
            private set => _isBlank = value;
        }

        public FenteRia.PointD_3D Location
        {
            get => _location;
            private set => _location = value;
        }

        public ImageSite ApplyFocusAndOffsets(double z, FenteRia.SizeD_3D objectiveOffset, FenteRia.SizeD wedgeOffset)
        {
            // The focus replaces Z and then both offsets are added; the blank flag is carried over
            // to the new site.
            return new ImageSite(new FenteRia.PointD_3D(Location.XY, z) + objectiveOffset + wedgeOffset, IsBlank);
        }
    }
}
