/*
 * Holds calibration values for a fixed set of optical paths and stores them as a versioned record
 * through the Serializer. Serialize writes version 1 and then six keyed values. Deserialize reads
 * the version first, then the same keys in the same order, and throws for any other version. The
 * keys and the version number must stay in step between the two methods.
 */
using System;
using Mango.Serialization;

namespace Mango.Data
{
    [MangoSerialization(SerializeAs = "CalibrationInfo")]
    public class CalibrationInfo : IMangoSerializable
    {
        public enum OpticalPathID
        {
            EUnused = -1,
            EFirst = 0,
            EDapi = 1,
            EFitc = 2,
            ECy3 = 3,
            ECy5 = 4,
            EReserved = 5,
        }

        /// <summary>
        /// Evaluates to 6: EReserved is 5, plus one gives a slot for each index 0 through 5.
        /// EUnused (-1) gets no slot.
        /// </summary>
        public const int NumOpticalPaths = (int)OpticalPathID.EReserved + 1;

        /// <summary>
        /// Indexed by (int)OpticalPathID. Deserialize replaces this array with whatever length was
        /// stored, so its length is not guaranteed to stay NumOpticalPaths.
        /// </summary>
        public double[] ChannelResponsivity = new double[NumOpticalPaths];
        /// <summary>
        /// EUnused and -1 stay in place until they are assigned or deserialized.
        /// </summary>
        public OpticalPathID LampCalibrationChannel = OpticalPathID.EUnused;
        public double LampCalibrationFactor = -1;
        public string ChannelCalibrationArtifactID;
        public DateTime CalibrationDate = DateTime.MinValue;
        public int LampHours;

        public void Serialize(Serializer ser)
        {
            ser.Serialize(1, SerializationTokens.Version);

            // The switch on a constant always takes case 1. The written version and this case must
            // match a version that Deserialize accepts.
            switch (1)
            {
                case 1:
                    ser.Serialize(CalibrationDate, "CDt");

                    ser.Serialize(ChannelResponsivity, "Ch");
                    ser.Serialize(LampCalibrationChannel, "LCC");
                    ser.Serialize(LampCalibrationFactor, "LCF");
                    ser.Serialize(ChannelCalibrationArtifactID, "CAID");
                    ser.Serialize(LampHours, "LH");
                    break;
            }
        }

        public void Deserialize(Serializer ser)
        {
            int serialVersion = ser.Deserialize<int>(SerializationTokens.Version);
            // Only version 1 is readable. Any other value ends in ArgumentOutOfRangeException.
            if (serialVersion == 1)
            {
                CalibrationDate = ser.Deserialize<DateTime>("CDt");

                ChannelResponsivity = ser.Deserialize<double[]>("Ch");
                LampCalibrationChannel = ser.Deserialize<OpticalPathID>("LCC");
                LampCalibrationFactor = ser.Deserialize<double>("LCF");
                ChannelCalibrationArtifactID = ser.Deserialize<string>("CAID");
                LampHours = ser.Deserialize<int>("LH");
            }
            else
                throw new ArgumentOutOfRangeException(SerializationTokens.Version, string.Format("Unable to deserialize object with version {0}.", serialVersion));
        }
    }
}
