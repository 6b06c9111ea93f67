/*
 * Describes one camera by its id, name, driver and firmware versions, serial code, native bit
 * depth and sensor. ValueEquals compares all eight properties. DeepCopy hands the object to
 * Serializer.DeepCopyOf. Serialize writes version 1 and the eight properties under short keys, and
 * Deserialize reads the same keys back in the same order. It also holds public display names that
 * CameraDescriptionExtensions.PublicName returns for each SensorType.
 */
using System;
using System.Drawing;
using FenteRia;
using Mango.Serialization;

namespace Mango.Data
{
    public partial class CameraDescription : IMangoSerializable, IValueEqualityComparable<CameraDescription>
    {
        /// <summary>
        /// These are static but not readonly or const. Assigning any of them changes what
        /// PublicName returns for the matching SensorType. Types with no match get "Unknown".
        /// </summary>
        public static string CyviRelCameraName = "CyviRel 2048x2048 mono";
        public static string HamamatsuCameraName = "Hamamatsu 2560x1920 mono";
        public static string HamamatsuAltCameraName = "Sony 3096x2080 mono";
        public static string VectraFusionCameraName = "Sony 1936x1216 mono";


        /// <summary>
        /// Parameter order differs from property order: firmwareVersion comes before driverVersion,
        /// and cameraName comes last. Swapped string arguments compile without error.
        /// </summary>
        public CameraDescription(int cameraId, string firmwareVersion, string driverVersion, string serialCode, int nativeBits, Point sensorSize, string sensorName, string cameraName)
        {
            CameraId = cameraId;
            CameraName = cameraName;
            DriverVersion = driverVersion;
            FirmwareVersion = firmwareVersion;
            NativeBits = nativeBits;
            SensorName = sensorName;
            SensorSize = sensorSize;
            SerialCode = serialCode;
        }

        public int CameraId { get; set; }

        public string FirmwareVersion { get; set; }

        public string DriverVersion { get; set; }

        public string SerialCode { get; set; }

        public int NativeBits { get; set; }

        public Point SensorSize { get; set; }

        public string SensorName { get; set; }

        public string CameraName { get; set; }

        public CameraDescription DeepCopy()
        {
            return (CameraDescription)Serializer.DeepCopyOf(this);
        }

        /// <summary>
        /// Determines if two instances of the same type are equal based on property values.
        /// </summary>
        /// <param name="arg">Instance to compare against.</param>
        public bool ValueEquals(CameraDescription arg)
        {
            // Strings are compared with ==, which is ordinal, so two null names count as equal.
            // SensorSize equals another only when both X and Y match. A null arg gives false.
            if (arg != null
            && (CameraId.Equals(arg.CameraId)
                && CameraName == arg.CameraName
                && DriverVersion == arg.DriverVersion
                && FirmwareVersion == arg.FirmwareVersion
                && NativeBits.Equals(arg.NativeBits)
                && SensorName == arg.SensorName
                && SensorSize == arg.SensorSize
                && SerialCode == arg.SerialCode)
            )
                return true;

            return false;
        }

        #region IMangoSerializable Members

        public void Serialize(Mango.Serialization.Serializer ser)
        {
            ser.Serialize(1, SerializationTokens.Version);

            // The switch on a constant always takes case 1, the same version that Deserialize
            // accepts.
            switch (1)
            {
                case 1:
                    ser.Serialize(CameraId, "CmIds");
                    ser.Serialize(CameraName, "CmNm");
                    // The keys are not named after their properties: DriverVersion uses "SnVrs"
                    // and FirmwareVersion uses "APIVrs". Deserialize must read from the same keys.
                    ser.Serialize(DriverVersion, "SnVrs");
                    ser.Serialize(FirmwareVersion, "APIVrs");
                    ser.Serialize(NativeBits, "Nb");
                    ser.Serialize(SensorName, "SnrNm");
                    ser.Serialize(SensorSize, "SnrSz");
                    ser.Serialize(SerialCode, "ScNm");
                    break;
            }
        }

        public void Deserialize(Mango.Serialization.Serializer ser)
        {
            var serialVersion = ser.Deserialize<int>(SerializationTokens.Version);
            // Any version other than 1 throws ArgumentOutOfRangeException and leaves the
            // properties unchanged.
            if (serialVersion == 1)
            {
                CameraId = ser.Deserialize<int>("CmIds");
                CameraName = ser.Deserialize<string>("CmNm");
                DriverVersion = ser.Deserialize<string>("SnVrs");
                FirmwareVersion = ser.Deserialize<string>("APIVrs");
                NativeBits = ser.Deserialize<int>("Nb");
                SensorName = ser.Deserialize<string>("SnrNm");
                SensorSize = ser.Deserialize<Point>("SnrSz");
                SerialCode = ser.Deserialize<string>("ScNm");
            }
            else
                throw new ArgumentOutOfRangeException(SerializationTokens.Version, String.Format("Unable to deserialize object with version {0}.", serialVersion));
        }

        #endregion
    }
}
