/*
 * Holds the analysis state for one image: a chain of data carts kept by FieldVan, plus user-drawn
 * region collections, per-component threshold edits and training phenotype results. Most getters
 * read one named field from the carts through GetField. The region and phenotype setters move the
 * RegionChangedEventHandler and PhenotypeChangedEventHandler subscriptions from the old collection
 * to the new one, so edits keep reaching the van. Setting ImageLoadSettings, Decapitate and
 * Deserialize rebuild the cart chain from a cube source. CloneForNewRun deep-copies regions and
 * phenotypes and then clones the carts head first. Serialize and Deserialize share a versioned
 * field layout whose current version is 6.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FenteRia;
using Cyvirel.ClassifierData;
using Cyvirel.ImageMath;
using Mango.Serialization;

namespace Mango.Data
{
    public partial class SnapshotVan : FieldVan, IMangoSerializable
    {
        /// <summary>
        /// Set this to change the imaging settings for a given cube source.
        /// If the setting has changed, then current analysis will be reset and a new DataCart created from the updated settings.
        /// </summary>
        public ImageLoadSettings ImageLoadSettings
        {
            // Does nothing when there is no cube source or when the new settings equal the current
            // ones. The analysis is discarded only when WorkingEquals returns false. Otherwise
            // only the stored settings are replaced, and the existing carts stay.
            set
            {
                ICubeSource sourceToChange = GetCubeSource();
                if (sourceToChange != null)
                {
                    if (!sourceToChange.Settings.Equals(value))
                    {
                        bool scaleChanged = sourceToChange.Settings.WorkingEquals(value);
                        // Stores a deep copy, so later edits to the caller's object do not
                        // silently change the source's settings.
                        sourceToChange.Settings = value.DeepCopy();
                        if (!scaleChanged)
                        {
                            // Reset first, then rescale the drawn regions to the new working
                            // resample factor, then start a fresh chain whose only cart is built
                            // from the source that now carries the new settings.
                            Reset();
                            UpdateUserDrawnRegionScaling(value.WorkingResampleFactor);
                            AddCart(new DataCart(sourceToChange));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Assigns through the property setters rather than the fields, so each new empty
        /// collection is subscribed to the van's change handlers from the start.
        /// </summary>
        private SnapshotVan()
        {
            TrainingRegions = new TrainingRegionCollection();
            ProcessRegions = new ProcessRegionCollection();
            ClassificationRegions = new ClassificationRegionCollection();
            SpectralRegions = new SpectralRegionCollection();
            TrainingPhenotypes = new PhenotypeResultCollectionTable();
        }

        private SpectralLibraryElement[] m_spectralCompanionLibrary;
        public SpectralLibraryElement[] SpectralComponents
        {
            get { return m_spectralCompanionLibrary; }
            set { m_spectralCompanionLibrary = value; }
        }

        private TrainingRegionCollection m_TrainingRegions;
        public TrainingRegionCollection TrainingRegions
        {
            get { return m_TrainingRegions; }
            set
            {
                RegionChanging(m_TrainingRegions, value);
                m_TrainingRegions = value;
            }
        }
        private ClassificationRegionCollection m_ClassificationRegions;
        public ClassificationRegionCollection ClassificationRegions
        {
            get { return m_ClassificationRegions; }
            set
            {
                RegionChanging(m_ClassificationRegions, value);
                m_ClassificationRegions = value;
            }
        }
        /// <summary>
        /// Must run before the backing field is overwritten, because it needs the old reference to
        /// unsubscribe. Re-assigning the same collection unsubscribes and resubscribes it, which
        /// leaves exactly one subscription. Either side may be null.
        /// </summary>
        private void RegionChanging<TRegion>(UserDrawnRegionCollection<TRegion> oldColl, UserDrawnRegionCollection<TRegion> newColl) where TRegion : RegionWrapper
        {
            if (oldColl != null)
            {
                oldColl.m_collectionChangedEvent -= RegionChangedEventHandler;
            }
            if (newColl != null)
            {
                newColl.m_collectionChangedEvent += RegionChangedEventHandler;
            }
        }

        private EditRegionCollection m_EditRegions;
        public EditRegionCollection EditRegions
        {
            get { return m_EditRegions; }
            set
            {
                if (m_EditRegions != null)
                {
                    m_EditRegions.m_collectionChangedEvent -= RegionChangedEventHandler;
                }
                m_EditRegions = value;
                if (m_EditRegions != null)
                {
                    m_EditRegions.m_collectionChangedEvent += RegionChangedEventHandler;
                }
            }
        }

        private SpectralRegionCollection m_SpectralRegions;
        public SpectralRegionCollection SpectralRegions
        {
            get { return m_SpectralRegions; }
            set
            {
                if (m_SpectralRegions != null)
                {
                    m_SpectralRegions.m_collectionChangedEvent -= RegionChangedEventHandler;
                }
                m_SpectralRegions = value;
                if (m_SpectralRegions != null)
                {
                    m_SpectralRegions.m_collectionChangedEvent += RegionChangedEventHandler;
                }
            }
        }

        private PhenotypeResultCollectionTable m_TrainingPhenotypes;
        public PhenotypeResultCollectionTable TrainingPhenotypes
        {
            get { return m_TrainingPhenotypes; }
            // Unhooks both the table-level event and every contained collection's event before
            // swapping, so a replaced table no longer raises changes on this van.
            set
            {
                if (m_TrainingPhenotypes != null)
                {
                    m_TrainingPhenotypes.PhenotypeResultCollectionTableChanged -= OnPhenotypeResultsCollectionChanged;
                    foreach (var coll in m_TrainingPhenotypes)
                    {
                        coll.Value.PhenotypeResultCollectionChanged -= PhenotypeChangedEventHandler;
                    }
                }
                m_TrainingPhenotypes = value;
                if (m_TrainingPhenotypes != null)
                {
                    foreach (var coll in m_TrainingPhenotypes)
                    {
                        coll.Value.PhenotypeResultCollectionChanged += PhenotypeChangedEventHandler;
                    }
                    // The table-level handler keeps the per-collection subscriptions in step when
                    // collections are added to or removed from the table later.
                    m_TrainingPhenotypes.PhenotypeResultCollectionTableChanged += OnPhenotypeResultsCollectionChanged;
                }
            }
        }

        /// <summary>
        /// Replaces the head cart with a new cart built from a copy of the cube source that points
        /// at newPath. A missing cube source throws at the clone call. The walk relies on the head
        /// being reachable from the tail through PreviousCart.
        /// </summary>
        public void Decapitate(string newPath)
        {
            ICubeSource scSource = GetCubeSource();
            DataCart cart = new DataCart(scSource.CloneWithNewFilename(newPath, scSource));
            // With a single cart (head equals tail), the new cart becomes the whole chain.
            if (m_head == m_tail)
            {
                m_head = cart;
                m_tail = cart;
            }
            else
            {
                // Walks back from the tail to the cart whose PreviousCart is the head. For a chain
                // A <- B <- C with tail C, the walk stops at B, relinks B to the new cart, and
                // drops A.
                AbstractDataCart temp = m_tail;
                while (temp.PreviousCart != m_head)
                {
                    temp = temp.PreviousCart;
                }
                temp.PreviousCart = cart;
                m_head = cart;
            }
        }

        /// <summary>
        /// Deep-copies the region collections and training phenotypes through the Serializer.
        /// Because the copies go through the setters, their change events are bound to the new van.
        /// Spectral components, edit regions and threshold edits are not carried over.
        /// </summary>
        internal SnapshotVan CloneForNewRun()
        {
            SnapshotVan newVan = new SnapshotVan
            {
                TrainingRegions = (TrainingRegionCollection)(Serializer.DeepCopyOf(TrainingRegions)),
                ProcessRegions = (ProcessRegionCollection)(Serializer.DeepCopyOf(ProcessRegions)),
                ClassificationRegions = (ClassificationRegionCollection)(Serializer.DeepCopyOf(ClassificationRegions)),
                SpectralRegions = (SpectralRegionCollection)(Serializer.DeepCopyOf(SpectralRegions)),
                TrainingPhenotypes = (PhenotypeResultCollectionTable)Serializer.DeepCopyOf(TrainingPhenotypes)
            };
            CloneCartsForNewRun(newVan, Tail);
            return newVan;
        }

        /// <summary>
        /// Recurses to the head before adding anything, so the clones are appended in head-to-tail
        /// order. Recursion depth equals the chain length. Carts that are not DataCart instances
        /// are skipped.
        /// </summary>
        protected static void CloneCartsForNewRun(SnapshotVan van, AbstractDataCart current)
        {
            DataCart cartToClone = null;
            if (current.PreviousCart != null)
            {
                CloneCartsForNewRun(van, current.PreviousCart);
            }
            DataCart dCart = current as DataCart;
            if (dCart != null)
            {
                cartToClone = dCart;
            }
            if (cartToClone != null)
            {
                van.AddCart((cartToClone).CloneForNewRun());
            }
        }


        /// <summary>
        /// Maps a component name to its threshold edit collection. Each stored collection stays
        /// subscribed to RegionChangedEventHandler for as long as it is in the map.
        /// </summary>
        private Dictionary<string, ThresholdEditRegionCollection> thresholdEditsPerComponentCollection = new Dictionary<string, ThresholdEditRegionCollection>();

        /// <summary>
        /// Returns null when no edits are stored for the component.
        /// </summary>
        public ThresholdEditRegionCollection GetThresholdEditsFor(string component)
        {
            if (thresholdEditsPerComponentCollection.Keys.Contains(component))
            {
                return thresholdEditsPerComponentCollection[component];
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Unsubscribes and drops any existing entry first, so replacing an entry never leaves a
        /// stale handler behind. Passing null for regions just removes the entry.
        /// </summary>
        public void SetThresholdEditsFor(string component, ThresholdEditRegionCollection regions)
        {
            if (thresholdEditsPerComponentCollection.Keys.Contains(component))
            {
                thresholdEditsPerComponentCollection[component].m_collectionChangedEvent -= RegionChangedEventHandler;
                thresholdEditsPerComponentCollection.Remove(component);
            }
            if (regions != null)
            {
                thresholdEditsPerComponentCollection[component] = regions;
                thresholdEditsPerComponentCollection[component].m_collectionChangedEvent += RegionChangedEventHandler;
            }
        }
        public void ClearThresholdEdits()
        {
            // Copies the keys first because SetThresholdEditsFor removes entries, and removing
            // from the dictionary while enumerating its live Keys would throw.
            List<string> components = thresholdEditsPerComponentCollection.Keys.ToList<string>();
            foreach (string component in components)
            {
                SetThresholdEditsFor(component, null);
            }
        }

        /// <summary>
        /// Stacks the chosen component images into a cube in the order given, and duplicate indices
        /// are allowed. For example, indices [0, 2] with three components pass the check (Max 2
        /// &lt; 3) and give a cube of depth 2 holding images 0 and 2.
        /// </summary>
        public float[,,] ExtractComponents(List<int> componentIndices)
        {
            List<IComponentImage> components = GetComponents();

            // Only the upper bound is checked here. An empty index list makes Max throw
            // InvalidOperationException, and a negative index fails later at the list indexer.
            if (components == null || components.Count <= componentIndices.Max())
            {
                throw new ArgumentException("Requested out of range component");
            }
            List<float[,]> planes = new List<float[,]>();
            foreach (int ci in componentIndices)
            {
                planes.Add(components[ci].Image);
            }
            return CreateCubeFromPlanes(planes);
        }

        public PhenotypeResultCollection TrainingPhenotypesForSchema(Guid schemaId)
        {
            return PhenotypeResultHelper.GetResultsIfPresent(TrainingPhenotypes, schemaId);
        }

        /// <summary>
        /// Reads the phenotype results stored in the carts, while TrainingPhenotypesForSchema reads
        /// the van's own training table.
        /// </summary>
        public PhenotypeResultCollection PhenotypesForSchema(Guid schemaId)
        {
            return PhenotypeResultHelper.GetResultsIfPresent(GetPhenotypes(), schemaId);
        }

        /// <summary>
        /// Returns the bottom Cube of the Van.
        /// This should be the original source image
        /// </summary>
        /// <returns></returns>
        public override ICube GetCube()
        {
            ICube cube = base.GetCube();
            // Falls back to the cube held by the cube-source field when the base lookup finds no
            // cube.
            if (cube == null)
            {
                ICubeSource source = (ICubeSource)GetField(DataCart.m_cubeSourceFieldInfo);
                if (source != null)
                {
                    cube = source.Cube;
                }
            }
            return cube;
        }

        /// <summary>
        /// Returns the bottom ICubeSource of the Van.
        /// </summary>
        /// <returns></returns>
        public ICubeSource GetCubeSource()
        {
            return (ICubeSource)GetField(DataCart.m_cubeSourceFieldInfo);
        }

        /// <summary>
        /// Returns the raw image (i.e. no background subtraction)
        /// </summary>
        /// <returns></returns>
        public ICube GetOriginalCube()
        {
            // Reads the head cart directly instead of going through GetField. If the head holds no
            // cube source, the cast yields null and reading RawCube throws.
            return ((ICubeSource)m_head.GetField(DataCart.m_cubeSourceFieldInfo)).RawCube;
        }

        /// <summary>
        /// The direct casts in these getters throw InvalidCastException when the stored object has
        /// another type. The getters that use "as" return null instead.
        /// </summary>
        public ClassifyResult GetClassifyResult()
        {
            return (ClassifyResult)GetField(DataCart.m_classifyResultFieldInfo);
        }

        public ClassObjectRegionCollection GetClassifiedRegions()
        {
            return (ClassObjectRegionCollection)GetField(DataCart.m_classObjectRegionCollectionFieldInfo);
        }

        public ComponentRegionCollection GetComponentRegions()
        {
            return GetField(DataCart.m_objectRegionsFieldInfo) as ComponentRegionCollection;
        }

        public ColocCartContents GetColocContents()
        {
            return GetField(DataCart.m_colocCartContentsFieldInfo) as ColocCartContents;
        }

        /// <summary>
        /// Reads the same field as GetComponentRegions. Each of the two returns null when the
        /// stored object is not of its own type.
        /// </summary>
        public CellCompartmentCollection GetCellCompartments()
        {
            return GetField(DataCart.m_objectRegionsFieldInfo) as CellCompartmentCollection;
        }

        public Dictionary<int, byte> GetCellClasses()
        {
            return (Dictionary<int, byte>)GetField(DataCart.m_cellClassesFieldInfo);
        }

        public Dictionary<string, Dictionary<CellCompartment.CompartmentType, Dictionary<int, float[]>>> GetCellComponentValues()
        {
            return (Dictionary<string, Dictionary<CellCompartment.CompartmentType, Dictionary<int, float[]>>>)
                GetField(DataCart.m_objectComponentValuesFieldInfo);
        }

        public ScoreInfo GetScoreInfo()
        {
            return (ScoreInfo)GetField(DataCart.m_scoreInfoFieldInfo);
        }

        public PhenotypeResultCollectionTable GetPhenotypes()
        {
            return (PhenotypeResultCollectionTable)GetField(DataCart.m_phenotypesFieldInfo);
        }

        public Dictionary<Guid, String> GetPhenotypeViewTable()
        {
            return (Dictionary<Guid, String>)GetField(DataCart.m_phenotypeViewTableFieldInfo);
        }

        public Stain GetExtractedStain()
        {
            return (Stain)GetField(DataCart.m_extractedStainFieldInfo);
        }

        /// <summary>
        /// Class has changed, i.e. if colour etc. has changed, update.
        /// </summary>
        /// <param name="info">ClassInfo that has chnaged.</param>
        /// <param name="et"> What has chnaged in the ClassInfo </param>
        public void ClassInfoChange(ClassInfo info, ClassInfo.EventType et)
        {
            // Only one collection is updated. Classification regions are touched only when there
            // are no training regions.
            bool change = false;
            if (TrainingRegions != null && TrainingRegions.Count > 0)
            {
                change = VanChangeClassInfo(TrainingRegions, info, et);
            }
            else if (ClassificationRegions != null && ClassificationRegions.Count > 0)
            {
                change = VanChangeClassInfo(ClassificationRegions, info, et);
            }
            // VanChangeClassInfo returns true only for a changed or recoloured class that matches
            // at least one region. A removal deletes matching regions but does not raise
            // TrainingRegionsChange here.
            if (change)
            {
                FieldVanChanged(new FieldVanChangeType(FieldVanChangeType.TrainingRegionsChange));
            }
        }

        private bool VanChangeClassInfo<T>(UserDrawnRegionCollection<T> drawnRegions, ClassInfo changedClassInfo, ClassInfo.EventType eventType)
            where T : TrainingRegion
        {
            bool change = false;

            // Regions are matched by ClassInfo Id. Event types other than the three listed fall
            // through and leave the regions unchanged.
            switch (eventType)
            {
                case ClassInfo.EventType.et_Removed:
                    drawnRegions.RemoveAll(tr => tr.ClassInfo.Id == changedClassInfo.Id);
                    break;

                case ClassInfo.EventType.et_Changed:
                case ClassInfo.EventType.et_ColorChanged:
                    foreach (T tr in drawnRegions.Where(tr => tr.ClassInfo.Id == changedClassInfo.Id))
                    {
                        change = true;
                        // Replaces the region's ClassInfo reference with the changed object.
                        // Enumeration is safe because the collection itself is not modified.
                        tr.ClassInfo = changedClassInfo;
                    }
                    break;
            }
            return change;
        }

        /// <summary>
        /// The base change types come first. DataCart instances then add a flag for a class map,
        /// one flag for each compartment type present (nucleus, cytoplasm, membrane) and one for
        /// phenotype results. Other carts contribute only the base types.
        /// </summary>
        protected override void AddCartSpecificChangeTypes(AbstractDataCart cart, FieldVanChangeType vanChanges)
        {
            base.AddCartSpecificChangeTypes(cart, vanChanges);
            DataCart dCart = cart as DataCart;
            if (dCart != null)
            {
                if (dCart.HasClassMap())
                {
                    vanChanges.AddChange(FieldVanChangeType.ClassMap);
                }
                if (dCart.CellCompartments != null)
                {
                    if (dCart.CellCompartments.HasType(CellCompartment.CompartmentType.Nucleus))
                    {
                        vanChanges.AddChange(FieldVanChangeType.NucleusIntensities);
                    }
                    if (dCart.CellCompartments.HasType(CellCompartment.CompartmentType.Cytoplasm))
                    {
                        vanChanges.AddChange(FieldVanChangeType.CytoplasmIntensities);
                    }
                    if (dCart.CellCompartments.HasType(CellCompartment.CompartmentType.Membrane))
                    {
                        vanChanges.AddChange(FieldVanChangeType.MembraneIntensities);
                    }
                }
                if (dCart.PhenotypeResults != null)
                {
                    vanChanges.AddChange(FieldVanChangeType.PhenotypeResults);
                }
            }
        }

        /// <summary>
        /// Each of the three collections is rescaled only when its current ResampleSettings differ
        /// from the target under !=, so a collection that is already at this scale is left alone.
        /// </summary>
        public void UpdateUserDrawnRegionScaling(ResampleSettings resampleFactor)
        {
            if (ProcessRegions != null && ProcessRegions.ResampleSettings != resampleFactor)
            {
                ProcessRegions.RescaleCollection(resampleFactor);
            }
            if (TrainingRegions != null && TrainingRegions.ResampleSettings != resampleFactor)
            {
                TrainingRegions.RescaleCollection(resampleFactor);
            }
            if (ClassificationRegions != null && ClassificationRegions.ResampleSettings != resampleFactor)
            {
                ClassificationRegions.RescaleCollection(resampleFactor);
            }
        }

        /// <summary>
        /// Height, width and depth come from the first plane and the plane count. Three 512x640
        /// planes give a [512, 640, 3] cube with plane i in depth slice i. Returns null for a null
        /// or empty list.
        /// </summary>
        private static float[,,] CreateCubeFromPlanes(List<float[,]> planes)
        {
            float[,,] ret = null;
            if (planes != null && planes.Count > 0)
            {
                int height = planes[0].GetLength(0), width = planes[0].GetLength(1), depth = planes.Count;
                ret = new float[height, width, depth];
                for (int i = 0; i < depth; i++)
                {
                    Cyvirel.ImageMath.General.InsertPlane(ref ret, planes[i], i);
                }
            }
            return ret;
        }

        /// <summary>
        /// Keeps the per-collection subscriptions of the training table in step with its
        /// membership. A cleared table unsubscribes every collection it still enumerates. An
        /// unknown change type throws ArgumentException.
        /// </summary>
        protected void OnPhenotypeResultsCollectionChanged(PhenotypeResultCollectionTable.PhenotypeResultTableChangeType change, PhenotypeResultCollection resultCollection)
        {
            if (change == PhenotypeResultCollectionTable.PhenotypeResultTableChangeType.prtct_CollectionAdded)
            {
                resultCollection.PhenotypeResultCollectionChanged += PhenotypeChangedEventHandler;
            }
            else if (change == PhenotypeResultCollectionTable.PhenotypeResultTableChangeType.prtct_CollectionRemoved)
            {
                resultCollection.PhenotypeResultCollectionChanged -= PhenotypeChangedEventHandler;
            }
            else if (change == PhenotypeResultCollectionTable.PhenotypeResultTableChangeType.prtct_CollectionsCleared)
            {
                foreach (var coll in TrainingPhenotypes)
                {
                    coll.Value.PhenotypeResultCollectionChanged -= PhenotypeChangedEventHandler;
                }
            }
            else
            {
                throw new ArgumentException(string.Format("Change type '{0}' not recognized", change));
            }
        }

        public override void Serialize(Mango.Serialization.Serializer ser)
        {
            ICubeSource source = GetCubeSource();
            if (source != null) // Source should always be defined
            {
                // The cube data is written only when m_serializeCube is set. Otherwise the source
                // is written without it.
                source.SerializeSourceOnly = !m_serializeCube;
            }
            m_serializeCube = true; // Reset flag to serialize cube on the chance that SnapshotVan is serialized elsewhere
            ICube cube = null;
            if (source == null)
            {
                // A standalone cube is written only when there is no source. With a source, "Cube"
                // is written as null.
                cube = GetCube();
            }
            // The field names written here are the keys Deserialize reads. Changing the layout
            // needs a new version number and a matching branch there.
            ser.Serialize(6, "Version");
            ser.Serialize(TrainingPhenotypes, "TrainingPhenotypes");
            ser.Serialize(SpectralRegions, "SpectralRegions");
            ser.Serialize(ClassificationRegions, "ClassificationRegions");
            ser.Serialize(source, "CubeSource");
            ser.Serialize(cube, "Cube");
            ser.Serialize(ProcessRegions, "ProcessRegions");
            ser.Serialize(TrainingRegions, "TrainingRegions");
        }

        public override void Deserialize(Mango.Serialization.Serializer ser)
        {
            // Versions 2 to 6 load. Version 1 is rejected as deprecated, and anything outside 1 to
            // 6 is rejected as unsupported. A version 3 stream, for example, has no training
            // phenotypes and no spectral regions, but it does have classification regions.
            int version = ser.Deserialize<int>("Version");
            if (version < 1 || version > 6)
            {
                throw new ArgumentOutOfRangeException("Version", string.Format("Version '{0}' not supported", version));
            }
            if (version == 1)
            {
                throw new DeprecatedException(string.Format("Version '{0}' is no longer supported", version));
            }
            if (version == 6)
            {
                TrainingPhenotypes = ser.Deserialize<PhenotypeResultCollectionTable>("TrainingPhenotypes");
            }
            else if (version == 5)
            {
                // Version 5 stored a single result collection. It is wrapped in a new table under
                // a fresh Guid and the name "Unsupervised Phenotypes".
                TrainingPhenotypes = new PhenotypeResultCollectionTable();
                var results = ser.Deserialize<PhenotypeResultCollection>("TrainingPhenotypes");
                TrainingPhenotypes.AddResults(results, Guid.NewGuid(), "Unsupervised Phenotypes");
            }
            if (version >= 4)
            {
                SpectralRegions = ser.Deserialize<SpectralRegionCollection>("SpectralRegions");
            }
            if (version >= 3)
            {
                ClassificationRegions = ser.Deserialize<ClassificationRegionCollection>("ClassificationRegions");
            }
            ICubeSource source = ser.Deserialize<ICubeSource>("CubeSource");
            ICube cube = ser.Deserialize<ICube>("Cube");
            ProcessRegions = ser.Deserialize<ProcessRegionCollection>("ProcessRegions");
            TrainingRegions = ser.Deserialize<TrainingRegionCollection>("TrainingRegions");
            // A source is preferred over a plain cube for building the first cart. If both are
            // null, no cart is added.
            if (source != null)
            {
                AddCart(new DataCart(source));
            }
            else if (cube != null)
            {
                AddCart(new DataCart(cube));
            }
        }
    }
}
