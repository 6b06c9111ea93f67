using Cyvirel.ImageMath;
using Mango.Data;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Cyvirel.ClassifierData;
using FenteRia;

namespace Mango.Views
{
    /// <summary>
    ///     This class wraps a VAN so it can be passed around instead of passing around a bunch of discrete data objects.
    ///     
    ///     This is a "Shared" object and is not generally thread safe.  
    ///     The goal is to make it as simple as possible to share the same object between, for instance, 
    ///         - a thumbnail generator, 
    ///         - a population analysis object
    ///         - a detail generator
    ///         - a row data collector
    ///         - etc, 
    ///     so each object doesn't have to request all this data on its own.  
    /// 
    ///     Also, this object gets column data added dynamically (its not a static argument list)
    ///     
    /// </summary>
    public partial class SharedRowData
    {
        public SharedRowData(SnapshotVan van)
        {
            SetVan(van);
        }

        #region Internal properties
        /// <summary>
        /// The VAN
        /// </summary>
        public SnapshotVan SnapshotVan
        {
            get { return m_snapshotVan; }
        }
        private void SetSnapshotVan( SnapshotVan a )
        {
            m_snapshotVan = a;
        }

        private IEnumerable<CoordinateSpace> GetAvailableCoordinateSpaces()
        {
            List<CoordinateSpace> list = new List<CoordinateSpace>()
            {
                CoordinateSpace.Pixels
            };

            if (SnapshotVan != null && SnapshotVan.GetCubeInfo() != null && SnapshotVan.GetCubeInfo().InstrumentConfiguration != null)
            {
                if (SnapshotVan.GetCubeInfo().InstrumentConfiguration.MicronsPerPixel.HasValue == true)
                {
                    list.Add(CoordinateSpace.Microns);
                }
            }

            return list;
        }

        public CoordinateSpace CoordinateSpace
        {
            get
            {
                return m_coordinateSpace;
            }
            set
            {
                // Only Pixels is always allowed. Microns also needs the cube's instrument
                // configuration to report a microns-per-pixel value.
                if (GetAvailableCoordinateSpaces().Contains(value) == false)
                {
                    throw new ArgumentException(String.Format("Coordinate space {0} is not available", value));
                }

                // Setting the current value again is a no-op, so the calculator and the cached
                // area table survive.
                if (value != CoordinateSpace)
                {
                    switch (value)
                    {
                        case CoordinateSpace.Microns:
                            {
                                var cubeInfo = SnapshotVan.GetCubeInfo();
                                // A missing sample location becomes the origin, so micron
                                // positions are then relative to the image corner.
                                PointD sampleLocation = cubeInfo.SampleLocation == null ? PointD.Empty : cubeInfo.SampleLocation.Value.XY;
                                double micronsPerPixel = cubeInfo.InstrumentConfiguration.MicronsPerPixel.Value;
                                m_coordinateCalculator = new MicronCalculator(sampleLocation, micronsPerPixel);
                            }
                            break;
                        case CoordinateSpace.Pixels:
                            m_coordinateCalculator = new PixelCalculator();
                            break;
                        case CoordinateSpace.Undefined:
                            throw new ArgumentException("Cannot set coordinate space to undefined");
                        default:
                            throw EnumUtils.UnrecognizedException(value, "value");
                    }
                    m_coordinateSpace = value;

                    // The area-normalization table depends on units, so it is dropped and rebuilt
                    // through the handler on next access.
                    m_areanormByAncestorClass = null;
                }
                else
                {
                    return;
                }
            }
        }

        public string[] AvailableClasses
        {
            get
            {
                return GetClassNames( SnapshotVan );
            }
        }

        public Dictionary<string, float[,]> ComponentTable
        {
            get
            {
                if ( m_componentTable == null )
                {
                    m_componentTable = MakeComponentTable();
                }
                return m_componentTable;
            }
        }

        public string[] AllComponents
        {
            get
            {
                if ( SnapshotVan == null )
                {
                    return new string[0];
                }

                return SnapshotVan.GetComponentNames().ToArray();
            }
        }

        public ICalculateCoordinates CoordinateCalculator
        {
            get
            {
                return m_coordinateCalculator;
            }
        }

        private AreaNormalizationTableHandler GetAreaNormalizationTableHandler()
        {
            return m_arenFn;
        }
        public AreaNormalizationTableHandler AreaNormalizationTableHandler
        {
            set
            {
                m_arenFn = value;
            }
        }

        /// <summary>
        /// Mapping from cell-comptype to area (complicated to understand.  Sorry)
        /// </summary>
        public Dictionary<string, float> AreaNormalizationByClass
        {
            get
            {
                if ( m_areanormByAncestorClass == null )
                {
                    // The handler must be supplied through the setter before this is read, or this
                    // throws.
                    if ( GetAreaNormalizationTableHandler() == null )
                    {
                        throw new NotImplementedException( "Add the area normalization table handler with the collection process with AreaNormalizationTableHandler." );
                    }
                        
                    m_areanormByAncestorClass = GetAreaNormalizationTableHandler()();
                }
                return m_areanormByAncestorClass;
            }
        }

        public Dictionary<int, string> IdToComponent
        {
            get
            {
                if ( comp_by_id == null )
                {
                    comp_by_id = new Dictionary<int, string>();
                    int j = 0;
                    if ( AllComponents != null )
                    {
                        foreach ( string name in AllComponents )
                        {
                            // Ids are positions in the VAN's component order, starting at 0.
                            comp_by_id[ j++ ] = name;
                        }
                    }
                }
                return comp_by_id;
            }
        }

        public Rectangle ImageExtent
        {
            get
            {
                // An empty rectangle means "not yet loaded". If the cube has zero size, the
                // rectangle stays empty and this is retried on each access.
                if ( m_imageRect.IsEmpty && SnapshotVan != null )
                {
                    ICubeInfo cubeInfo = SnapshotVan.GetCubeInfo();
                    if ( cubeInfo != null )
                    {
                        m_imageRect = new Rectangle( 0, 0, (int)cubeInfo.Width, (int)cubeInfo.Height );
                    }
                }
                return m_imageRect;
            }
        }

        public IEnumerable<RegionWrapper> ProcessRegions
        {
            get
            {
                List<RegionWrapper> regions = new List<RegionWrapper>();

                if (SnapshotVan != null)
                {
                    if (SnapshotVan.ProcessRegions != null)
                    {
                        regions.AddRange(SnapshotVan.ProcessRegionsAsROI.Cast<RegionWrapper>());
                    }
                }

                return regions;
            }
        }

        public ClassObjectRegionCollection ClassObjects
        {
            get
            {
                // An empty cached collection is rebuilt too, so a field with no class regions
                // queries the VAN on every access.
                if ( m_classObjects == null
                     || m_classObjects.Count == 0 )
                {
                    // Get the class objects from the VAN
                    if ( SnapshotVan != null )
                    {
                        m_classObjects = new ClassObjectRegionCollection();
                        m_classObjects.AddRegions( ClassObjectRegion.SortByClassNameAndRenumber( SnapshotVan.GetClassifiedRegions(), AvailableClasses ) );
                    }
                }
                return m_classObjects;
            }
        }

        public IEnumerable<RegionWrapper> Objects
        {
            get
            {
                if ( m_objects == null
                     && SnapshotVan != null )
                {
                    m_objects = new List<RegionWrapper>();
                    var cc = SnapshotVan.GetCellCompartments();
                    if ( cc != null )
                    {
                        // Only valid whole-cell compartments are kept; other compartment types are
                        // dropped.
                        m_objects.AddRange( cc.Where( a =>
                        {
                            switch ( a.Type )
                            {
                                case CellCompartment.CompartmentType.Nucleus:
                                    return a.IsValid;
                                default:
                                    return false;
                            }
                        } ).Cast<RegionWrapper>() );
                    }
                }
                return m_objects;
            }
        }

        public IEnumerable<RegionWrapper[]> Cells
        {
            get
            {
                if ( m_cells == null
                     && SnapshotVan != null )
                {
                    var cc = SnapshotVan.GetCellCompartments();
                    if ( cc != null )
                    {
                        if ( cc.Count > 0 )
                        {
                            Dictionary<int, RegionWrapper[]> cells = new Dictionary<int, RegionWrapper[]>();
                            foreach ( var com in cc )
                            {
                                if ( com.IsValid )
                                {
                                    int id = com.IdNumber;
                                    if ( cells.ContainsKey( id ) == false )
                                    {
                                        // Each cell id owns a three-slot array indexed by
                                        // compartment type. A duplicate type for the same id
                                        // overwrites the earlier slot.
                                        cells[ id ] = new RegionWrapper[ 3 ];
                                    }
                                    cells[ id ][ (int)com.Type ] = com;
                                }
                            }
                            // Ids that have compartments but no valid Cell entry are discarded.
                            m_cells = cells.Values.Where( a => a[ (int)CellCompartment.CompartmentType.Nucleus ] != null ).ToList();
                        }
                    }
                }
                // When nothing was loaded, a new empty list is returned each time and nothing is
                // cached.
                return m_cells == null ? new List<RegionWrapper[]>() : m_cells;
            }
        }
        public IReadOnlyList<string[]> PhenotypeNames
        {
            get
            {
                // The field starts as an empty list rather than null, so the first access does not
                // build the table. It is built only after ClearPhenotypeTables or SetVan nulls it.
                if ( m_phenotypes == null )
                {
                    var table = PhenotypeResultsTable;
                    m_phenotypes = table != null && table.SchemaIds != null ?
                        PhenotypeResultsTable.SchemaIds.Select( a => table.GetResults( a ) ).Select( a => a.Select( r => r.Phenotype.Name ).Distinct().OrderBy( a2 => a2 ).ToArray() ).ToList() :
                        new List<string[]>();
                }
                return m_phenotypes;
            }
        }

        public IReadOnlyList<Guid> PhenotypeSchemaIds
        {
            get
            {
                if ( PhenotypeResultsTable == null || PhenotypeResultsTable.SchemaIds == null )
                {
                    return new List<Guid>();
                }
                return PhenotypeResultsTable.SchemaIds.ToList();
            }
        }

        public PhenotypeResultCollectionTable PhenotypeResultsTable
        {
            get
            {
                if ( SnapshotVan != null )
                {
                    return SnapshotVan.GetPhenotypes();
                }
                return null;
            }
        }

        /// <summary>
        /// assumes all channels have the same units
        /// </summary>
        public string Units
        {
            get
            {
                string units = string.Empty;
                if ( SnapshotVan != null )
                {
                    if ( SnapshotVan.GetComponentCount() > 0 )
                    {
                        // Units come from component 0 only.
                        units = MsiProperNames.PublicName( SnapshotVan.GetComponent( 0 ).NativePixelUnits );
                    }
                }
                return units;
            }
        }

        public ColocCartContents ColocalizationData
        {
            get
            {
                if ( SnapshotVan == null )
                {
                    return null;
                }
                return SnapshotVan.GetColocContents();
            }
        }
        #endregion

        #region TMA data
        // If the name was autoparsed and contains field info, return that here.  Otherwise, return "Not applicable"
        internal string GetTmaRow()
        {
            // Parsing happens lazily on first read of any of these values.
            if ( NameContainsTmaInformation == false )
            {
                return RES.Str_NotApplicable;
            }
            return m_tmaRow;
        }
        internal string GetTmaColumn()
        {
            if ( NameContainsTmaInformation == false )
            {
                return RES.Str_NotApplicable;
            }
            return m_tmaCol;
        }
        internal string GetTmaSector()
        {
            if ( NameContainsTmaInformation == false )
            {
                return RES.Str_NotApplicable;
            }
            return m_tmaSector;
        }
        internal string GetTmaField()
        {
            if ( NameContainsTmaInformation == false )
            {
                return RES.Str_NotApplicable;
            }
            return m_tmaField;
        }
        internal string GetLabId()
        {
            if ( NameContainsSlideInformation == false )
            {
                return string.Empty;
            }
            return m_labID;
        }
        internal string GetSlideId()
        {
            if ( NameContainsSlideInformation == false )
            {
                return string.Empty;
            }
            return m_slideID;
        }
        #endregion

        #region "protected" properties and fields (Protected doesnt really work in C# for class inheritance)
        protected bool NameContainsTmaInformation
        {
            get
            {
                // ParseName always returns true. With no VAN, m_nameParsed stays false, the flags
                // keep their defaults, and parsing is retried on the next read.
                if ( m_nameParsed == false )
                {
                    if ( ParseName() == false )
                    {
                        return false;
                    }
                }
                return m_nameContainsTmaInfo;
            }
        }
        protected bool NameContainsSlideInformation
        {
            get
            {
                if ( m_nameParsed == false )
                {
                    if ( ParseName() == false )
                    {
                        return false;
                    }
                }
                return m_nameContainsSlideInfo;
            }
        }

        protected bool m_nameParsed = false;
        protected bool m_nameContainsTmaInfo;
        protected string m_tmaSector;
        protected string m_tmaRow;
        protected string m_tmaCol;
        protected string m_tmaField;
        protected bool m_nameContainsSlideInfo;
        protected string m_labID;
        protected string m_slideID;

        #endregion

        #region General convenience functions

        /// <summary>The value to return if the distance is undefined (because no process regions are defined)</summary>
        private static float UndefinedDistanceToEdgeOfProcessRegion()
        {
            // Real distances are never negative, so -1 marks "undefined". Class-region distances
            // use the same marker.
            return -1F;
        }

        /// <summary>
        ///  For a new VAN, set everything to uninitialized
        /// </summary>
        /// <param name="van"></param>
        public void SetVan( SnapshotVan van )
        {
            SetSnapshotVan( van );
            m_imageRect = new Rectangle( 0, 0, 0, 0 );

            comp_by_id = null;
            m_componentTable = null;
            m_areanormByAncestorClass = null;
            // Previous class names are kept only if the new VAN still has them; otherwise they are
            // reset to empty.
            if ( ClassObjectHelper.HasClassNames( van, m_classes ) == false )
            {
                m_classes = new string[0];
            }
            m_classObjects = null;
            m_objects = null;
            m_cells = null;
            m_polyTransform = null;
            m_invertedPolyTransform = null;
            m_classRegionDt = null;
            m_classRegionDt_inv = null;
            m_nameParsed = false;
            // The coordinate space is reset to Undefined with a null calculator, so callers must
            // set CoordinateSpace again before asking for any distance.
            m_coordinateSpace = CoordinateSpace.Undefined;
            m_coordinateCalculator = null;
            ClearPhenotypeTables();
        }

        private string[] GetClassNames( SnapshotVan van )
        {
            if ( van == null || van.GetClassifyResult() == null || van.GetClassifyResult().ClassInfoList == null )
            {
                return new string[0];
            }

            return van.GetClassifyResult().GetClassNames().ToArray();
        }

        public int GetIDForComponent(string component)
        {
            // Lookup is case-insensitive. An unknown name makes First throw
            // InvalidOperationException, and a null name throws NullReferenceException.
            return IdToComponent.First( a => a.Value.ToLowerInvariant().Equals( component.ToLowerInvariant() ) ).Key;
        }

        public Dictionary<string, float[,]> MakeComponentTable()
        {
            if ( SnapshotVan == null )
            {
                return new Dictionary<string, float[,]>();
            }

            var comps = SnapshotVan.GetComponents() != null ? SnapshotVan.GetComponents() : new List<IComponentImage>();

            var ret = new Dictionary<string, float[,]>();
            foreach ( var c in comps )
            {
                // Keys are lower-cased; two components differing only in case would overwrite each
                // other, and the last one wins.
                ret[ c.Name.ToLowerInvariant() ] = c.Image;
            }
            return ret;
        }

        /// <summary>
        /// This is the distance, automatically converted into the coordinate space, to the nearest edge of a process region.  
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        public float DistanceToEdgeOfProcessRegion( Point p )
        {
            // Both transforms are built once per VAN and reused for every point. SetVan clears
            // them so a new image rebuilds them.
            if ( m_polyTransform == null )
            {
                ProcessRegionCollection processRegions = SnapshotVan.ProcessRegions;
                if (processRegions == null
                    || processRegions.Count() == 0
                    || processRegions.First().RoiType == ProcessRegion.ERoiType.rt_Preview)
                {
                    // The -1 result is not cached, so each call repeats this check while there are
                    // no usable process regions.
                    return UndefinedDistanceToEdgeOfProcessRegion();
                }

                #region Outer boundary img:
                // If a single processregion was drawn for a cell, then we can assume all of the rest 
                // of the process regions could be copies with larger/smaller radii.  
                // However, I don't want to assume that, it would mask bugs elsewhere.

                byte[,] proc_roi_mask = null;
                ICubeInfo cubeInfo = SnapshotVan.GetCubeInfo();
                Rectangle cubeInfoRect = new Rectangle( Point.Empty, cubeInfo.ImageSize );

                // Now make a mask of the processregions
                FenteRia.RegionHelpers.MakeMaskImage( ref proc_roi_mask, null, cubeInfoRect, false, processRegions );

                // Now get the distance of each background pixel to the border of that mask.
                Cyvirel.ImageMath.Transform.DistanceTransform( ref m_polyTransform, proc_roi_mask, 255, NORMTYPES.NORM_L2 );
                #endregion

                #region Inner boundary img:
                // Invert the mask, and include a border 1 pixel wide around, since
                // we are going to calculate the distance transform for the inside of the ellipse as well
                byte[,] proc_roi_maskinv = null;
                // The 1x1 border makes the copy two pixels wider and taller than the image, which
                // is why lookups into it are offset by one.
                Cyvirel.ImageMath.Extent.AddBorder( ref proc_roi_maskinv, proc_roi_mask, new Size( 1, 1 ), BORDER.BORDER_COPY );

                // Now get the distance of each background pixel to the border of the inverted mask.
                Cyvirel.ImageMath.Transform.DistanceTransform( ref m_invertedPolyTransform, proc_roi_maskinv, 255, NORMTYPES.NORM_L2 );
                #endregion

            }

            // The inverted transform carries a one-pixel border, so the same pixel sits at (Y+1,
            // X+1) there. Points outside the image extent throw IndexOutOfRangeException; there is
            // no bounds check.
            if (m_invertedPolyTransform[p.Y+1, p.X+1] >= m_polyTransform[p.Y, p.X])
            {
                // The pixel distance goes through the current calculator, so CoordinateSpace must
                // have been set first. If it was never set, the calculator is null and this
                // throws.
                return (float)CoordinateCalculator.Distance(m_polyTransform[p.Y, p.X]);
            }
            return UndefinedDistanceToEdgeOfProcessRegion();
        }

        public void ClearPhenotypeTables()
        {
            m_phenotypes = null;
        }


        /// <summary>
        /// This is the distance, automatically converted into the coordinate space, to the nearest edge of any class region
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        public float DistanceToEdgeOfClassRegion( Point p )
        {
            float dist = UndefinedDistanceToEdgeOfProcessRegion();
            // Rebuilding is tried on every call while either image is null, for example when there
            // is no classify result.
            if ( m_classRegionDt == null || m_classRegionDt_inv == null )
            {
                MakeDistanceTransformsForClassRegions();
            }

            if ( m_classRegionDt != null && m_classRegionDt_inv != null )
            {
                // Same rule as for process regions: when the inverted distance is smaller, the
                // point counts as inside a class region and -1 is returned. The inverted image is
                // offset by the one-pixel border.
                dist = m_classRegionDt_inv[ p.Y + 1, p.X + 1 ] < m_classRegionDt[ p.Y, p.X ] ? UndefinedDistanceToEdgeOfProcessRegion() : (float)CoordinateCalculator.Distance( m_classRegionDt[ p.Y, p.X ] );
            }
            return dist;
        }

        /// <summary>
        /// Builds one outer and one inner transform per class and merges them pixelwise by maximum
        /// into the shared pair. With zero classes, both images stay null and every distance is -1.
        /// </summary>
        private void MakeDistanceTransformsForClassRegions()
        {
            if ( SnapshotVan == null || SnapshotVan.GetClassifyResult() == null )
            {
                return;
            }

            byte[,] class_roi_mask = null;
            ICubeInfo cubeInfo = SnapshotVan.GetCubeInfo();
            Rectangle cubeInfoRect = new Rectangle( Point.Empty, cubeInfo.ImageSize );
            var useWhite = false;

            //Distance transform currently treats each class as its own mask (cannot handle multiple classes in a single mask)
            //So we iterate through the list of available classes and create and edit various transforms for each unique class.
            //This is saved to a single distance transform image.
            byte[,] class_roi_masktemp = null;
            float[,] distance_transform_temp = null;
            float[,] distance_transform_inv_temp = null;
            foreach ( ClassInfo classInfo in SnapshotVan.GetClassifyResult().ClassInfoList )
            {
                // Now make a mask of the processregions / Mask each class individually  (Convert the class objects to RegionWrapper base class for this API)
                FenteRia.RegionHelpers.MakeMaskImage( ref class_roi_masktemp, null, cubeInfoRect, useWhite, ClassObjects.Where( a => a.ClassId == classInfo.Id ) );

                #region Outer boundary img:
                // Distance transform builds doutwards from the center point of a masked ROI.  This region must be an ellipse.
                Cyvirel.ImageMath.Transform.DistanceTransform( ref distance_transform_temp, class_roi_masktemp, 255, NORMTYPES.NORM_L2 );
                #endregion

                #region Inner boundary img:
                // distance_transform_inv builds outwards from the outer ring of a masked ROI.  Inverting the mask means the ROI is no longer an ellipse (ideally).
                Cyvirel.ImageMath.Extent.AddBorder( ref class_roi_mask, class_roi_masktemp, new Size( 1, 1 ), BORDER.BORDER_COPY );
                Cyvirel.ImageMath.Transform.DistanceTransform( ref distance_transform_inv_temp, class_roi_mask, 255, NORMTYPES.NORM_L2 );
                #endregion

                //Since we are creating a single distance transform image and saving it as a class variable each pixel pair keeps a maximum value
                if ( m_classRegionDt == null )
                {
                    m_classRegionDt = distance_transform_temp;
                    m_classRegionDt_inv = distance_transform_inv_temp;
                    distance_transform_temp = null;
                    distance_transform_inv_temp = null;
                }
                else
                {
                    // GreaterOf keeps the larger value per pixel, so each stored pixel holds the
                    // maximum over all classes processed so far.
                    Cyvirel.ImageMath.Combine.GreaterOf( ref m_classRegionDt, m_classRegionDt, distance_transform_temp );
                    Cyvirel.ImageMath.Combine.GreaterOf( ref m_classRegionDt_inv, m_classRegionDt_inv, distance_transform_inv_temp );
                }
            }
        }
        bool ParseName()
        {
            if ( SnapshotVan != null )
            {
                m_nameContainsTmaInfo = TmaFileNameHelpers.GetTMAInfoFromName( SnapshotVan.Name, out m_tmaSector, out m_tmaRow, out m_tmaCol, out m_tmaField );
                m_nameContainsSlideInfo = TmaFileNameHelpers.GetLabIDSlideIDFromName( SnapshotVan.Name, out m_labID, out m_slideID );
                m_nameParsed = true;
            }
            return true;
        }
        #endregion

        #region Misc performance items
        List<RegionWrapper> m_objects = null;
        List<RegionWrapper[]> m_cells = null;
        #endregion

        #region Cache to make a lot of requests in parallel possible. (per delegate action, not truly thread-safe overall, requires coordination)
        Rectangle m_imageRect = new Rectangle( 0, 0, 0, 0 );
        Dictionary<int, string> comp_by_id;
        Dictionary<string, float[,]> m_componentTable = null;
        Dictionary<string, float> m_areanormByAncestorClass = null;
        string[] m_classes = new string[0];
        ClassObjectRegionCollection m_classObjects = null;
        private List<string[]> m_phenotypes = new List<string[]>();
        #endregion

        #region DT stuff
        /// <summary>
        /// The distances to the line around whatever masked region exists for the process region
        /// </summary>
        float[,] m_polyTransform = null;

        /// <summary>
        /// The distances to the center of whatever the masked region is for the process region
        /// </summary>
        float[,] m_invertedPolyTransform = null;

        /// <summary>
        /// The distance to the line around whatever class regions have been drawn.
        /// </summary>
        float[,] m_classRegionDt = null;

        /// <summary>
        /// The distance to the center of whatever class regions exist.
        /// </summary>
        float[,] m_classRegionDt_inv = null;
        #endregion

        private SnapshotVan m_snapshotVan;
        private ICalculateCoordinates m_coordinateCalculator = null;
        private CoordinateSpace m_coordinateSpace = CoordinateSpace.Undefined;
        private AreaNormalizationTableHandler m_arenFn = null;
    }
}
