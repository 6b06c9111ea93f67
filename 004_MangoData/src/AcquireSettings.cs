/*
 * Groups the instrument configuration, camera settings and spectral bases used for an acquisition,
 * and adds value comparison and schema-versioned persistence. The three properties are reassigned
 * only by the constructor or by Deserialize. Serialize and Deserialize must use the same keys in
 * the same order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FenteRia;
using Mango.Serialization;

namespace Mango.Data
{
	[MangoSerialization(SerializeAs = "AcquireSettings")]
	public partial class AcquireSettings : IMangoSerializable, IValueEqualityComparable<AcquireSettings>
	{
		#region Fields

		private InstrumentConfiguration m_InstrumentConfiguration;
		private CameraSettings m_CameraSettings;
		private SpectralSegmentBasis[] m_SpectralBases;

		#endregion
		#region Construction

		public AcquireSettings(InstrumentConfiguration instrConfig, CameraSettings camSettings, IEnumerable<SpectralSegmentBasis> spectralSegments)
		{
			InstrumentConfiguration = instrConfig;
			CameraSettings = camSettings;
			// ToArray copies the incoming sequence into a new array, so later changes to that
			// sequence do not reach this instance.
			SpectralBases = spectralSegments.ToArray();
		}

		#endregion
		#region Properties

		public InstrumentConfiguration InstrumentConfiguration
		{
			get { return m_InstrumentConfiguration; }
			private set { m_InstrumentConfiguration = value; }
		}

		public CameraSettings CameraSettings
		{
			get { return m_CameraSettings; }
			private set { m_CameraSettings = value; }
		}

		public SpectralSegmentBasis[] SpectralBases
		{
			get { return m_SpectralBases; }
			private set { m_SpectralBases = value; }
		}

		#endregion
		#region IValueEqualityComparable<AcquireSettings> Members

		public bool ValueEquals(AcquireSettings other)
		{
			// A null other is never equal. The bases are compared in order, element by element,
			// through their own value equality.
			return
				other != null &&
				CameraSettings.ValueEqualsSafe(other.CameraSettings) &&
				InstrumentConfiguration.ValueEqualsSafe(other.InstrumentConfiguration) &&
				SpectralBases.SequenceEqualSafe(other.SpectralBases, new ValueEqualityComparer<SpectralSegmentBasis>());
		}

		#endregion
		#region Serialization

		public void Serialize(Serializer ser)
		{
			ser.Serialize(1, "SchemaVersion");
			ser.Serialize(InstrumentConfiguration, "InstrumentConfiguration");
			ser.Serialize(CameraSettings, "CameraSettings");
			// The bases are stored under the key SpectralSegments, and Deserialize must read them
			// back under that same key.
			ser.Serialize(SpectralBases, "SpectralSegments");
		}

		public void Deserialize(Serializer ser)
		{
			int schemaVersion = ser.Deserialize<int>("SchemaVersion");

			// Only schema version 1 is accepted; any other version throws
			// ArgumentOutOfRangeException with a message naming the version.
			switch (schemaVersion)
			{
				case 1:
					{
						InstrumentConfiguration = ser.Deserialize<InstrumentConfiguration>("InstrumentConfiguration");
						CameraSettings = ser.Deserialize<CameraSettings>("CameraSettings");
						SpectralBases = ser.Deserialize<SpectralSegmentBasis[]>("SpectralSegments");
						break;
					}
				default:
					throw new ArgumentOutOfRangeException("schemaVersion", string.Format("Schema version {0} is unknown", schemaVersion));
			}
		}

		#endregion
	}
}
