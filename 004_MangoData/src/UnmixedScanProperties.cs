using System;
using System.Collections.Generic;
using System.Linq;
using Mango.Serialization;
using Cyvirel.ImageMath.Impl;
using Cyvirel;


namespace Mango.Data
{
    /// <summary>
    /// Holds the per-component factors that convert unmixed counts to normalised counts, in the
    /// same order as the components. A null array means the scan is not unmixed.
    /// </summary>
    public partial class UnmixedScanProperties : IMangoSerializable
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="UnmixedScanProperties"/> class. This should be called with an array of components that are in the same order the cubeInfo was generated.
        /// </summary>
        /// <param name="unmixedToNormFactors"> The unmixed Count to Normalised Count factors for the unmixed image. </param>
        public UnmixedScanProperties(IEnumerable<double> unmixedToNormFactors)
        {
            // A null sequence leaves the factors null, so IsUnmixed reports false. An empty
            // sequence still counts as unmixed.
            if (unmixedToNormFactors != null)
                NormalizedUnitFactors = unmixedToNormFactors.ToArray();
        }

        public bool IsUnmixed { get { return (NormalizedUnitFactors != null); } }

        public double[] NormalizedUnitFactors { get; private set; }


        public void Serialize(Serializer ser)
        {
            ser.Serialize(VersionNum, "Version");
            ser.Serialize(NormalizedUnitFactors, "UnmixedToNormFactors");
        }

        /// <summary>
        /// Only version 1 is readable. Any other stored version throws rather than loading factors
        /// that may be laid out differently.
        /// </summary>
        public void Deserialize(Serializer ser)
        {
            int vn = ser.Deserialize<int>("Version");
            switch (vn)
            {
                case VersionNum:
                    NormalizedUnitFactors = ser.Deserialize<double[]>("UnmixedToNormFactors");
                    break;
                default:
                    throw SerializerUtilities.MakeBadVersionException(this, vn, null);
            }
        }

        private const int VersionNum = 1;
    }
}
