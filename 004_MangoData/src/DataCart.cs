using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Cyvirel.ClassifierData;
using FenteRia;

namespace Mango.Data
{
    /// <summary>
    /// This object is passed between subsystems. I.e., it's how data is passed from 
    /// an analyzer to a task activity.
    /// </summary>
    public class DataCart : AbstractDataCart
    {
        #region Private Data

        /// <summary>
        /// This gets created by CubeScreeners.
        /// </summary>
        private ICubeSource m_cubeSource;

        /// <summary>
        /// This gets created by CubeScreeners or CubeViewers
        /// </summary>
        private ICube m_cube;

        /// <summary>
        /// This may be created by CubeSources
        /// </summary>
        private ICubeInfo m_cubeInfo;

        /// <summary>
        /// This gets created by component screeners (e.g., Cyvirel.CubeComponentAnalyzers.AutoFocus.CyvirelInfinityFocusAnalyzer.cs).
        /// </summary>
        private List<IComponentImage> m_components;

        /// <summary>
        /// This gets created by Classifiers (ClassifyAnalyzers)
        /// </summary>
        private ClassifyResult m_classifyResult;

        /// <summary>
        /// This gets created when reading a worklist.
        /// </summary>
        private ClassObjectRegionCollection m_classObjectRegionCollection;

        /// <summary>
        /// Writable.  Can be any of the various ROI collections.
        /// </summary>
        private Object m_objectRegions;

        /// <summary>
        /// This is created by colocalization tasks.
        /// </summary>
        private ColocCartContents m_colocCartContents;

        /// <summary>
        /// Keyed by object id; holds a class value per cell object, set only together with
        /// CellCompartmentCollection regions.
        /// </summary>
        private Dictionary<Int32, Byte> m_cellClasses;

        /// <summary>
        /// Component name, then compartment type, then object id, mapping to that object's per-band
        /// values.
        /// </summary>
        private Dictionary<String, Dictionary<CellCompartment.CompartmentType, Dictionary<Int32, Single[]>>>
            m_objectComponentValues;

        /// <summary>
        /// This gets created by the composite score task
        /// </summary>
        private ScoreInfo m_scoreInfo;

        private PhenotypeResultCollectionTable m_phenotypesTable;
        private Dictionary<Guid, String> m_phenotypeViewTable;
        private Byte[,] m_mask;
        private Stain m_extractedStain;

        #endregion

        #region Construction

        /// <summary>
        /// Constructor for a data cart containing the cube source
        /// </summary>
        /// <param name="cubeSource">The cube source</param>
        public DataCart(ICubeSource cubeSource)
        {
            // The exception is held and logged in finally rather than rethrown, so a source whose
            // CubeInfo throws still yields a cart with m_cubeSource set and m_cubeInfo null.
            Exception exception = null;
            try
            {
                this.m_cubeSource = cubeSource;
                // A null cubeSource throws here and is logged, not raised; HasCube then reports
                // false.
                this.m_cubeInfo = cubeSource.CubeInfo;
            }
            catch (Exception ex)
            {
                exception = ex;
            }
            finally
            {
                if (exception != null)
                {
                    Log.TraceError("Unable to read the cube info from the cube source.", exception);
                }
            }
        }

        /// <summary>
        /// Constructor for a data cart containing the cube
        /// </summary>
        /// <param name="cube">The data cube</param>
        public DataCart(ICube cube)
        {
            m_cube = cube;

            if (cube != null)
            {
                // The cube info is copied rather than shared, keeping the cart's info separate
                // from the cube's; multi-band info keeps its own type.
                m_cubeInfo = (cube.Info is MultiBandCubeInfo) ? new MultiBandCubeInfo(cube.Info) : new CubeInfo(cube);
            }
        }

        /// <summary>
        /// Constructor for a data cart containing the component images
        /// </summary>
        /// <param name="components">The list of component images</param>
        public DataCart(List<IComponentImage> components)
        {
            m_components = components;
        }

        /// <summary>
        /// Constructor for a data cart containing both the cube and the component images
        /// </summary>
        /// <param name="cube">The data cube</param>
        /// <param name="components">The list of component images</param>
        public DataCart(ICube cube, List<IComponentImage> components)
        {
            m_cube = cube;

            if (cube != null)
            {
                // Same copy rule as the single-cube constructor, so HasCube behaves alike for
                // both.
                m_cubeInfo = (cube.Info is MultiBandCubeInfo) ? new MultiBandCubeInfo(cube.Info) : new CubeInfo(cube);
            }

            m_components = components;
        }

        /// <summary>
        /// Constuctor for a data cart containing classification information.
        /// </summary>
        /// <param name="result">The classification result</param>
        /// <param name="classifyObjects">A collection of ROIs, with associated class and color information</param>
        public DataCart(ClassifyResult result, ClassObjectRegionCollection classifyObjects)
        {
            m_classifyResult = result;
            m_classObjectRegionCollection = classifyObjects;
        }

        /// <summary>
        /// Constuctor for a data cart containing object regions.
        /// </summary>
        /// <param name="regions"></param>
        public DataCart(CellCompartmentCollection regions)
        {
            // m_objectRegions is typed Object because it can hold either a
            // CellCompartmentCollection or a ComponentRegionCollection; readers cast with "as".
            m_objectRegions = regions;
        }

        public DataCart(
            CellCompartmentCollection regions,
            Dictionary<int, byte> cellClasses,
            Dictionary<string, Dictionary<CellCompartment.CompartmentType, Dictionary<int, float[]>>> cellComponentValues)
        {
            m_objectRegions = regions;
            m_cellClasses = cellClasses;
            m_objectComponentValues = cellComponentValues;
        }

        /// <summary>
        /// Used in colocalization tasks
        /// </summary>
        /// <param name="regions"></param>
        public DataCart(ComponentRegionCollection regions)
        {
            m_objectRegions = regions;
        }

        public DataCart(ComponentRegionCollection regions, ColocCartContents contents)
        {
            m_objectRegions = regions;
            m_colocCartContents = contents;
        }

        /// <summary>
        /// Constructor for data cart containing a composite score.  Will be created by 
        /// the composite scores task.  Useful for displaying the score in the 
        /// viewer, as well as saving it.
        /// </summary>
        /// <param name="scoreInfo">The composite score</param>
        public DataCart(ScoreInfo scoreInfo)
        {
            m_scoreInfo = scoreInfo;
        }

        /// <summary>
        /// Constructor for data cart containing a results collection. Will be created by 
        /// the Phenotype Task. Used for viewing the most recent task results from the Review Tab.
        /// </summary>
        /// <param name="phenotypeResults"></param>
        /// <param name="compositeViewTable"></param>
        public DataCart(PhenotypeResultCollectionTable phenotypeResults, Dictionary<Guid, String> compositeViewTable)
        {
            m_phenotypesTable = phenotypeResults;
            m_phenotypeViewTable = compositeViewTable;
        }

        /// <summary>
        /// Constructor for data cart containing a mask. Will be created by 
        /// the BFOF Task. Used for viewing the most recent task results from the Review Tab.
        /// </summary>
        /// <param name="mask"></param>
        public DataCart(byte[,] mask)
        {
            m_mask = mask;
        }

        /// <summary>
        /// Constructor for data cart containing a stain extractor plugin's stain to be used in keys, along with the signal component it extracted.
        /// </summary>
        /// <param name="extractedStain"></param>
        /// <param name="signalComponent"></param>
        public DataCart(Stain extractedStain, IComponentImage signalComponent)
        {
            m_extractedStain = extractedStain;
            // A null signal component leaves m_components null, so HasComponents is false rather
            // than reporting a one-item list holding null.
            if (signalComponent != null) { m_components = new List<IComponentImage> { signalComponent }; }
        }

        #endregion

        #region Public Reflection Fields

        /// <summary>
        /// These FieldInfo handles depend on the field names as string literals; renaming a private
        /// field makes GetField return null with no compile error.
        /// </summary>
        internal static readonly FieldInfo m_cubeSourceFieldInfo =
            typeof(DataCart).GetField("m_cubeSource", bindingFlags);

        internal static readonly FieldInfo m_cubeFieldInfo = typeof(DataCart).GetField("m_cube", bindingFlags);

        internal static readonly FieldInfo m_cubeInfoFieldInfo =
            typeof(DataCart).GetField("m_cubeInfo", bindingFlags);

        internal static readonly FieldInfo m_componentsFieldInfo =
            typeof(DataCart).GetField("m_components", bindingFlags);

        internal static readonly FieldInfo m_classifyResultFieldInfo =
            typeof(DataCart).GetField("m_classifyResult", bindingFlags);

        internal static readonly FieldInfo m_classObjectRegionCollectionFieldInfo =
            typeof(DataCart).GetField("m_classObjectRegionCollection", bindingFlags);

        internal static readonly FieldInfo m_objectRegionsFieldInfo =
            typeof(DataCart).GetField("m_objectRegions", bindingFlags);

        internal static readonly FieldInfo m_colocCartContentsFieldInfo =
            typeof(DataCart).GetField("m_colocCartContents", bindingFlags);

        internal static readonly FieldInfo m_cellClassesFieldInfo =
            typeof(DataCart).GetField("m_cellClasses", bindingFlags);

        internal static readonly FieldInfo m_objectComponentValuesFieldInfo =
            typeof(DataCart).GetField("m_objectComponentValues", bindingFlags);

        internal static readonly FieldInfo m_scoreInfoFieldInfo =
            typeof(DataCart).GetField("m_scoreInfo", bindingFlags);

        internal static readonly FieldInfo m_phenotypesFieldInfo =
            typeof(DataCart).GetField("m_phenotypesTable", bindingFlags);

        internal static readonly FieldInfo m_phenotypeViewTableFieldInfo =
            typeof(DataCart).GetField("m_phenotypeViewTable", bindingFlags);

        internal static readonly FieldInfo m_maskFieldInfo =
            typeof(DataCart).GetField("m_mask", bindingFlags);

        internal static readonly FieldInfo m_extractedStainFieldInfo =
            typeof(DataCart).GetField("m_extractedStain", bindingFlags);

        #endregion

        #region Public Properties

        internal CellCompartmentCollection CellCompartments
        {
            // Returns null when m_objectRegions holds a ComponentRegionCollection or nothing.
            get { return m_objectRegions as CellCompartmentCollection; }
        }

        internal ColocCartContents ColocContents
        {
            get { return m_colocCartContents; }
        }

        internal PhenotypeResultCollectionTable PhenotypeResults
        {
            get { return m_phenotypesTable; }
        }

        internal Dictionary<Guid, string> PhenotypeViewTable
        {
            get { return m_phenotypeViewTable; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns whethere there is a cube in this DataCart
        /// </summary>
        /// <returns>True if the cube is not empty, false otherwise.</returns>
        internal bool HasCube()
        {
            // Tests the info, not the cube: a cart made from a cube source whose info could be
            // read counts as having a cube even though m_cube is null.
            return (m_cubeInfo != null);
        }

        /// <summary>
        /// Returns whether there are any components in this DataCart.
        /// </summary>
        /// <returns>True if the components are not empty, false otherwise.</returns>
        internal bool HasComponents()
        {
            // An empty list counts as no components.
            return ((m_components != null) && (m_components.Count > 0));
        }

        /// <summary>
        /// Returns true if the DataCart contains class map results.
        /// </summary>
        /// <returns></returns>
        internal bool HasClassMap()
        {
            return (m_classifyResult != null);
        }

        #endregion

        #region AbstractDataCart Overrides

        /// <summary>
        /// Only cube info, components and classes are listed; other contents leave no trace here.
        /// </summary>
        public override string DebugString
        {
            get
            {
                StringBuilder builder = new StringBuilder("DataCart:");

                if (CreatedBy != null)
                {
                    builder.Append(String.Format(" CreatedBy={0}", CreatedBy));
                }

                if (m_cubeInfo != null)
                {
                    builder.Append(String.Format(" cube={0} {1}x{2}, {3} chan, {4}",
                        m_cubeInfo.Name, m_cubeInfo.Width, m_cubeInfo.Height, m_cubeInfo.NumChannels,
                        m_cubeInfo.ElementType));
                }

                if (m_components != null)
                {
                    // A null entry in the list would throw when building this string.
                    foreach (IComponentImage ci in m_components)
                    {
                        builder.Append(String.Format(" component={0}", ci.Name));
                    }
                }

                if (m_classifyResult != null)
                {
                    builder.Append(" classes=[");
                    bool first = true;
                    foreach (ClassInfo classInfo in m_classifyResult.ClassInfoList)
                    {
                        if (!first)
                        {
                            builder.Append(",");
                        }
                        builder.Append(classInfo.Name);
                        first = false;
                    }
                    builder.Append("]");
                }

                builder.Append(String.Format(" Valid={0}", (Valid) ? "true" : "false"));

                return builder.ToString();
            }
        }

        #endregion

        #region Object Copying

        /// <summary>
        /// Creates a shallow copy of this DataCart for use in a new recipe run.
        /// </summary>
        /// <returns></returns>
        internal DataCart CloneForNewRun()
        {
            // Shallow: the clone shares every list, dictionary, mask array and result object with
            // this cart, so mutating one is seen through the other.
            return (DataCart)this.MemberwiseClone();
        }
        #endregion
    }
}
