/*
 * Holds view settings for the pseudocolor image view and forwards color choices to its renderer,
 * which is expected to be a PseudocolorRenderer. Construction sets the view type, the name and a
 * fixed set of renderer defaults. Serialization writes a version number ahead of the base settings
 * and rejects any version other than 1 on read.
 */
using System;
using System.Drawing;

using FenteRia;
using Mango.Data;
using Mango.Serialization;

namespace Mango.Views
{
    [MangoSerialization(SerializeAs="PseudocolorImageViewSettings")]
    public class PseudocolorImageViewSettings : ImageViewTypeSettings, IMangoSerializable
    {
        public PseudocolorImageViewSettings() : this(ImageViewType.EImageView_Pseudocolor) { }

        #region Constructors

        /// <summary>
        /// Protected so derived settings can pass another view type and still receive the same
        /// renderer defaults.
        /// </summary>
        protected PseudocolorImageViewSettings(ImageViewType type) : base(type)
        {
            Name = "PseudocolorImageViewSettings";
            ConfigureDefaults(this);
        }

        #endregion

        #region Hooks

        /// <summary>
        /// Write-only pass-throughs to the renderer; the cast throws InvalidCastException if
        /// PictureRenderer is not a PseudocolorRenderer.
        /// </summary>
        public Color[] PseudocolorLUT
        {
            set
            {
                ((PseudocolorRenderer)PictureRenderer).PseudocolorLUT = value;
            }
        }

        public PseudocolorScheme PseudocolorScheme
        {
            set
            {
                ((PseudocolorRenderer)PictureRenderer).PseudocolorScheme = value;
            }
        }

        #endregion

        #region startup

        public static void ConfigureDefaults(PseudocolorImageViewSettings settings)
        {
            (settings.PictureRenderer as IBcgAdjustable).SetBcg(new float[1], new float[1], new float[1] { 1.0f });
            // The SetBcg call just above passes three one-element arrays holding 0, 0 and 1.0.
            // Both as-casts yield null, and so a NullReferenceException, if the renderer lacks the
            // expected type.
            var rendererSettings = settings.PictureRenderer as PseudocolorRenderer;
            // Scaling clips and stretches across all layers together with a window factor of 1.0,
            // and the cache keeps scaled data.
            rendererSettings.ScalingType = ScalingType.est_ClipStretch;
            rendererSettings.ScaleAcrossLayers = true;
            rendererSettings.ScaleWindowFactor = new decimal[] { 1.0M };
            rendererSettings.CacheType = CacheType.cst_Scaled;
        }

        #endregion

        #region Renderer Settings

        public override bool CompatibleWith(FieldVan data)
        {
            // Accepts any data.
            return true;
        }

        #endregion

        #region Serialization

        public override void Serialize(Serializer ser)
        {
            ser.Serialize(1, "SaveVersion");
            base.Serialize(ser);
        }

        public override void Deserialize(Serializer ser)
        {
            // The version is read first because Serialize writes it before the base settings. The
            // check comes after base.Deserialize, so a wrong version is only rejected once the
            // base settings have already been read.
            int saveVersion = ser.Deserialize<int>("SaveVersion");
            base.Deserialize(ser);
            if (saveVersion != 1)
            {
                throw new ArgumentOutOfRangeException("SaveVersion", string.Format("Invalid settings version {0}. Expecting 1", saveVersion));
            }
        }

        #endregion
    }
}
