using System;
using System.Drawing;
using FenteRia;
using Mango.Serialization;

namespace Mango.Data
{
    // Encapsulation class for CyviRel camera enums and sizes
    public class CameraSettings : IMangoSerializable, IValueEqualityComparable<CameraSettings>
    {
        // do not use
        public CameraSettings() : this(0, 0, 8, ReadoutSpeed.Unknown, 1, new Rectangle(), 1)
        {
        }

        /// <summary>
        /// RotateImage and MirrorImage always start false and are set only through their properties
        /// or by deserialization.
        /// </summary>
        public CameraSettings(int gain, int offset, int bits, ReadoutSpeed speed, int binning, Rectangle regionOfInterest, int frames = 1)
        {
            Gain = gain;
            Offset = offset;
            Bits = bits;
            Speed = speed;
            Binning = binning;
            ROI = regionOfInterest;
            RotateImage = false;
            MirrorImage = false;
            FrameAverageCount = frames;
        }

        /// <summary>
        /// Gain of the camera
        /// </summary>
        public int Gain { get; set; }

        /// <summary>
        /// Offset of the camera
        /// </summary>
        public int Offset { get; set; }

        /// <summary>
        /// Speed of the camera
        /// </summary>
        public ReadoutSpeed Speed { get; set; }

        /// <summary>
        /// Width of pixel [bits]
        /// </summary>
        public int Bits { get; set; }

        /// <summary>
        /// Pixel bin
        /// </summary>
        public int Binning { get; set; }

        /// <summary>
        /// Image ROI of camera
        /// </summary>
        public Rectangle ROI { get; set; }
        /// <summary>
        /// Indicates whether the image is rotated, used to finish applying the ROI
        /// </summary>
        public bool RotateImage { get; set; }
        /// <summary>
        /// Indicates whether the image is mirrored, used to finish applying the ROI
        /// </summary>
        public bool MirrorImage { get; set; }

        /// <summary>
        /// Number of frames should be average
        /// </summary>
        public int FrameAverageCount { get; set; }

        /// <summary>
        /// Largest pixel value for the bit depth, with Bits clamped to 0..16: 12 bits gives 4095,
        /// 16 gives 65535, 0 or less gives 0, and 20 is treated as 16.
        /// </summary>
        public int MaxSignalLevel
        {
            get
            {
                var bits = Math.Max(0, Math.Min(16, Bits));
                return (1<< bits) - 1;
            }
        }

        /// <summary>
        /// Returns a deep copy
        /// </summary>
        public CameraSettings DeepCopy()
        {
            // Round-trips through the serializer, so a property left out of Serialize would be
            // lost in the copy.
            return (CameraSettings)Serializer.DeepCopyOf(this);
        }

        /// <summary>
        /// Determines if two instances of the same type are equal based on property values.
        /// </summary>
        /// <param name="arg">Instance to compare against.</param>
        public bool ValueEquals(CameraSettings arg)
        {
            // Compares every property, including FrameAverageCount and the flip flags; null is
            // never equal.
            if (arg != null
            && (Gain.Equals(arg.Gain)
                && Offset.Equals(arg.Offset)
                && Speed.Equals(arg.Speed)
                && Binning.Equals(arg.Binning)
                && Bits.Equals(arg.Bits)
                && ROI.Equals(arg.ROI)
                && RotateImage.Equals(arg.RotateImage)
                && MirrorImage.Equals(arg.MirrorImage)
                && FrameAverageCount.Equals(arg.FrameAverageCount))
            )
                return true;

            return false;
        }

        #region IMangoSerializable Members

        /// <summary>
        /// Serializes this object.
        /// </summary>
        /// <param name="ser">Serializer to use.</param>
        public void Serialize(Serializer ser)
        {
            // Only version 3 is written, but Deserialize still reads versions 1 and 2.
            ser.Serialize(3, SerializationTokens.Version);

            switch (3)
            {
                case 3:
                    ser.Serialize(Gain, "Gn");
                    ser.Serialize(Offset, "Os");
                    ser.Serialize(Bits, "Bt");
                    ser.Serialize(Binning, "Bn");
                    ser.Serialize(Speed, "Spd");
                    ser.Serialize(ROI, "ROI");
                    ser.Serialize(RotateImage, "RI");
                    ser.Serialize(MirrorImage, "MI");
                    ser.Serialize(FrameAverageCount, "FAC");
                    break;
            }
        }

        /// <summary>
        /// Deserializes this object.
        /// </summary>
        /// <param name="ser">Serializer to use.</param>
        public void Deserialize(Serializer ser)
        {
            var serialVersion = ser.Deserialize<int>(SerializationTokens.Version);
            // Versions 1 and 3 share the common keys; the version switch only handles what differs
            // before them.
            switch(serialVersion)
            {
                case 1:
                    break;
                case 2:
                    // Version 2 stored two extra values that are read and discarded so that the
                    // following fields are read correctly.
                    ser.Deserialize<double>("ExpoTm");
                    ser.Deserialize<int>("Trgr");
                    break;
                case 3:
                    break;
                default:
                    throw new ArgumentOutOfRangeException(SerializationTokens.Version, String.Format("Unable to deserialize object with version {0}.", serialVersion));
            }

            // Shared by every accepted version, so these keys must be present in all stored data.
            Gain = ser.Deserialize<int>("Gn");
            Offset = ser.Deserialize<int>("Os");
            Bits = ser.Deserialize<int>("Bt");
            Binning = ser.Deserialize<int>("Bn");
            Speed = ser.Deserialize<ReadoutSpeed>("Spd");
            ROI = ser.Deserialize<Rectangle>("ROI");

            // Only version 3 stored these keys; older data keeps the constructor's defaults.
            if (serialVersion >= 3)
            {
                RotateImage = ser.Deserialize<bool>("RI");
                MirrorImage = ser.Deserialize<bool>("MI");
                FrameAverageCount = ser.Deserialize<int>("FAC");
            }
        }

        #endregion
    }
}
