/*
 * Pairs an excitation filter with an emission filter and a factory-defined flag, and exposes the
 * pair's name and ID through their fixed filters. The display name lives on the emission filter's
 * FixedFilter, and the ID string puts the emission filter ID before the excitation one. Serialize
 * writes format 3. Deserialize accepts formats 1 to 3, and for formats below 3 it swaps in the
 * FilterFileMakerHelper filters whose IDs match the stored ones.
 */
using FenteRia;
using Mango.Serialization;
using System;
using System.Collections.Generic;

namespace Mango.Data
{
	public partial class FilterPair : IMangoSerializable, ITurretObject, IValueEqualityComparable<FilterPair>
	{
		private EmissionFilter _EmissionFilter;

		/// <summary>
		/// Reads and writes the Name of the emission filter's FixedFilter, so setting it changes
		/// that FixedFilter object and not a field of the pair itself.
		/// </summary>
		public string DisplayName {
			get {
				return this.EmissionFilter.FixedFilter.Name;
			}
			set {
				this.EmissionFilter.FixedFilter.Name = value;
			}
		}

		public string IDString {
			get {
				return this.ToString();
			}
		}

		/// <summary>
		/// The filters are stored without null checks, so a null filter only fails later, when
		/// DisplayName or ToString dereferences it.
		/// </summary>
		public FilterPair(ExcitationFilter excitationFilter, EmissionFilter emissionFilter, bool factoryDefined)
		{
			this.SetEmissionFilter(emissionFilter);
			this.SetExcitationFilter(excitationFilter);
			this.SetFactoryDefined(factoryDefined);
		}

		public EmissionFilter EmissionFilter {
			get {
				return this._EmissionFilter;
			}
		}

		private void SetEmissionFilter(EmissionFilter value)
		{
			this._EmissionFilter = value;
		}

		private ExcitationFilter _ExcitationFilter;
		public ExcitationFilter ExcitationFilter {
			get {
				return this._ExcitationFilter;
			}
		}

		private void SetExcitationFilter(ExcitationFilter value)
		{
			this._ExcitationFilter = value;
		}

		private bool _FactoryDefined;
		public bool FactoryDefined {
			get {
				return this._FactoryDefined;
			}
		}

		private void SetFactoryDefined(bool value)
		{
			this._FactoryDefined = value;
		}

		public override string ToString()
		{
			// For an emission ID "M_E1" and an excitation ID "M_X1", this gives "M_E1 / M_X1".
			return string.Format("{0} / {1}", this.EmissionFilter.FixedFilter.ID, this.ExcitationFilter.FixedFilter.ID);
		}

		public FilterPair DeepCopy()
		{
			return (FilterPair)Serializer.DeepCopyOf(this);
		}

		public bool ValueEquals(FilterPair obj)
		{
			// A null argument compares unequal. Otherwise both filters must match by value and the
			// factory flag must be the same.
			if (obj != null && CollectionExtensions.ValueEqualsSafe<EmissionFilter>(this.EmissionFilter, obj.EmissionFilter) && CollectionExtensions.ValueEqualsSafe<ExcitationFilter>(this.ExcitationFilter, obj.ExcitationFilter))
				return this.FactoryDefined == obj.FactoryDefined;
			else
				return false;
		}

		public void Serialize(Serializer ser)
		{
			ser.Serialize(3, "SerializationVersion");
			ser.Serialize(this.FactoryDefined, "FactoryDefined");
			ser.Serialize(this.EmissionFilter, "EmissionFilter");
			ser.Serialize(this.ExcitationFilter, "ExcitationFilter");
		}

		public void Deserialize(Serializer ser)
		{
			int version = ser.Deserialize<int>("SerializationVersion");
			switch (version) {
				// Format 1 has no FactoryDefined entry, so the flag keeps its default of false.
				case 1:
					break;
				case 2:
				case 3:
					this.SetFactoryDefined(ser.Deserialize<bool>("FactoryDefined"));
					break;
				default:
					throw new ArgumentOutOfRangeException("SerializationVersion", string.Format("Unrecognized ExcitedFilterPair serialization version: {0}", version));
			}
			this.SetEmissionFilter(ser.Deserialize<EmissionFilter>("EmissionFilter"));
			this.SetExcitationFilter(ser.Deserialize<ExcitationFilter>("ExcitationFilter"));
			// Only data older than format 3 gets its default filter names corrected.
			if (version >= 3)
				return;
			this.CorrectDefaultFilterNames();
		}

		private void CorrectDefaultFilterNames()
		{
			// A matching excitation filter is replaced whole by the helper's. A matching emission
			// filter keeps its own Bands and takes only the helper's FixedFilter, which brings the
			// helper's name with it.
			if (this.ExcitationFilter.FixedFilter.ID == FilterFileMakerHelper.CALI0372Excitation.FixedFilter.ID)
				this.SetExcitationFilter(FilterFileMakerHelper.CALI0372Excitation);
			if (!(this.EmissionFilter.FixedFilter.ID == FilterFileMakerHelper.CALI0364Emission.FixedFilter.ID))
				return;
			this.SetEmissionFilter(new EmissionFilter(FilterFileMakerHelper.CALI0364Emission.FixedFilter, this.EmissionFilter.Bands));
		}
	}
}
