/*
 * Describes an objective by name, nominal and actual magnification and a GUID, and persists it
 * through a versioned serializer record. The actual magnification starts equal to the nominal one
 * and can be changed later. Version 1 records carry no actual value, so reading one copies the
 * nominal magnification into it.
 */
using System;
using System.Text.RegularExpressions;
using FenteRia;
using Mango.Data;
using Mango.Serialization;

namespace Mango.Data {
	//Revision 2: adds an actual mag property
	public partial class Objective : IMangoSerializable, ITurretObject, IValueEqualityComparable<Objective> {
			public string Name { get; set; }

			public Guid GUID { get; internal set; }

			public string IDString => DisplayName;

			public float NominalMag { get; private set; }
			void SetNominalMag(float a) { NominalMag = a; }

			/// <summary>
			/// A nominal magnification of 20 gives "20x", and a name of Obj then gives the display
			/// name "Obj (20x)".
			/// </summary>
			public string Magnification => string.Format("{0}x", NominalMag);

			public string DisplayName => string.Format("{0} ({1})", Name, Magnification);

			public float ActualMag { get; set; }

			public Objective(string name, float nominalMag) {
				Name = name;
				GUID = Guid.NewGuid();
				SetNominalMag(nominalMag);
				ActualMag = nominalMag;
			}

			public Objective DeepCopy() {
				return (Objective)Serializer.DeepCopyOf(this);
			}

			/// <summary>
			/// The GUID is part of equality, so two objectives built separately with the same name
			/// and magnifications are not equal.
			/// </summary>
			public bool ValueEquals(Objective arg) {
				return
					Name == arg.Name &&
					GUID == arg.GUID &&
					NominalMag.Equals(arg.NominalMag) &&
					ActualMag.Equals(arg.ActualMag);
			}

			public override string ToString()
			{
                return DisplayName;
			}

		#region ISerializable Interface
		public void Serialize(Serializer ser) {
			ser.Serialize(CurrentVersion, "OBJ_Version");
			ser.Serialize(ActualMag, "OBJ_ActualMag");
			ser.Serialize(Name, "OBJ_Name");
			ser.Serialize(GUID, "OBJ_GUID");
			ser.Serialize(NominalMag, "OBJ_NominalMag");
		}
	
		private const int CurrentVersion = 2;
		public void Deserialize(Serializer ser) {
			// Version 2 is current; the version decides only whether OBJ_ActualMag is read before
			// the shared fields.
			int version = ser.Deserialize<int>("OBJ_Version");
			switch (version) {
				case 1: //do nothing, no values will have been serialized for this
					break;
				case CurrentVersion:
					ActualMag = ser.Deserialize<float>("OBJ_ActualMag");
					break;
				default:
					throw new ArgumentOutOfRangeException("OBJ_Version", "Version " + version + " is not yet supported in the deserialization of an Objective");
			}

			Name = ser.Deserialize<string>("OBJ_Name");
			GUID = ser.Deserialize<Guid>("OBJ_GUID");
			SetNominalMag(ser.Deserialize<float>("OBJ_NominalMag"));
			if (version < 2) { //in earlier versions, nominal and actual were not seperated.  Actual will have been null so they need to be checked together.
				ActualMag = NominalMag;
			}
		}
		#endregion
		

		/// <summary>
		/// Parses the magnification out of an objective name
		/// </summary>
		[Obsolete("Objective reveals its nominal mag.  Don't use this!!!")]
		public static double GetMagnificationFromName(string objectiveName) {
			return GetMagnificationFromNameInternal(objectiveName);
		}

		static float GetMagnificationFromNameInternal(string objectiveName) {
			// We'll consider any string containing an 'x'
			var str = Regex.Match(objectiveName, @"[0-9\.]*[Xx]").Value.ToLowerInvariant().Trim('x');
			return float.Parse(str);
		}
	}

	public static class ObjectiveExtentions {
		public static int IntNominalMag(this Objective obj) {
			// Rounds half up for non-negative values, e.g. 9.6 becomes 10 and 9.4 becomes 9; a
			// null objective gives 0.
			return obj != null ? (int)(obj.NominalMag + 0.5) : 0;
		}
	}
}
