using Cyvirel.ImageMath;
using Mango.Serialization;
using System;
using System.Drawing;
using System.Linq;

namespace Mango.Views
{
    /// <summary>
    /// Renders the extracted signal.
    /// </summary>
    [MangoSerialization(SerializeAs = "ExtractedSignalRenderer")]
    public partial class ExtractedSignalRenderer : RegionRendererBase, IOverlayRenderer<Data.FieldVan>, IAlphaVisible, IHaveCache
    {
        public ExtractedSignalRenderer( bool visible )
            : this()
        {
            Visible = visible;
        }

        #region IDisposable IMPLEMENTATION
        /// <summary>
        /// Disposes the renderer.
        /// </summary>
        public void Dispose()
        {
            
        }
        #endregion

        #region PUBLIC METHODS
        /// <summary>
        /// Draws the stuff.
        /// </summary>
        /// <param name="g">The canvas.</param>
        /// <param name="dest">The place that we are drawing.</param>
        /// <param name="van">The data we want to draw.</param>
        /// <param name="settings"> settings that form basis for the view.</param>
        public  void DrawTo(Graphics g, Rectangle dest, Rectangle src, Mango.Data.FieldVan van, ImageViewTypeSettings settings)
        {
            // Nothing is drawn unless the van exists, the renderer is visible, an extracted stain
            // exists and there is at least one component.
            if (van == null || !Visible) return;
            
            // The cast assumes the field van is a SnapshotVan; any other van type throws here.
            if (((Mango.Data.SnapshotVan)van).GetExtractedStain() == null) return; // nothing to do
            if (van.GetComponentCount() == 0) return; // nothing to do again.

            // The image should have the same number of signal images.
            Data.IComponentImage signal = van.GetComponents().First();
            // Only the first component image is drawn, and it is shown in blue.
            float[,] img = signal.Image;
            byte[,] imgTemp = new byte[img.GetLength(0), img.GetLength(1)];
            // Each value is scaled against the image maximum, so the brightest pixel maps to 255.
            // With a maximum of 8, a value of 2 becomes 63.75 and is stored as 63.
            float max = img.Cast<float>().Max();
            for (int i = 0; i < imgTemp.GetLength(0); i++ )
            {
                for (int j = 0; j < imgTemp.GetLength(1); j++)
                {
                    imgTemp[i, j] = ClipByte(255.0F * img[i, j] / max);
                }
            }
            RenderHelper.RenderBitmapWithAlphaArray(g, System.Drawing.Color.Blue, dest, src, imgTemp);
        }
        #endregion

        #region PRIVATE METHODS
        /// <summary>
        /// Clips a value to the [0,255] range.
        /// </summary>
        /// <param name="a">The value to clip.</param>
        /// <returns>Returns the clipped value.</returns>
        private byte ClipByte(float a)
        {
            // Values below 0 are set to 0 and values above 255 to 255; anything in between is
            // truncated toward zero.
            if (a < 0) return 0;
            if (a > 255) return 255;
            return (byte)a;
        }
        #endregion

        #region Serialization
        /// <summary>
        /// Serializes this instance.
        /// </summary>
        /// <param name="ser">The serializer.</param>
        public override void Serialize(Serializer ser)
        {
            
        }

        /// <summary>
        /// Deserializes an instance into this object.
        /// </summary>
        /// <param name="ser">The serializer.</param>
        public override void Deserialize(Serializer ser)
        {
            
        }
        #endregion
    }
}
