using System;
using FenteRia;
using Mango.Serialization;
using System.Drawing;
using Dralaren.Acquisition;
using Mango;
using Mango.Data;
using Slidescanner.Properties;

namespace Scanner.Data
{
    /// <summary>
    /// A single color filter image.
    /// </summary>
    [MangoSerializationAttribute(SerializeAs = "Mango.Data.ColorImageInfo")]
    public class ColorImageInfo : ImageInfo
    {
        /// <summary>
        /// Create a new color image info.
        /// </summary>
        /// <param name="filters">filters used </param>
        /// <param name="exposureMs">exposures</param>
        private ColorImageInfo() { }  // for the serializer

        public ColorImageInfo(ColorWheelColor[] filters,
                              float[] exposureMs,
                              Size imSize,
                              uint numChannels,
                              ResampleSettings postSampling,
                              string path,
                              string name,
                              bool isOD,
                              EImagingMode mode,
                              Type elementType,
                              CameraSettings cameraSettings,
                              EPixelUnitType pixeltype,
                              UnitConversionTable scalingInfo,
                              InstrumentConfiguration instrumentConfiguration,
                              DateTime acquiredTime,
                              Guid imageId,
                              PointD_3D? sampleLocation) : base(imSize, numChannels, postSampling, path, name, isOD, mode, elementType, cameraSettings, pixeltype, scalingInfo, instrumentConfiguration, acquiredTime, imageId, sampleLocation)
        {
            // Both arrays are stored as passed, so later changes by the caller show through;
            // ExposureMs[i] is meant to go with ImagingFilters[i].
            ImagingFilters = filters;
            ExposureMs = exposureMs;
        }
        
        /// <summary> Exosure for each filter in milliseconds.
        /// </summary>
        public float[] ExposureMs { get; protected set; }

        /// <summary> Array of filter IDs (e.g. wheel positions) for each filter in the image</summary>
        public ColorWheelColor[] ImagingFilters { get; protected set; }

        /// <summary>
        /// Deep copy.
        /// </summary>
        public ColorImageInfo DeepCopy()
        {
            // Goes through a full serialize and deserialize round trip, so it follows Serialize
            // and Deserialize exactly.
            return (ColorImageInfo)Serializer.DeepCopyOf(this);
        }

        #region Mango.Serialization.IMangoSerializable Members

        public override void Serialize(Serializer ser)
        {
            // The version is written first and read first in Deserialize; changing the layout
            // means bumping it and handling the old number there.
            ser.Serialize(1, Resources.VERSION_TAG);
            base.Serialize(ser);
            // Read back in this order after the base data; reordering breaks existing files.
            ser.Serialize(ImagingFilters, Resources.FILTERIDS_TAG);
            ser.Serialize(ExposureMs, Resources.EXPOSURES_TAG);
        }

        public override void Deserialize(Serializer ser)
        {
            int ver = ser.Deserialize<int>(Resources.VERSION_TAG);
            // Base data is read before the version check, so a bad version fails only after the
            // base fields are consumed.
            base.Deserialize(ser);
            if (ver == 1)
            {
                ImagingFilters = ser.Deserialize<ColorWheelColor[]>(Resources.FILTERIDS_TAG);
                ExposureMs = ser.Deserialize<float[]>(Resources.EXPOSURES_TAG);
            }
            else
                throw SerializerUtilities.MakeBadVersionException(this, ver, Resources.BADDATA_READINGERROR);
        }

        #endregion
    }

    /// <summary> A multiple filter color image that serializes itself.</summary>
    public class ColorImage<T> : IMangoSerializable
    {
        public T[,,] Image { get; set; }
        public ColorImageInfo Info { get; set; }

        #region IMangoSerializable Members

        public void Serialize(Serializer ser)
        {
            ser.Serialize(1, Resources.VERSION_TAG);
            // Info is written before Image, and Deserialize reads them in the same order.
            ser.Serialize(Info, Resources.ANALYSISINFO_TAG);
            ser.Serialize(Image, Resources.WIDEFIELD_TAG);

        }

        public void Deserialize(Serializer ser)
        {
            int ver = ser.Deserialize<int>(Resources.VERSION_TAG);

            if (ver == 1)
            {
                Info = ser.Deserialize<ColorImageInfo>(Resources.ANALYSISINFO_TAG);
                // The element type T must match the type the image was saved with.
                Image = ser.Deserialize<T[, ,]>(Resources.WIDEFIELD_TAG);

            }
            else
                throw SerializerUtilities.MakeBadVersionException(this, ver, Resources.COLORSERIES_DESER_FAILED);
        }

        #endregion
    }

    /// <summary>
    /// A class used to record and store photodiode readings across multiple images. 
    /// </summary>
    public class ColorPhotodiodeReadings
    {
        private ColorWheelColor ColorInternal;

        /// <summary>
        /// Create a new object.
        /// </summary>
        /// <param name="color"></param>
        public ColorPhotodiodeReadings(ColorWheelColor color)
        {
            SetColor(color);
            // A new object starts with no readings.
            Readings = new System.Collections.Generic.List<ushort>();
        }

        /// <summary>
        /// Which color filter this used.
        /// </summary>
        public ColorWheelColor Color
        {
            get
            {
                return ColorInternal;
            }
        }

        private void SetColor(ColorWheelColor value)
        {
            ColorInternal = value;
        }

        /// <summary>
        /// Current list of readings, mutable.
        /// </summary>
        public System.Collections.Generic.List<ushort> Readings { get; private set; }

        /// <summary> Maximum value </summary>
        public ushort Max
        {
            get
            {
                // Max, Min and Average throw InvalidOperationException while Readings is empty.
                return System.Linq.Enumerable.Max<ushort>(Readings);
            }
        }
        /// <summary> Minula value </summary>
        public ushort Min
        {
            get
            {
                return System.Linq.Enumerable.Min<ushort>(Readings);
            }
        }
        /// <summary> Average value </summary>
        public double Average
        {
            get
            {
                // Averaged as doubles, so the sum of ushort readings cannot overflow.
                return System.Linq.Enumerable.Average<ushort>(Readings, a => a);
            }
        }

        /// <summary>
        /// Add a reading.
        /// </summary>
        /// <param name="value"></param>
        public void Add(ushort value)
        {
            Readings.Add(value);
        }
    }

    /// <summary>
    /// A color plane from a multi color image. On some hardware (VS120), single filter images can be color.
    /// </summary>
    [MangoSerializationAttribute(SerializeAs = "Mango.Data.ColorPlaneInfo")]
    public class ColorPlaneInfo : ImageInfo
    {
        private ColorWheelColor ImagingFilterInternal;
        private float? ExposureMsInternal;

        private ColorPlaneInfo() { }  // for the serializer

        public ColorPlaneInfo(ColorWheelColor c, float? exposureMs, ImageInfo rest) : base(rest)
        {
            // A plane always holds a single channel, whatever the channel count of the source
            // image info.
            NumChannels = 1;
            // The rest of the metadata is taken from the source image info by the base
            // constructor.
            SetimagingFilter(c);
            SetexposureMs(exposureMs);
        }

        /// <summary>
        /// Color filter this was imaged with.
        /// </summary>
        public ColorWheelColor ImagingFilter
        {
            get
            {
                return ImagingFilterInternal;
            }
        }

        private void SetimagingFilter(ColorWheelColor value)
        {
            ImagingFilterInternal = value;
        }

        /// <summary>
        /// Exposure in milliseconds.
        /// </summary>
        public float? ExposureMs
        {
            get
            {
                return ExposureMsInternal;
            }
        }

        private void SetexposureMs(float? value)
        {
            ExposureMsInternal = value;
        }

        /// <summary>
        /// Deep copy.
        /// </summary>
        public ColorPlaneInfo DeepCopy()
        {
            return (ColorPlaneInfo)Serializer.DeepCopyOf(this);
        }

        #region Mango.Serialization.IMangoSerializable Members

        public override void Serialize(Serializer ser)
        {
            ser.Serialize(1, Resources.VERSION_TAG);
            base.Serialize(ser);
            ser.Serialize(ImagingFilter, Resources.FILTERIDS_TAG);
            // The same tags as ColorImageInfo are reused here, but a single filter and a nullable
            // exposure are stored, so the two formats cannot be read as each other.
            ser.Serialize(ExposureMs, Resources.EXPOSURES_TAG);
        }

        public override void Deserialize(Serializer ser)
        {
            int ver = ser.Deserialize<int>(Resources.VERSION_TAG);
            base.Deserialize(ser);
            if (ver == 1)
            {
                SetimagingFilter(ser.Deserialize<ColorWheelColor>(Resources.FILTERIDS_TAG));
                // A null exposure is kept as null, meaning the exposure is unknown.
                SetexposureMs(ser.Deserialize<float?>(Resources.EXPOSURES_TAG));
            }
            else
                throw SerializerUtilities.MakeBadVersionException(this, ver, Resources.BADDATA_READINGERROR);
        }

        #endregion
    }
    /// <summary> 
    /// A plane out of a color serires of a single filter image. </summary>
    public class ColorPlane<T>
    {
        public T[,] Plane { get; set; }
        public ColorPlaneInfo Info { get; set; }
    }
}
