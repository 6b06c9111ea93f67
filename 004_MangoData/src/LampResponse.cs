/*
 * Maps lamp drive settings to measured spectral signals and answers queries for any drive inside
 * the drive range. The public constructor validates the table and keeps deep copies of its
 * segments. GetResponse returns the stored signal on an exact drive match and otherwise
 * interpolates linearly between the neighbouring stored drives. An empty table is treated as a
 * lamp whose output is proportional to drive. The private constructor leaves every field but the
 * permissible range unset and is only followed by Deserialize.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FenteRia;
using Mango.Serialization;

namespace Mango.Data {
    [MangoSerialization(SerializeAs = "LampResponse")]
    public class LampResponse : IMangoSerializable {
        private SerializableRange<int> m_driveRange;
        /// <summary>
        /// Signal values must fall within 0 to 1.
        /// </summary>
        private readonly Range<float> m_permissibleRange = new Range<float>(0, 1);
        private Dictionary<int, SpectralSegment> m_responseTable = new Dictionary<int, SpectralSegment>();

        private LampResponse() { }

        public LampResponse(Dictionary<int, SpectralSegment> responseTable, IRange<int> driveRange) {
            m_driveRange = new SerializableRange<int>(driveRange);
            foreach (var drive in responseTable.Keys) {
                validateForMesurement(drive);
                requireSignalInRange(responseTable[drive]);
            }
            // Both ends of the drive range must be present so that any in-range drive has a stored
            // drive at or below it and one above it.
            if (!responseTable.ContainsKey(m_driveRange.Min) || !responseTable.ContainsKey(m_driveRange.Max)) {
                throw new ArgumentException("Response needs to include the lowest and the highest drive setting.");
            }
            // Copying only after every check passes means a failed check leaves no partial table
            // behind.
            foreach (var drive in responseTable.Keys) {
                m_responseTable[drive] = responseTable[drive].DeepCopy();
            }
        }

        public float[] GetResponse<T>(int lampDrive, T[] rule) where T : SpectralSegmentRules {
            validateForMesurement(lampDrive);
            // The constructor always stores at least two keys, so an empty table can only come
            // from deserialized data.
            if (!m_responseTable.Keys.Any()) return getUniformResponseForMeasurement(lampDrive, rule);
            return getResponseForMeasurement(lampDrive, rule);
        }

        private void validateForMesurement(int drive) {
            if (!m_driveRange.Contains(drive)) throw new ArgumentOutOfRangeException(string.Format("Measurement drive {0} out of range {1}.", drive, m_driveRange));
        }

        private void requireSignalInRange(SpectralSegment seg) {
            if (seg.Signal.Any(x => !m_permissibleRange.Contains(x))) {
                throw new ArgumentOutOfRangeException(string.Format("Signal values need to be in range {0}.", seg.Signal.First(x => !m_permissibleRange.Contains(x)), m_permissibleRange));
            }
        }

        private float[] getResponseForMeasurement<T>(int measureDrive, T[] rule) where T : SpectralSegmentRules {
            var keys = m_responseTable.Keys.OrderBy(x => x).ToList();
            // For example, with stored drives 0, 50 and 100 and a measured drive of 75, the drive
            // below is 50.
            var responseDrive = keys.Last(x => x <= measureDrive);
            if (responseDrive == measureDrive) return m_responseTable[responseDrive].Signal; //The response value is already available for this measurement drive.
            // The drive above is 100 in the example, so the weight is (75 - 50) / (100 - 50) =
            // 0.5. A drive equal to the maximum never reaches this line because it matched
            // exactly.
            var responseDriveAbove = keys.First(x => x > measureDrive);
            var responseDriveWeight = (float)(measureDrive - responseDrive) / (responseDriveAbove - responseDrive);

            // The output length comes from the rule's wavelengths, and both stored signals are
            // indexed with it, so they must be at least that long.
            var responses = new float[rule.Wavelengths().Length];
            var frrResponse = m_responseTable[responseDrive].Signal;
            var sndResponse = m_responseTable[responseDriveAbove].Signal;
            for (var i = 0; i < responses.Length; i++) {
                responses[i] = frrResponse[i] + responseDriveWeight * (sndResponse[i] - frrResponse[i]);
            }

            return responses;
        }

        private float[] getUniformResponseForMeasurement<T>(int measureDrive, T[] rule) where T : SpectralSegmentRules {
            var responses = new float[rule.Wavelengths().Length];
            // The float cast avoids integer division. A drive of 50 with a maximum of 100 gives
            // 0.5 at every wavelength.
            var responseRatio = (float)(measureDrive) / m_driveRange.Max;
            responses.AssignAll(responseRatio);
            return responses;
        }

        public void Serialize(Serializer ser) {
            ser.Serialize(1, "Version");
            ser.Serialize(m_driveRange, "Drive Range");
            ser.Serialize(m_responseTable, "Response Table");
        }

        public void Deserialize(Serializer ser) {
            var version = ser.Deserialize<int>("Version");
            if (version == 1) {
                m_driveRange = ser.Deserialize<SerializableRange<int>>("Drive Range");
                m_responseTable = ser.Deserialize<Dictionary<int, SpectralSegment>>("Response Table");
                return;
            }
            throw new ArgumentOutOfRangeException("Version", string.Format("Unsupported version {0}", version));
        }
    }
}
