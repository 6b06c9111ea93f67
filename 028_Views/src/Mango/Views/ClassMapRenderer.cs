/*
 * Draws a snapshot's classification map as a translucent overlay. Each map value i is painted in
 * class i's color at the renderer's alpha, and value 255 is painted gray and more opaque. Data
 * that is not a SnapshotVan, or that has no classify result, draws nothing. Saving stores a
 * version, the visibility and the alpha.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Cyvirel.ClassifierData;
using Mango.Serialization;
using Mango.Data;
using Cyvirel.ImageMath;

namespace Mango.Views
{
    [MangoSerialization(SerializeAs = "ClassMapRenderer")]
    public class ClassMapRenderer : RegionRendererBase, IOverlayRenderer<FieldVan>, IAlphaVisible, IMangoSerializable, IRenderer, IDisposable, IShowIdNumbers, IHaveCache
    {
        #region "Constructors"

        public ClassMapRenderer()
            : base()
        {
            // The default overlay alpha is 75 on the 0 to 255 scale.
            Alpha = 75;
        }

        public ClassMapRenderer(Boolean visible)
            : this()
        {
            Visible = visible;
        }


        #endregion

        #region IRenderer Members

        public void Dispose()
        {
        }

        #endregion

        #region IOverlayRenderer<FieldVan> Members

        public void DrawTo(Graphics g, Rectangle dest, Rectangle src, FieldVan van, ImageViewTypeSettings settings)
        {
            SnapshotVan snapshotVan = van as SnapshotVan;
            if (snapshotVan == null || !Visible)
            {
                return;
            }
            ClassifyResult resultCart = snapshotVan.GetClassifyResult();
            if (resultCart != null)
            {
                ClassInfoList classList = resultCart.ClassInfoList;
                Dictionary<byte, Color> colorTable = new Dictionary<byte, Color>();
                const byte GRAY_INDEX = 255;
                for (Int32 i = 0; i < classList.Count; ++i)
                {
                    // The overlay alpha replaces whatever alpha the class color itself has.
                    colorTable[(Byte)i] = System.Drawing.Color.FromArgb(Alpha, classList[i].Color);
                }

                // The gray alpha is 1.5 times the overlay alpha, capped at 255: the default 75
                // gives 225 / 2 = 112, while 200 gives 300, which is capped to 255.
                Byte grayAlpha = (Byte)Math.Min(255, (Alpha * 3) / 2);
                // Set after the loop, so value 255 stays gray even when a class index also casts
                // to 255.
                colorTable[GRAY_INDEX] = System.Drawing.Color.FromArgb(grayAlpha, System.Drawing.Color.Gray);

                RenderHelper.RenderIndexedBitmap(g, resultCart.m_classMap, colorTable, dest, src);

            }
        }

        #endregion
        #region IMangoSerializable Members

        public override void Serialize(Serializer ser)
        {
            ser.Serialize(1, "Version");
            ser.Serialize(Visible, "Visible");
            ser.Serialize(Alpha, "Alpha");
        }

        public override void Deserialize(Serializer ser)
        {
            Int32 ver = ser.Deserialize<Int32>("Version");
            if (ver == 1)
            {
                // The fields are read in the same order Serialize wrote them, straight into the
                // backing fields.
                this.m_visible = ser.Deserialize<Boolean>("Visible");
                this.m_alpha = ser.Deserialize<Byte>("Alpha");
            }
            else
            {
                // Any version other than 1 throws, and nothing is read.
                throw new ArgumentOutOfRangeException(Properties.Resources.ClassMapRendererVersionErrorMsg);
            }
        }



        #endregion
    }
}
