using System.IO;
using System.Windows.Forms;
using Mango.Data;

namespace Mango.Views
{
    public class StreamView : ImageView
    {
        private FieldVanChangeType m_streamChange = new FieldVanChangeType(FieldVanChangeType.dvct_CubeChanged);

        public StreamView()
            : base()
        {
        }

        public override bool InstallViewType()
        {
            bool result = base.InstallViewType();
            // Frames are pushed in through UpdateImage, so this view detaches from the builder's
            // change events after the base install.
            this.ActiveBuilder.DisconnectFromFieldVanChangedEvents();
            return result;
        }

        public void UpdateImage(FieldVan van)
        {
            // A rebuild is needed when no bitmap exists yet or a frame with image data has a new
            // size; a frame without image data never forces one.
            if (this.m_bitmap == null || (van.HasImageData && this.m_bitmap.Size != van.Size))
                this.SetBitmapAndSpaceToMatch(van);
            else
            {
                // Same-size frames reuse the bitmap; the frame was written into the same cube, so
                // the renderer is told the cube changed (dropping its cached scaling) before redrawing.
                this.ActiveImageSettings.PictureRenderer.OnEntryChanged(van, this.m_streamChange);
                Draw();
            }
        }
    }

}
