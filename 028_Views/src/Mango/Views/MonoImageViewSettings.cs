/*
 * Settings for a single-channel image view. The saturation properties and the defaults operate on
 * the picture renderer cast to MonoRenderer, so these members need that renderer type to be in
 * place.
 */
using System;
using System.Drawing;
using Mango.Data;
using Mango.Serialization;

namespace Mango.Views
{
    [MangoSerializationAttribute(SerializeAs = "MonoImageViewSettings")]
    public class MonoImageViewSettings : ImageViewTypeSettings
    {
        public MonoImageViewSettings() : this(ImageViewType.EImageView_Mono) { }

        /// <summary>
        /// The protected overload lets derived settings pass their own view type while reusing the
        /// name and the defaults.
        /// </summary>
        protected MonoImageViewSettings(ImageViewType type) : base(type) {
            Name = "Mono Image View";
            ConfigureDefaults(this);
        }

        /// <summary>
        /// The hard cast throws InvalidCastException if the picture renderer is some other type.
        /// </summary>
        public System.Drawing.Color SaturationColor { get { return ((MonoRenderer)PictureRenderer).SaturationColor; } set { ((MonoRenderer)PictureRenderer).SaturationColor = value; } }
        public bool ForceSaturatedDisplay { get { return ((MonoRenderer)PictureRenderer).IsSaturationEnabled(); } set { ((MonoRenderer)PictureRenderer).SetSaturationEnabled(value); } }

        static public void ConfigureDefaults(MonoImageViewSettings settings)
        {
            (settings.PictureRenderer as IBcgAdjustable).SetBcg(new float[1], new float[1], new float[1] { 1f });
            // With "as", a renderer of another type yields null, and the next line then throws
            // NullReferenceException.
            MonoRenderer ipr = settings.PictureRenderer as MonoRenderer;
            ipr.ScalingType = ScalingType.est_ClipStretch;
            ipr.ScaleAcrossLayers = true;
            // This is a single-element window factor of 1, matching the one-layer BCG arrays set
            // above.
            ipr.ScaleWindowFactor = new decimal[1] { 1m };
            ipr.CacheType = CacheType.cst_Scaled;
        }

        public override bool CompatibleWith(FieldVan data)
        {
            // Any data is accepted, including null.
            return true;
        }

        public override void Serialize(Serializer ser)
        {
            ser.Serialize(1, "Version");
            base.Serialize(ser);
        }

        public override void Deserialize(Serializer ser)
        {
            int ser_v = ser.Deserialize<int>("Version");
            // The base state is read before the version check, so a bad version fails after the
            // base fields have been consumed.
            base.Deserialize(ser);
            if (ser_v != 1)
                throw new ArgumentOutOfRangeException("Hrr", string.Format("Unexpected serialization version ({0})", ser_v));
        }
    }
}
