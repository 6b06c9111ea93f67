using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Cyvirel.ImageMath;
using FenteRia;
using Mango.Serialization;

namespace Mango.Data
    {
    /// <summary>A digitized spectral measurement on a 2D pixel grid.</summary>
    /// <remarks>Cubes are expected to be immutable.  It is not checked, but no .Cube method should modify Data.</remarks>
    /// <seealso cref="CubeInfo" />
    [MangoSerialization( SerializeAs = "Mango.Data.Cube" )]
    public partial class Cube : ICube, IMangoSerializable
    {
        #region membership

        Array _data;
        ICubeInfo _info;

        /// <summary>Build from existing data in memory.</summary>
        /// <param name="data">Must be (Sample X, Sample Y, Layer)</param>
        /// <param name="info">Description of data. First two array dimensions must match image size.</param>
        /// <remarks>Code in the AppDataLibrary uses this constructor.</remarks>
        public Cube( Array data, ICubeInfo info )
            {
            Data = data;
            Info = info;
            }

        /// <summary>Raw data with index order (x, y, layer).</summary>
        /// <remarks>This data is in fact a 3-dimensional rectilinear array with rule A[x,y,layer].
        ///  Yes, length is reported in this order, and it breaks the common rule of (rows, columns).
        ///  Thus, x is the first index, not the second as in matrices.  Although strange at first
        ///  glance, this is consistent with the conventional X, Y, CHANNEL ordering of dimensions.
        ///</remarks>
        /// <seealso cref="GetValueAt(Point, int)" />
        /// <seealso cref="GetSignalsAt(Point)" />
        public Array Data
            {
            get { return _data; }
            private set { _data = value; }
            }

        /// <summary>Metadata about the image.</summary>
        /// <remarks>In some cases, metadata is not available for a cube.  These cases are documented in
        ///  the remarks for the constructor.  In cases where meta data does not exist, a non-null
        ///  CubeInfo may be returned, but the information is all default.
        /// </remarks>
        public ICubeInfo Info
            {
            get { return _info; }
            private set { _info = value; }
            }

        #endregion
        #region save load

        /// <summary>Read an IM3 file from disk.</summary>
        /// <param name="filename">Must have an extension of .im3, or an exception is thrown.</param>
        public static Cube FromIm3( string filename )
            {
            // The extension check ignores case, so ".IM3" is accepted. A filename with no
            // extension is rejected.
            if (Path.GetExtension(filename).ToLowerInvariant() == ".im3")
                {
                    return ArchiveUtils.ReadCube(filename);
                }
            else
                   throw new ArgumentException("filename must have IM3 extension.");
            }

        /// <summary>Write this cube to an ZIP/XML archive.</summary>
        /// <remarks>This uses the Zlib implementation that is part of this .Net library, which may be
        ///  interoperable with third party tools, but cannot be guaranteed.  Third party tools may not be able
        ///  to use the IM3 archive since some data is stored uncompressed.</remarks>
        /// <param name="filename">Must have an extension of .im3, or an exception is thrown.</param>
        public void SaveAsIm3( string filename )
            {
            SaveAsIm3(filename, null);
            }
        
        /// <summary>Write this cube to an ZIP/XML archive with a thumbnail.</summary>
        /// <remarks>This uses the Zlib implementation that is part of this .Net library, which may be
        ///  interoperable with third party tools, but cannot be guaranteed.  Third party tools may not be able
        ///  to use the IM3 archive since some data is stored uncompressed.</remarks>
        /// <param name="filename">Must have an extension of .im3, or an exception is thrown.</param>
        /// <param name="thumbnail">A quick view of the hyperspectral data</param>
        public void SaveAsIm3( string filename , System.Drawing.Bitmap thumbnail) 
        {
            if (Path.GetExtension(filename).ToLowerInvariant() == ".im3")
            {
                ArchiveUtils.WriteCube(this, filename, thumbnail);
            }
            else
                throw new ArgumentException("filename must have IM3 extension.");

        }

        #endregion
        #region public methods (requirements)

        /// <summary>Create an independant duplicate of this cube.</summary>
        /// <returns>Value semantics: the returned object and the original may coexist independently (save for huge data sizes.)</returns>
        public ICube DeepCopy(  )
            {
            // Copying goes through a serialize-and-deserialize round trip. OD data therefore
            // passes through short packing, so the copy can differ from the original by the
            // rounding and clamping described in MakeScaledDataArray.
            return Serializer.DeepCopyOf(this) as Cube;
            }

        /// <summary>Retrieve a spectral sample at a specified location.</summary>
        /// <remarks>At the moment, this method is effeciently defined only for 1 or ImageInfo.Layers in accordance with this cube's units.</remarks>
        /// <param name="xy">Image pixel location.  The data is valid if it falls within the bounds of Info.ImageSize.</param>
        /// <param name="channel">Which layer of spectral data.  The data is valid if it falls within the bounds of Info.Layers.</param>
        /// <returns>A value equal to the spectral data at the specified location (in units per Info.PixelUnits.)
        /// Returns null if no data is available.</returns>
        public object GetValueAt( Point xy, int channel )
            {
            if (Data != null)
                return Data.GetValue(xy.Y, xy.X, channel);
            return null;
            }

        /// <summary>Retrieve the spectral data at a specified location.</summary>
        /// <param name="xy">Image pixel location.  The data is valid if it falls within the bounds of Info.ImageSize.</param>
        /// <exception name="System.ArgumentOutOfRangeException">Data was an unexpected type.</exception>
        /// <returns>A value equal to the spectral data at the specified location.</returns>
        public float[] GetSignalsAt( Point xy )
            {
            // The switch is on the type declared in Info, not on the runtime type of Data. If Data
            // is a different type, the cast below yields null.
            switch ( System.Type.GetTypeCode(Info.ElementType) )
                {
                case TypeCode.Byte:
                    return FenteRia.ArrayUtil.LayerValues(Data as Byte[, ,], xy).Select(a => ( float ) a).ToArray();
                case TypeCode.UInt16:
                    return FenteRia.ArrayUtil.LayerValues(Data as UInt16[, ,], xy).Select(a => ( float ) a).ToArray();
                case TypeCode.Single:
                    return FenteRia.ArrayUtil.LayerValues(Data as Single[, ,], xy);
                default:
                    throw new ArgumentOutOfRangeException("Unexpected data type.");
                }
            }
        #endregion
        #region serialization

        /// <summary>Method of IMangoSerializable (used for binary archive).</summary>
        /// <param name="ser">Serialization interpreter</param>
        public void Serialize( Serializer ser )
            {
            // The field order here must match Deserialize: version, then Info, then Data. Info has
            // to come first because unpacking the data reads Info.ElementType.
            ser.Serialize(CURRENT_VERSION, "version");
            ser.Serialize(Info, "Info");

            ScaledArray data = MakeScaledDataArray(Data);
            ser.Serialize(data, "Data");
            }

        /// <summary>Method of IMangoSerializable (used for binary archive).</summary>
        /// <param name="ser">Serialization interpreter</param>
        public void Deserialize( Serializer ser )
            {
            // Only one version exists, so the value is read to advance the stream and is otherwise
            // ignored.
            ser.Deserialize<int>("version");
            Info = ser.Deserialize<ICubeInfo>("Info");
            var scaledData = ser.Deserialize<ScaledArray>("Data");
            // Info must already be set by this point, because ProcessScaledDataArray picks the
            // target type from it.
            Data = ProcessScaledDataArray(scaledData);
            }

        internal static double OdScaleFactor { get { return 10000.0; } }

        /// <summary>
        /// Builds the archive form of the data. Only OD cubes whose native units are optical
        /// density are packed into short integers scaled by OdScaleFactor; every other cube is
        /// stored as is with a factor of 1.0.
        /// </summary>
        internal ScaledArray MakeScaledDataArray( Array a )
            {
            ScaledArray sa = new ScaledArray();

            if ( Info.OD && Info.NativePixelUnits == EPixelUnitType.pu_OpticalDensity )
                {
                //scale value converts (possibly) fractional 32-bit float into integer values, supports 1 part in 10000 accuracy
                // which is enough for OD since its noise tolerant

                short[,,] compressedHyperspectralCubeData = null;
                // Each float is multiplied by 10000 and clamped to the short range, so 0.1234 OD
                // is stored as 1234. Values beyond about ±3.2767 OD saturate at short.MinValue or
                // short.MaxValue and cannot be recovered on load.
                Transform.ScaleCube( ref compressedHyperspectralCubeData, Data as float[, ,], OdScaleFactor, 1.0, short.MinValue, short.MaxValue, true );
                sa.Array = compressedHyperspectralCubeData;
                sa.ScalingFactor = OdScaleFactor;
                }
            else
                {
                sa.Array = Data;
                sa.ScalingFactor = 1.0;
                }

            // The element type code is taken from the array actually stored, so an OD cube records
            // Int16 here even though Info.ElementType is Single. ProcessScaledDataArray relies on
            // that mismatch to know it must unpack.
            sa.ArrayElementTypeCode = System.Type.GetTypeCode(sa.Array.GetType().GetElementType());
            return sa;
            }

        /// <summary>
        /// Reverses MakeScaledDataArray. A stored short array is divided by its ScalingFactor back
        /// into floats; anything else is returned unchanged.
        /// </summary>
        internal Array ProcessScaledDataArray( ScaledArray a )
            {
            Array compressedData;
            var targetType = System.Type.GetTypeCode(Info.ElementType);

            //scale data, if we need to
            if ( NeedScalingOrTypeConversion(a, targetType) )
                {
                // The only packed form this method can unpack is short. If a.Array is some other
                // type, the cast gives null.
                compressedData = a.Array as short[, ,];

                if ( targetType == TypeCode.Single )
                    {
                    float[,,] uncompressedHyperspectralData = null;
                    // Dividing by the stored ScalingFactor turns 1234 back into 0.1234. The result
                    // keeps the 1-in-10000 resolution of the packed form.
                    Transform.ScaleCube( ref uncompressedHyperspectralData, compressedData as short[, ,], 1.0, a.ScalingFactor, float.MinValue, float.MaxValue, false );
                    return uncompressedHyperspectralData;

                    }
                else
                    throw new System.Exception(
                        String.Format("Don't know how to rescale data with element type = {0}", targetType));
                }
            else
                return a.Array;
            }

        /// <summary>
        /// Conversion is needed when the data was scaled, or when the stored element type differs
        /// from the one Info declares. Either condition alone is enough.
        /// </summary>
        internal bool NeedScalingOrTypeConversion( ScaledArray a, TypeCode targetType )
            {
            //dumb things can happen with floating point
            if ( a.ScalingFactor != 1 )
                return true;

            return a.ArrayElementTypeCode != targetType;
            }
        #endregion
        const int CURRENT_VERSION = 1;

        #region private
        static string unitNameFixWedgeCorrection( string name )
            {
            //there are archives which contain already forgotten the ultra-fast acquisition mode wedge correction
            const string UltraFastPixelPeriodKey = "Wedge Corrected (Ultra-Fast seconds/Pixel)";

            // Archives that stored the older ultra-fast unit name are mapped to the shorter name.
            // Any other name is returned as is.
            if ( NameHelpers.NamesMatch(name, UltraFastPixelPeriodKey) )
                return "Wedge Corrected (Ultra-Fast)";

            return name;
            }

        static string getFixedFilterName( FilterPair filter )
            {
            return filter == null ? string.Empty : filter.ExcitationFilter.FixedFilter.Name;
            }
        
        static string getEmissionFixedFilterName( FilterPair filter )
        {
            return filter == null ? string.Empty : filter.EmissionFilter.FixedFilter.Name;
        }
        #endregion


        /// <summary>
        /// Builds a raw, non-OD cube directly from an image array. Every layer gets a zero entry in
        /// the second wavelength argument, and the result has an unknown imaging mode, no camera or
        /// instrument settings, and an empty image ID.
        /// </summary>
        internal static Cube FromImageArray( Array thumbnail, string filename, float[] channelNominalWavelengths, Type elementType, EImageFormat format, DateTime aquiredTime )
        {
            // Must come first to determine thumbnail image size:
            var sz = ArrayUtil.Size(thumbnail);

            // Easy stuff:
            var name = System.IO.Path.GetFileNameWithoutExtension(filename);
            // There must be exactly one nominal wavelength per layer in the thumbnail. The layer
            // count is taken from this array, not from the image itself.
            var layers = (uint)channelNominalWavelengths.Length;
            var elementPixelUnit = EPixelUnitType.pu_Raw;

            // Spectral segment:
            var spectralSegment = SpectralHelpers.SegmentBasisFromPartialInformation(channelNominalWavelengths, new float[layers]);
            var spectralSegmentArray = new SpectralSegmentBasis[] { spectralSegment };
            var scalingTable = SpectralHelpers.UnitScalingForSegments(spectralSegmentArray, elementPixelUnit);
            
            var resampleSettings = ResampleSettings.Unity;

            var info = new CubeInfo(sz, layers, resampleSettings, filename, name,
                /*isOD=*/false, /*im3FromTiff=*/false, format,
                /*imagingMode=*/EImagingMode.im_Unknown, /*elementType=*/elementType, 
                /*nativePixelUnits=*/elementPixelUnit, 
                scalingTable, spectralSegmentArray, 
                /*cameraSettings=*/null, 
                /*instrumentConfiguration=*/null, 
                aquiredTime, /*imageID=*/Guid.Empty, null, string.Empty);

            return new Cube(thumbnail, info);
        }

        internal class ScaledArray : IMangoSerializable
            {
            public double ScalingFactor { get; set; }

            public Array Array { get; set; }

            public TypeCode ArrayElementTypeCode { get; set; }

            public void Serialize( Serializer ser )
                {
                ser.Serialize(1, "version");
                ser.Serialize(ScalingFactor, "ScalingFactor");
                ser.Serialize(ArrayElementTypeCode, "ElementType");
                ser.Serialize(Array, "Array");
                }

            public void Deserialize( Serializer ser )
                {
                // Version 1 is the only format this nested type has written. Any other version is
                // rejected here, before any further fields are read.
                int version = ser.Deserialize<int>("version");
                if ( version != 1 )
                    throw new ArgumentOutOfRangeException("version", String.Format("Unsupported version {0}.", version));

                ScalingFactor = ser.Deserialize<double>("ScalingFactor");
                ArrayElementTypeCode = ser.Deserialize<TypeCode>("ElementType");
                // The stored type code decides which array type is read back. Int16 can appear
                // here only through the OD packing path.
                switch ( ArrayElementTypeCode )
                    {
                    case TypeCode.Byte:
                        Array = ser.Deserialize<byte[, ,]>("Array");
                        break;
                    case TypeCode.UInt16:
                        Array = ser.Deserialize<ushort[, ,]>("Array");
                        break;
                    case TypeCode.Int16:
                        Array = ser.Deserialize<short[, ,]>("Array");
                        break;
                    case TypeCode.Single:
                        Array = ser.Deserialize<float[, ,]>("Array");
                        break;
                    default:
                        throw new ArgumentException(String.Format("Unsupported element type {0}.", ArrayElementTypeCode));
                    }
                }
            }
    }
}
