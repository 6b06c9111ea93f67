/*
 * Keeps, for each pixel unit type, the linear scale (offset plus scale factors) that converts into
 * that unit. Lookups of a missing unit return null instead of throwing. Equality compares the key
 * sets and then each entry's offset and factors. Deep copies go through serialization, so
 * Serialize and Deserialize must agree on the "Version" and "CCX" keys.
 */
using Cyvirel.ImageMath;
using FenteRia;
using Mango;
using Mango.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mango.Data {

    public partial class UnitConversionTable : IValueEqualityComparable<UnitConversionTable>, IMangoSerializable, IDeepCopyable<UnitConversionTable> {

        private Dictionary<EPixelUnitType, SerializableLinearScaleInfo<double>> conversions;

        public UnitConversionTable() {
            conversions = new Dictionary<EPixelUnitType, SerializableLinearScaleInfo<double>>();
        }
        public bool ContainsKey(EPixelUnitType toType) {
            return conversions.ContainsKey(toType);
        }
        internal void Clear() {
            conversions.Clear();
        }
        internal void RemoveKey(EPixelUnitType unitType) {
            if (conversions.ContainsKey(unitType)) {
                conversions.Remove(unitType);
            }
        }

        public bool IsEmpty {
            get { return conversions.Keys.Count == 0; }
        }
        public ILinearScaleInfo<double> this[EPixelUnitType units] {
            get {
                if (conversions.ContainsKey(units)) {
                    return conversions[units];
                } else {
                    return null;
                }
            }
            // Stores a SerializableLinearScaleInfo built from the assigned value, so every entry
            // is of the type that Serialize writes under "CCX".
            set { conversions[units] = new SerializableLinearScaleInfo<double>(value); }
        }
        /// <summary>
        /// Get the scaling that converts to toUnit. Returns null if there is no conversion to that unit.
        /// </summary>
        /// <param name="toUnit"></param>
        /// <returns></returns>
        public ILinearScaleInfo<double> ConversionToUnits(EPixelUnitType toUnit) {
            if (!ContainsKey(toUnit)) {
                return null;
            }
            return this[toUnit];
        }
        public bool ValueEquals(UnitConversionTable rhs) {
            EPixelUnitType i;
            ILinearScaleInfo<double> lhsScaling;
            if (rhs == null || conversions.Keys.Count != rhs.conversions.Keys.Count) {
                return false;
            }
            // The counts already match here, so a key present on only one side makes both
            // differences non-empty; for {A,B} against {A,C} each difference holds one key and the
            // method returns false.
            if (!conversions.Keys.Except(rhs.conversions.Keys).Count().Equals(0) && !rhs.conversions.Keys.Except(conversions.Keys).Count().Equals(0)) {
                return false;
            }

            foreach (var type in conversions.Keys) {
                i = type;
                lhsScaling = this[i];
                var rhsScaling = rhs[i];
                // Offsets must match exactly with no tolerance, and the scale factors are compared
                // element by element.
                if (lhsScaling.Offset != rhsScaling.Offset || !lhsScaling.ScaleFactors.ElementsEqual(rhsScaling.ScaleFactors)) {
                    return false;
                }
            }
            return true;
        }
        public UnitConversionTable DeepCopy() {
            // Relies on a Serialize/Deserialize round trip, so any field not written there is lost
            // in the copy.
            return Serializer.DeepCopyOf(this) as UnitConversionTable;
        }
        public void Serialize(Serializer ser) {
            ser.Serialize(1, "Version");
            ser.Serialize(conversions, "CCX");
        }
        public void Deserialize(Serializer ser) {
            // The version number is read only to advance past it; its value does not change how
            // "CCX" is read.
            ser.Deserialize<int>("Version");
            conversions = ser.Deserialize<Dictionary<EPixelUnitType, SerializableLinearScaleInfo<double>>>("CCX");
        }
    }

}
