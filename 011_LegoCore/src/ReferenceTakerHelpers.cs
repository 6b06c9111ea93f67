/*
 * Supplies the shared pieces for reference-acquisition tasks and for models that show stored
 * references. ReferenceHelperBase is the base of the reference-taking tasks: it holds the scanner,
 * collects failure messages, and passes on status and news from inner acquisition objects.
 * ReferenceModel is the base for reference views: subclasses supply the objective/filter pairs and
 * metadata. It provides lookups over those pairs and a flatness score. It also renders a
 * shading-assessment TIFF into a bitmap, optionally watermarked, and falls back to a black image
 * when the file is missing.
 */
#region using ...

using System;
using System.Collections.Generic;
using System.IO;


#endregion using ...

namespace Lego.Core
{
    using Data     = Mango.Data;
    using Acq      = Lego.Acquisition;
    using Util     = FenteRia;
    /// <summary>
    /// Runs as a PRIMARY instrument task; subclasses implement ProcessImpl and use m_scanner for
    /// acquisition.
    /// </summary>
    public abstract class ReferenceHelperBase : Data.InstrumentTask<Data.IInstrumentTask>
    {
        protected         Acq.ILegoSlideScanner m_scanner;

        protected ReferenceHelperBase( Acq.ILegoSlideScanner scanner, string name, string descr )
            : base( Data.InstrumentTaskType.PRIMARY, name, descr )
        {
            m_scanner = scanner;
        }

        /// <summary>
        /// Run-time estimates that the reference-taker constructors pass to UpdateEstimatedRunTime,
        /// one per kind of reference run.
        /// </summary>
        internal static int BrightfieldReferenceEstimatedTime => 191;
        internal static int CodexReferenceEstimatedTime => 264;
        internal static int MotifReferenceEstimatedTime => 1257;
        internal static int AllSlidesReferenceEstimatedTime => 1847;

        /// <summary>
        /// Stays null until a subclass's ProcessImpl assigns a fresh list, so readers see only the
        /// failures of the latest run.
        /// </summary>
        List<string> m_referenceFailures;
        public List<string> ReferenceFailures
        {
            get => m_referenceFailures;
            protected set => m_referenceFailures = value;
        }

        #region Protected members ...

        /// <summary>
        /// These two wrappers exist so they can be attached as handlers to an inner taker's events,
        /// re-raising its messages as this task's own.
        /// </summary>
        protected void OnStatusDetails( string details ) => FireStatusDetailsEvent( details );
        protected void OnNewsEvent    ( string      news ) => FireNewsEvent    ( news );

        #endregion Protected members ...
    }

    public abstract class ReferenceModel
    {
        Acq.ILegoSlideScanner m_scanner;
        byte[,]               m_watermark;
        bool                  m_secretMode;

        #region Properties ...

        public abstract ReferenceType       ReferenceTypeOf { get; }
        public abstract Data.CameraSettings AcquisitionCameraSettings { get; }
        public abstract DateTime?           AcquisitionDate { get; }
        public abstract bool                Available { get; }
        public abstract  float?             ExposureTime { get; }
        public abstract List<ObjectiveFilterPair> LegalObjectiveFilterPairs { get; }

        public abstract bool StoreHasReferences { get; }

        #endregion Properties ...

        #region Operations ...

        public abstract void ExportReferences( string exportFolder );

        public abstract System.Drawing.Bitmap ShadingResponseImage(
            string objectiveName, string filterName, bool withWatermark );

        #endregion Operations ...

        #region Constructor ...

        public ReferenceModel( Acq.ILegoSlideScanner scanner, bool secretMode = false )
        {
            Scanner = scanner;
            SecretMode = secretMode;

            // The watermark is loaded lazily on first use of the Watermark property, not here.
            m_watermark = null;
        }
        #endregion Constructor ...

        #region Members used by implementations ...

        protected Acq.ILegoSlideScanner Scanner
        {
            get => m_scanner;
            private set => m_scanner = value;
        }


        public bool SecretMode
        {
            get => m_secretMode;
            private set => m_secretMode = value;
        }


        public virtual float? PeakCounts { get; } = null;
        public virtual double? Responsivity { get; } = null;
        public virtual float? FittedFlatness { get; } = null;

        ushort AssessmentWidth => 0xC8B;
        /// <summary>
        /// On first read, draws the watermark resource onto a 24-bit RGB bitmap of the same size.
        /// It then reads the pixels as a BGR array and keeps only plane 0, caching that plane in
        /// m_watermark for later calls.
        /// </summary>
        protected byte[,] Watermark
        {
            get
            {
                if( m_watermark == null )
                {
                    using( var watermark = LegoCore.Properties.Resources.Watermark )
                    using( var combined = new System.Drawing.Bitmap( watermark.Width, watermark.Height, 
                        System.Drawing.Imaging.PixelFormat.Format24bppRgb ) )
                    {
                        using( var g = System.Drawing.Graphics.FromImage( combined ) )
                        {
                            // Drawing onto a Format24bppRgb canvas turns whatever pixel format the
                            // resource has into the 3-byte layout the BGR extraction expects.
                            g.DrawImage( watermark, System.Drawing.Point.Empty );
                        }

                        var argbatoms = Mango.Views.ImageViewUtils.GetBgrArray( combined,
                            new System.Drawing.Rectangle( System.Drawing.Point.Empty, watermark.Size ) );

                        Cyvirel.ImageMath.General.ExtractPlane( ref m_watermark, argbatoms, 0 );
                    }
                }

                return m_watermark;
            }
        }


        /// <summary>
        /// Builds a new black bitmap on every read, sized to the scanner's virtual sensor patch, so
        /// the missing-reference image matches the size of a real one.
        /// </summary>
        protected System.Drawing.Bitmap UnavailableReferenceImage
        {
            get
            {
                var size = Scanner.VirtualSensorPatch.Size;

                var bitmap = new System.Drawing.Bitmap( size.Width, size.Height );
                var g = System.Drawing.Graphics.FromImage( bitmap );

                g.FillRectangle( System.Drawing.Brushes.Black,
                    new System.Drawing.Rectangle( System.Drawing.Point.Empty, size ) );

                return bitmap;
            }
        }

        /// <summary>
        /// These lookups scan LegalObjectiveFilterPairs with List.Find, so the first matching pair
        /// wins when names or objects repeat, and each call reads the property afresh.
        /// </summary>
        internal Data.Objective GetObjectiveFromName( string name ) 
            => LegalObjectiveFilterPairs.Find( p => p.ObjectiveName == name ).Objective;
        internal Data.ExcitedFilterPair GetFilter( string fpname ) 
            => LegalObjectiveFilterPairs.Find( p => p.FilterDisplayName == fpname ).FilterPair;
        internal string GetScanResolutionName( Data.Objective o ) 
            => LegalObjectiveFilterPairs.Find( p => p.Objective == o ).ScanResolutionName;
        internal string GetFilterDisplayName( Data.ExcitedFilterPair pair ) 
        {
            return LegalObjectiveFilterPairs.Find( p => p.FilterPair == pair ).FilterDisplayName;
        }

        /// <summary>
        /// Splits the response into strip pairs using AssessmentWidth and 10 and assesses their
        /// non-uniformity with 19. It returns the smaller of the two resulting values as a float. A
        /// null response yields null instead of a score.
        /// </summary>
        protected float? FittedShadingError( ushort[,] ShadingResponse )
        {
            if( ShadingResponse != null )
            {
                var StripPairDict = global::Scanner.Data.FLShadingValidator.CreateStripPairs(
                    ShadingResponse, AssessmentWidth, 10 );

                var allStripNonUniformity = new Util.Pair<double, double>( 0.0, 0.0 );

                allStripNonUniformity = global::Scanner.Data.FLShadingValidator.AssessStripNonUniformity(
                    StripPairDict.Values, 19 );

                // For example, assessment results of 0.04 and 0.07 give a fitted error of 0.04.
                return (float) Math.Min( allStripNonUniformity.First, allStripNonUniformity.Second );
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Path comes from ReferenceUtils.AssessmentImagePath for the given filter, objective and
        /// acquisition type; RenderShadingResponseImage always asks for SHADING_ASSESSMENT.
        /// </summary>
        protected string ShadingResponseImageFile( Data.ExcitedFilterPair filter,
            Data.Objective obj, global::Scanner.Data.AcquisitionType typ )
        {
            return global::Scanner.Acquisition.ReferenceUtils.AssessmentImagePath( filter, obj, typ );
        }

        public virtual System.Drawing.Bitmap UpdateReferenceImage( string objectiveName, bool useRawData ) // Need to keep for legacy, at least for now
        {
            throw new NotImplementedException( "Use the other UpdateReferenceImage method" );
        }
        /// <summary>
        /// Both base overloads throw NotImplementedException, so only a subclass override returns
        /// an image.
        /// </summary>
        public virtual System.Drawing.Bitmap UpdateReferenceImage( string objectiveName, string filterName )
        { throw new NotImplementedException( "Don't use this method" ); }

        /// <summary>
        /// flatness is written only when the assessment file exists; otherwise the caller's value
        /// is left as it was and the black unavailable image is returned.
        /// </summary>
        protected System.Drawing.Bitmap RenderShadingResponseImage( Data.Objective objective,
            Data.ExcitedFilterPair filterPair, bool withWatermark, ref float? flatness )
        {
            ushort[ , ] ShadingResponse;
            var filename = ShadingResponseImageFile(
                filterPair, objective, global::Scanner.Data.AcquisitionType.SHADING_ASSESSMENT );

            if( File.Exists( filename ) )
            {
                // Read fills ShadingResponse from the TIFF; the array is then used both for the
                // flatness score and for the displayed image.
                Mango.Tiff.Support.Read( filename, out ShadingResponse );

                // Flatness is computed from the raw response before either branch rescales it, so
                // the watermark choice does not change the score.
                flatness = FittedShadingError( ShadingResponse );

                byte[ , ] colorImg = null;
                if( withWatermark )
                {
                    // Apply watermark.
                    float[ , ] floatResponse = null;
                    Cyvirel.ImageMath.General.ToFloat( ref floatResponse, ShadingResponse );
                    // The watermark path works in float: the response is rescaled with 1.0,
                    // AssessmentWidth, 0.0 and 2.0, then blended with the cached watermark plane
                    // over the byte range 0xC8 to 0xDC.
                    Cyvirel.ImageMath.Transform.Scale( ref floatResponse, floatResponse, 1.0f,
                                                   AssessmentWidth, 0.0f, 2.0f );

                    colorImg = global::Scanner.Data.ImageProcessingUtils.ApplyWatermark( floatResponse,
                        Watermark, new FenteRia.Range<byte>( 0xC8, 0xDC ) );

                    return Mango.Views.ImageViewUtils.ConvertByteArrayToBitmap( colorImg );
                }
                else
                {
                    // Without a watermark, the ushort response is rescaled in place with 200,
                    // AssessmentWidth, 0 and 255, and then narrowed to bytes for the bitmap.
                    Cyvirel.ImageMath.Transform.Scale( ref ShadingResponse, ShadingResponse,
                        (ushort) 200, AssessmentWidth, (ushort) 0, (ushort) 255 );

                    Cyvirel.ImageMath.General.ToByte( ref colorImg, ShadingResponse );

                    return Mango.Views.ImageViewUtils.ConvertByteArrayToBitmap( colorImg );
                }
            }
            else
            {
                return UnavailableReferenceImage;
            }
        }
        #endregion Members used by implementations
    }
}
