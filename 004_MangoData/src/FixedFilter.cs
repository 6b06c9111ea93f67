/*
 * Describes a fixed optical filter by manufacturer, part number, display name and transmission
 * bands, with an ID built from the trimmed manufacturer and part number. Only Name can change
 * after construction; the other values are set by a constructor or by Deserialize. Value equality
 * compares name, bands and ID. Format 2 stores all four values, while format 1 data has no
 * manufacturer or part number, so Deserialize fills both with one fixed literal.
 */
using FenteRia;
using Mango.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mango.Data
{
	public partial class FixedFilter : IMangoSerializable, IValueEqualityComparable<FixedFilter>
	{
		private string _Manufacturer;

		public string ID {
			get {
				// For example, manufacturer " Mfr" and part number "P1 " give "Mfr_P1". A null
				// manufacturer or part number throws NullReferenceException.
				return string.Format("{0}_{1}", this.Manufacturer.Trim(), this.PartNumber.Trim());
			}
		}

		public string Manufacturer {
			get {
				return this._Manufacturer;
			}
		}

		private void SetManufacturer(string value)
		{
			this._Manufacturer = value;
		}

		private string _PartNumber;
		public string PartNumber {
			get {
				return this._PartNumber;
			}
		}

		private void SetPartNumber(string value)
		{
			this._PartNumber = value;
		}

		private string _Name;
		public string Name {
			get {
				return this._Name;
			}
			set {
				this._Name = value;
			}
		}

		private SerializableRange<float>[] _TransmissionBands;
		public SerializableRange<float>[] TransmissionBands {
			get {
				return this._TransmissionBands;
			}
		}

		private void SetTransmissionBands(SerializableRange<float>[] value)
		{
			this._TransmissionBands = value;
		}

		public FixedFilter(string name, string mfr, string partNum, SerializableRange<float>[] bands)
		{
			this.SetManufacturer(mfr);
			this.SetPartNumber(partNum);
			this.Name = name;
			this.SetTransmissionBands(bands);
		}

		public FixedFilter(string name, string mfr, string partNum, Range<float>[] bands)
		{
			this.SetManufacturer(mfr);
			this.SetPartNumber(partNum);
			this.Name = name;
			// Each Range is converted into a SerializableRange, and the band order is kept.
			this.SetTransmissionBands(bands.Select(b => new SerializableRange<float>(b)).ToArray());
		}

		public FixedFilter DeepCopy()
		{
			return (FixedFilter)Serializer.DeepCopyOf(this);
		}

		public bool ValueEquals(FixedFilter rhs)
		{
			// ID trims its parts, so filters whose manufacturer or part number differ only in
			// surrounding spaces still compare equal. The bands must match element by element.
			if (rhs != null && StringUtil.EqualsSafe(this.Name, rhs.Name) && ArrayUtil.ElementsEqual<SerializableRange<float>>(this.TransmissionBands, rhs.TransmissionBands))
				return this.ID == rhs.ID;
			else
				return false;
		}

		public void Serialize(Serializer ser)
		{
			ser.Serialize(2, "SerializationVersion");
			ser.Serialize(this.Manufacturer, "Manufacturer");
			ser.Serialize(this.PartNumber, "PartNumber");
			ser.Serialize(this.Name, "Name");
			ser.Serialize(this.TransmissionBands, "TransmissionBands");
		}

		public void Deserialize(Serializer ser)
		{
			int version = ser.Deserialize<int>("SerializationVersion");
			switch (version) {
				case 1:
					break;
				case 2:
					this.SetManufacturer(ser.Deserialize<string>("Manufacturer"));
					this.SetPartNumber(ser.Deserialize<string>("PartNumber"));
					break;
				default:
					throw new ArgumentOutOfRangeException("SerializationVersion", string.Format("Unrecognized FilterPair serialization version: {0}", version));
			}
			this.Name = ser.Deserialize<string>("Name");
			this.SetTransmissionBands(ser.Deserialize<SerializableRange<float>[]>("TransmissionBands"));
			// Format 1 data reaches here with no manufacturer or part number, so both get the same
			// literal. A trailing BlueDefaultExcitationWavelength entry is then read and its value
			// discarded.
			if (version != 1)
				return;
			this.SetManufacturer("Camelot");
			this.SetPartNumber("Camelot");
			ser.Deserialize<string>("BlueDefaultExcitationWavelength");
		}
	}
}
