/*
 * Describes the instrument behind a group of images (objective, pixel scale, lamp, tunable filter,
 * instrument type and camera sensor type), plus an optional reference calibration table that is
 * attached after construction. The two comparisons share ConfigChecks, which treats Unknown on
 * either side as a match. ValueEquals then also requires the same pixel scale, objective and
 * table. ValueEqualsForAlgorithmChecks only adds integer nominal magnification and can skip the
 * lamp check. Serialize always writes the newest version, while Deserialize falls through from the
 * stored version down to version 1, so older streams leave newer fields at their defaults.
 */
using System;
using FenteRia;
using Mango.Serialization;

namespace Mango.Data
{
    /// <summary>
    /// Class holding the configuration of the instrument that produced a group of images.
    /// </summary>
    public class InstrumentConfiguration : IMangoSerializable, IValueEqualityComparable<InstrumentConfiguration>
    {
        /// <summary>
        /// Serialize writes this version; the older constants are the case labels that Deserialize
        /// falls through when it reads earlier streams.
        /// </summary>
        private const int VERSION = 5;
        private const int VERSION_4 = 4;
        private const int VERSION_3 = 3;
        private const int VERSION_2 = 2;
        private const int VERSION_1 = 1;

        /// <summary>
        /// Used only for version 1 streams, which carry no pixel scale: this value is divided by
        /// the objective's actual magnification to derive MicronsPerPixel.
        /// </summary>
        private const float IntendedPlateSize = 9.923077f;

        public Objective Objective { get; private set; }

        private void SetObjective(Objective v) { Objective = v; }

        public float? MicronsPerPixel { get; set; }

        public TunableFilterType TunableFilterType { get; private set; }

        private void SetFTFType(TunableFilterType filterType) { TunableFilterType = filterType; }

        public FluorescenceLampType LampType { get; private set; } = FluorescenceLampType.Unknown;

        private void SetLampType(FluorescenceLampType v) { LampType = v; }

        /// <summary>
        /// Indicates whether image data was taken on the Albert(s)
        /// series, Aperio or Vectra microscopes.
        /// </summary>
        public InstrumentType InstrumentType { get; private set; } = InstrumentType.Unknown;

        private void SetInstrumentType(InstrumentType v) { InstrumentType = v; }

        /// <summary>
        /// Table of wavelengths and intensities
        /// to use for radiance/transmiance/intensity conversions.
        /// Null when the InstrumentConfiguration is holding an Image whose spectrum
        /// isn't known. Immutable.
        /// </summary>
        public ReferenceCalibrationTable ReferenceCalibrationTable { get; private set; }

        private void SetReferenceCalibrationTable(ReferenceCalibrationTable v) { ReferenceCalibrationTable = v; }

        /// <summary>
        /// Enum for the Camera Sensor Model used. Default used is 'Unknown'.
        /// </summary>
        public SensorType CameraSensorType { get; private set; } = SensorType.Unknown;

        private void SetCameraSensorType(SensorType v) { CameraSensorType = v; }

        /// <summary>
        /// Default constructor for deserialization only.
        /// </summary>
        private InstrumentConfiguration()
        {
            // Fields that are absent from older version streams keep these Unknown values, because
            // Deserialize sets only what the stored version contains.
            SetLampType(FluorescenceLampType.Unknown);
            SetFTFType(TunableFilterType.Unknown);
            SetInstrumentType(InstrumentType.Unknown);
            SetCameraSensorType(SensorType.Unknown);
        }

        /// <summary>
        /// Used during image instantiation when ReferenceCalibrationTable will be attached later.
        /// </summary>
        public InstrumentConfiguration(
            Objective objective, float? micronsPerPixel, FluorescenceLampType lampType = FluorescenceLampType.Unknown,
            TunableFilterType tunableFilterType = TunableFilterType.Unknown,
            InstrumentType instrumentType = InstrumentType.Unknown,
            SensorType cameraSensorType = SensorType.Unknown)
        {
            // The reference calibration table stays null here until
            // AttachReferenceCalibrationTable sets it.
            SetObjective(objective);
            MicronsPerPixel = micronsPerPixel;
            SetFTFType(tunableFilterType);
            SetLampType(lampType);
            SetInstrumentType(instrumentType);
            SetCameraSensorType(cameraSensorType);
        }

        public void AttachReferenceCalibrationTable(ReferenceCalibrationTable table)
        {
            SetReferenceCalibrationTable(table);
        }

        public InstrumentConfiguration DeepCopy()
        {
            // The copy is made by a serialization round trip, so it carries exactly the fields
            // that Serialize writes.
            return (InstrumentConfiguration)Serializer.DeepCopyOf(this);
        }

        public bool ValueEquals(InstrumentConfiguration arg)
        {
            // ConfigChecks runs first and returns false for a null argument, so short-circuiting
            // keeps the later member accesses away from a null arg. Because ConfigChecks accepts
            // Unknown as a wildcard, configurations that differ only where one side is Unknown
            // still compare equal. Pixel scale must match exactly, and two nulls count as a match.
            return ConfigChecks(arg, true) &&
                   MicronsPerPixel == arg.MicronsPerPixel &&
                   Objective.ValueEqualsSafe(arg.Objective) &&
                   ReferenceCalibrationTable.ValueEqualsSafe(arg.ReferenceCalibrationTable);
        }

        /// <summary>
        /// This method imitated the old style ConfigChecks that were in algorithms, but it is tailored more towards extracting single value feature. For example,
        /// Ignore Lamp checks for visible light imaging - 4X, 10X, 20X, 40X  
        /// </summary>
        public bool ValueEqualsForAlgorithmChecks(InstrumentConfiguration arg, bool compareLamps)
        {
            // MicronsPerPixel and the calibration table are ignored here. Objectives match when
            // both are null or when both round to the same integer nominal magnification; if only
            // one is null, the result is false.
            return ConfigChecks(arg, compareLamps) &&
                   ((Objective == null && arg.Objective == null) ||
                    (Objective != null && arg.Objective != null &&
                     Objective.IntNominalMag() == arg.Objective.IntNominalMag()));
        }

        private bool ConfigChecks(InstrumentConfiguration a, bool compareLamps)
        {
            if (a == null )
                return false;

            // Each check passes when the values are equal or when either side is Unknown. For
            // example, Unknown against any known instrument type passes, while two different known
            // types fail.
            var machine = a.InstrumentType == InstrumentType.Unknown ||
                          InstrumentType == a.InstrumentType ||
                          InstrumentType == InstrumentType.Unknown;

            var filter = a.TunableFilterType == TunableFilterType.Unknown ||
                         TunableFilterType == a.TunableFilterType ||
                         TunableFilterType == TunableFilterType.Unknown;

            var lamp = a.LampType == FluorescenceLampType.Unknown || LampType == a.LampType ||
                       LampType == FluorescenceLampType.Unknown;

            // When compareLamps is false the lamp result is discarded, so two different known
            // lamps still pass.
            lamp = compareLamps ? lamp : true;

            var cameraModel = (a.CameraSensorType == SensorType.Unknown)
                || CameraSensorType == a.CameraSensorType || CameraSensorType == SensorType.Unknown;

            return filter && lamp && machine && cameraModel;
        }

        public void Serialize(Serializer ser)
        {
            // The version is written first so that Deserialize can read it before it decides which
            // fields to expect.
            ser.Serialize(VERSION, k._1070953361);
            ser.Serialize(CameraSensorType, k._1071026519);
            ser.Serialize(ReferenceCalibrationTable, k._1071026690);
            ser.Serialize(LampType, k._1096621429);
            ser.Serialize(TunableFilterType, k._1101693346);
            ser.Serialize(InstrumentType, k._1105471510);
            ser.Serialize(MicronsPerPixel, k._1105379626);
            ser.Serialize(Objective, k._1276064733);
        }

        public void Deserialize(Serializer ser)
        {
            var ver = ser.Deserialize<int>(k._1070953361);
            // Each case reads the fields introduced in its version and then jumps to the next
            // older case. A version 5 stream therefore reads every field, while a version 2 stream
            // reads only pixel scale and objective.
            switch (ver)
            {
                case VERSION:
                    SetCameraSensorType(ser.Deserialize<SensorType>(k._1071026519));
                    goto case VERSION_4;
                case VERSION_4:
                    SetReferenceCalibrationTable(ser.Deserialize<ReferenceCalibrationTable>(k._1071026690));
                    goto case VERSION_3;
                case VERSION_3:
                    SetLampType(ser.Deserialize<FluorescenceLampType>(k._1096621429));
                    SetFTFType(ser.Deserialize<TunableFilterType>(k._1101693346));
                    SetInstrumentType(ser.Deserialize<InstrumentType>(k._1105471510));
                    goto case VERSION_2;
                case VERSION_2:
                    MicronsPerPixel = ser.Deserialize<float?>(k._1105379626);
                    goto case VERSION_1;
                case VERSION_1:
                    SetObjective(ser.Deserialize<Objective>(k._1276064733));
                    // Only version 1 streams get here without a stored pixel scale. For example,
                    // an ActualMag of 10 gives about 0.9923, and a null objective leaves the value
                    // null.
                    if (ver < VERSION_2)
                    {
                        MicronsPerPixel = Objective != null ? IntendedPlateSize / Objective.ActualMag : default(float?);
                    }
                    break;
                default:
                    // Any stored version outside 1 to 5 is rejected rather than partly read.
                    throw SerializerUtilities.MakeBadVersionException(this, ver, k._1069710503);
            }
        }
    }
}
