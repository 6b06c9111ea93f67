/*
 * Paints a snapshot's colocalization mask as a one-color overlay, using the numerator mask color
 * from the shared view settings at the renderer's alpha. Nothing is drawn when the renderer is
 * hidden, when the data is not a SnapshotVan, when the snapshot has no colocalization contents, or
 * when the numerator parameters are not visible. Only a version number is saved; visibility and
 * alpha are not written.
 */
using System;
using System.Drawing;
using Mango.Serialization;
using Mango.Data;
using Cyvirel.ImageMath;


namespace Mango.Views
{
    [MangoSerialization(SerializeAs = "ColorRenderer")]
    public class ColocRenderer : RegionRendererBase, IOverlayRenderer<FieldVan>, IAlphaVisible, IMangoSerializable, IRenderer, IDisposable, IShowIdNumbers, IHaveCache
    {
        #region "Constructors"

        public ColocRenderer()
            : base()
        {
            // Fully opaque and visible by default, unlike the class map overlay.
            Alpha = 255;
            Visible = true;
        }

        public ColocRenderer(Boolean visible)
            : this()
        {
            Visible = visible;
        }


        #endregion

        #region "Public Methods"
        public void DrawTo(Graphics g, Rectangle dest, Rectangle src, FieldVan van, ImageViewTypeSettings settings)
        {
            if (!Visible)
            {
                return;
            }
            SnapshotVan snapshotVan = van as SnapshotVan;
            if (snapshotVan == null)
            {
                return;
            }
            ColocCartContents colocContents = snapshotVan.GetColocContents();
            if (colocContents == null)
            {
                return;
            }
            // Whether the mask is drawn depends on the shared numerator parameters as well as this
            // renderer's own Visible flag.
            ThresholdMaskParameters numeratorParameters = settings.SharedSettings.ColocNumeratorParameters;
            if (numeratorParameters.Visible)
            {
                // The renderer's alpha replaces the mask color's own alpha.
                Color renderMaskColor = System.Drawing.Color.FromArgb(this.Alpha, numeratorParameters.MaskColor);
                RenderHelper.RenderOneColorBitmap(g, colocContents.ColocMask, renderMaskColor, dest, src);
            }
        }
        #endregion

        #region IRenderer Members

        public void Dispose()
        {
        }

        #endregion
        #region IMangoSerializable Members

        public override void Serialize(Serializer ser)
        {
            ser.Serialize(1, "Version");
        }

        public override void Deserialize(Serializer ser)
        {
            Int32 ver = ser.Deserialize<Int32>("Version");
            // Only the version is read, and any value other than 1 throws.
            if (ver != 1)
            {
                throw new ArgumentOutOfRangeException("Version", String.Format(Mango.Properties.Resources.VersionHigherErrorFormat, ver));
            }
        }

        #endregion
    }
}
