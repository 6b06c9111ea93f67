/*
 * Holds a spectral response table as wavelength/response pairs, with value comparison, deep copy
 * and versioned serialization. Serialize splits the pairs into parallel wavelength and response
 * arrays, and Deserialize joins them back together through GetPairs.
 */
using System;
using System.CodeDom;
using System.Linq;
using FenteRia;
using Mango.Serialization;

namespace Mango.Data
{
    /// <summary>
    /// Table of spectral responses
    /// </summary>
    [MangoSerializationAttribute(SerializeAs = "InstrumentResponsivity")]
    public partial class InstrumentResponsivity : IInstrumentResponsivity, IMangoSerializable,
        IValueEqualityComparable<InstrumentResponsivity>, IDeepCopyable<InstrumentResponsivity>
    {
        private const int VERSION = 1;

        /// <summary>
        /// Constructor. Store a copy of an array of Pair(wavelength,response)
        /// </summary>
        public InstrumentResponsivity(Pair<double, double>[] values)
        {
            // The array is cloned, so replacing slots in the caller's array afterwards leaves
            // Response unchanged; a null argument throws at the Clone call.
            Response = values.Clone() as Pair<double, double>[];
        }

        /// <summary>
        /// The wavelengths and their associated spectral response.
        /// </summary>
        public Pair<double, double>[] Response { get; set; }

        /// <see cref="IDeepCopyable.DeepCopy"/>
        public InstrumentResponsivity DeepCopy()
        {
            return (InstrumentResponsivity)Serializer.DeepCopyOf(this);
        }

        /// <summary>
        /// Value equality
        /// </summary>
        public bool ValueEquals(InstrumentResponsivity rhs)
        {
            // Pairs are compared in order with exact double equality on both wavelength and
            // response.
            return Response.SequenceEqualSafe(rhs.Response,
                new EqualityComparer<Pair<double, double>>((a, b) => a.First == b.First && a.Second == b.Second));
        }

        /// <inheritdoc />
        public void Serialize(Serializer ser)
        {
            // Both arrays are built from the same Response in the same order, so index i in each
            // belongs to the same pair.
            var wavelengths = Response.Select(r => r.First).ToArray();
            var responses = Response.Select(r => r.Second).ToArray();

            ser.Serialize(VERSION, k._1070953361);
            ser.Serialize(wavelengths, k._1071028395);
            ser.Serialize(responses, k._1071026250);
        }

        /// <inheritdoc />
        public void Deserialize(Serializer ser)
        {
            var ver = ser.Deserialize<int>(k._1070953361);
            if (ver == VERSION)
            {
                var wavelengths = ser.Deserialize<double[]>(k._1071028395);
                var responses = ser.Deserialize<double[]>(k._1071026250);
                Response = GetPairs(wavelengths, responses);
                return;
            }
            // Any version other than 1 ends here.
            throw new ArgumentOutOfRangeException(k._1071040465, String.Format(k._1104804438, ver));
        }

        /// <summary>
        /// Generate a Pair{double,double}[] from two double[] collections
        /// </summary>
        private Pair<Double, Double>[] GetPairs(double[] wave, double[] responses)
        {
            // Returns null when either array is null, when they are empty or when their lengths
            // differ, so a deserialized Response can be null.
            if ((wave == null) || (responses == null) ||
                wave.Length == 0 || wave.Length != responses.Length)
                return null;
            var ret = new Pair<Double, Double>[wave.Length];
            for (int i = 0; i < wave.Length; ++i)
            {
                // Fields are written in place in the new array, pairing wave[i] with responses[i].
                ret[i].First = wave[i];
                ret[i].Second = responses[i];
            }
            return ret;
        }
    }
}
