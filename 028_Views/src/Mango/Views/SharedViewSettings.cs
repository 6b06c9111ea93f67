/*
 * Holds the display settings that several image views share: overlay renderers and their
 * visibility, image scaling mode and limits, pixel units, threshold and colocalization parameters,
 * score display options and the selected phenotype schema. Setters that change a value raise
 * ViewSettingsChangedEvent with a ViewChangeInfo code naming what changed, so subscribers can
 * react, and the subscriber list is updated without locks. The constructor fills the renderer list
 * with one instance of each standard renderer type and then calls Reset. Serialize writes most
 * settings under fixed keys with version 11. Deserialize accepts versions 1 to 11, reading each
 * version's keys through a fall-through switch and then re-adding any standard renderer missing
 * from the loaded list.
 */
namespace Mango.Views
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using FenteRia;
    using Mango.Data;
    using Mango.Serialization;

    public class SharedViewSettings : IMangoSerializable, IDisposable
    {
        /// <summary>
        /// Deserialize maps the boolean flag in saves older than version 8 onto this: true becomes
        /// AcrossAll and false becomes Individually.
        /// </summary>
        public enum EImageScaling
        {
            Individually = 0,
            AcrossAll = 1,
            Selected = 2,
        }

        private bool m_showScoreThresholds;

        /// <summary>
        /// Not written by Serialize or read by Deserialize, so each new instance starts at Double
        /// and the value is not saved.
        /// </summary>
        private EDoublePositivityDisplay m_doublePositivityDisplay = EDoublePositivityDisplay.Double;

        private PhenotypeResultCollectionTable m_phenotypes;

        /// <summary>
        /// First holds the schema id, which SelectPhenotypeSchema compares to detect a change, and
        /// Second holds the name.
        /// </summary>
        private Pair<Guid, string> m_selectedPhenotypeSchemaIdAndName = new Pair<Guid, string>(Guid.Empty, string.Empty);

        /// <summary>
        /// AddOverlayRenderer keeps at most one instance of each concrete type in this list, which
        /// lets FindOverlay stop at the first match.
        /// </summary>
        private List<IOverlayRenderer<FieldVan>> m_rendererSettings;

        private ScoreViewSettings m_scoreViewSettings;

        private ThresholdMaskParameters m_colocNumeratorParameters;

        private List<ThresholdMaskParameters> m_thresholdParameters;

        private EPixelUnitType m_unmixedPixelUnit;

        /// <summary>
        /// Assigned as a whole array, and the setter raises evci_ImageScalingChanged on every
        /// assignment.
        /// </summary>
        private SerializableRange<decimal>[] m_selectedScalingLimits;

        private EImageScaling m_imageScaling;

        /// <summary>
        /// Combined delegate of all subscribers, or null when there are none;
        /// SendViewSettingsChanged checks for null before invoking it.
        /// </summary>
        private ViewSettingsChangedHandler m_viewSettingsChanged = null;

        public event ViewSettingsChangedHandler ViewSettingsChangedEvent
        {
            // Lock-free subscribe: builds a combined delegate from the value read and stores it
            // only if the field still holds that value. If another thread changed the field
            // meanwhile, CompareExchange returns the newer delegate and the loop retries with it,
            // so a concurrent subscription is not lost.
            add
            {
                ViewSettingsChangedHandler prevHandler;
                ViewSettingsChangedHandler currHandler = m_viewSettingsChanged;
                do
                {
                    prevHandler = currHandler;
                    ViewSettingsChangedHandler newHandler = (ViewSettingsChangedHandler)Delegate.Combine(prevHandler, value);
                    currHandler =
                        System.Threading.Interlocked.CompareExchange<ViewSettingsChangedHandler>(
                        ref m_viewSettingsChanged,
                        newHandler, prevHandler);
                } while (currHandler != prevHandler);
            }
            // Same retry loop as add but using Delegate.Remove; removing a handler that is not
            // subscribed leaves the delegate unchanged.
            remove
            {
                ViewSettingsChangedHandler prevHandler;
                ViewSettingsChangedHandler currHandler = m_viewSettingsChanged;
                do
                {
                    prevHandler = currHandler;
                    ViewSettingsChangedHandler newHandler = (ViewSettingsChangedHandler)Delegate.Remove(prevHandler, value);
                    currHandler =
                        System.Threading.Interlocked.CompareExchange<ViewSettingsChangedHandler>(
                        ref m_viewSettingsChanged,
                        newHandler, prevHandler);
                } while (currHandler != prevHandler);
            }
        }   /* Custom event */

        /// <summary>
        /// The list must exist before AddStandardRenderers, which adds to it. Reset then supplies
        /// an empty threshold list and the default colocalization numerator.
        /// </summary>
        public SharedViewSettings()
        {
            this.OverlayRenderers = new List<IOverlayRenderer<FieldVan>>();
            this.AddStandardRenderers();

            this.Reset();
        }

        public List<IOverlayRenderer<FieldVan>> OverlayRenderers
        {
            get
            {
                return this.m_rendererSettings;
            }

            set
            {
                this.m_rendererSettings = value;
            }
        }

        public ScoreViewSettings ScoreViewSettings
        {
            get { return this.m_scoreViewSettings; }
            set { this.m_scoreViewSettings = value; }
        }

        public ThresholdMaskParameters ColocNumeratorParameters
        {
            get { return this.m_colocNumeratorParameters; }
            set { this.m_colocNumeratorParameters = value; }
        }

        public List<ThresholdMaskParameters> ThresholdParameters
        {
            get { return this.m_thresholdParameters; }
            set { this.m_thresholdParameters = value; }
        }

        /// <summary>
        /// Raises the omnibus image-settings change only when the new table differs by !=, so
        /// reassigning the same table raises nothing.
        /// </summary>
        public PhenotypeResultCollectionTable PhenotypeDetails
        {
            get { return this.m_phenotypes; }
            set
            {
                if (value != this.m_phenotypes)
                {
                    this.m_phenotypes = value;
                    this.SendViewSettingsChanged(this, ViewChangeInfo.evci_ImageSettingsChangedOmnibus);
                }
            }
        }

        public EPixelUnitType UnmixedPixelUnit
        {
            get { return this.m_unmixedPixelUnit; }

            set
            {
                if (this.m_unmixedPixelUnit != value)
                {
                    this.m_unmixedPixelUnit = value;
                    this.SendViewSettingsChanged(this, ViewChangeInfo.evci_ImageSettingsChangedOmnibus);
                }
            }
        }

        /// <summary>
        /// Unlike ImageScaling, there is no equality check: every assignment, even of the same
        /// array, raises evci_ImageScalingChanged.
        /// </summary>
        public SerializableRange<decimal>[] SelectedScalingLimits
        {
            get { return this.m_selectedScalingLimits; }
            set
            {
                this.m_selectedScalingLimits = value;
                this.SendViewSettingsChanged(this, ViewChangeInfo.evci_ImageScalingChanged);
            }
        }

        public EImageScaling ImageScaling
        {
            get { return this.m_imageScaling; }

            set
            {
                // The early return stops a repeated assignment of the current mode from raising an
                // event.
                if (value == this.m_imageScaling)
                {
                    return;
                }

                this.m_imageScaling = value;
                this.SendViewSettingsChanged(this, ViewChangeInfo.evci_ImageScalingChanged);
            }
        }

        /// <summary>
        /// Raises evci_ScoreDisplayChanged only when the value differs. When the value is true, it
        /// also makes visible the nuclear, cytoplasm and membrane renderers for any compartment
        /// that scoring uses.
        /// </summary>
        public bool ShowScoreThresholds
        {
            get { return this.m_showScoreThresholds; }

            set
            {
                if (value != this.m_showScoreThresholds)
                {
                    this.SendViewSettingsChanged(this, ViewChangeInfo.evci_ScoreDisplayChanged);
                }

                this.m_showScoreThresholds = value;

                var changedVisibility = false;
                if (value) // note that visibility never goes from "true" to "false" programmatically
                {
                    // |= does not short-circuit, so all three compartments are checked. Example:
                    // scoring on Nucleus with a hidden NuclearRenderer gives true from the first
                    // call, and the other two calls still run.
                    changedVisibility |= this.ShowCompartment(CellCompartment.CompartmentType.Nucleus, typeof(NuclearRenderer));
                    changedVisibility |= this.ShowCompartment(CellCompartment.CompartmentType.Cytoplasm, typeof(CytoplasmRenderer));
                    changedVisibility |= this.ShowCompartment(CellCompartment.CompartmentType.Membrane, typeof(MembraneRenderer));
                }

                // When ShowCompartment changed a visibility, the renderer has already raised the
                // overlay event, so it is sent here only when nothing changed.
                if (!changedVisibility)
                {
                    this.SendViewSettingsChanged(this, ViewChangeInfo.evci_ImageOverlaysChanged);
                }
            }
        }

        /// <summary>
        /// Raises evci_ScoreDisplayChanged only on an actual change, but raises
        /// evci_ImageOverlaysChanged on every assignment.
        /// </summary>
        public EDoublePositivityDisplay DoublePositivityDisplay
        {
            get { return this.m_doublePositivityDisplay; }

            set
            {
                if (value != this.m_doublePositivityDisplay)
                {
                    this.SendViewSettingsChanged(this, ViewChangeInfo.evci_ScoreDisplayChanged);
                }

                this.m_doublePositivityDisplay = value;
                this.SendViewSettingsChanged(this, ViewChangeInfo.evci_ImageOverlaysChanged);
            }
        }

        /// <summary>
        /// Both properties read the pair set by SelectPhenotypeSchema or loaded by Deserialize.
        /// </summary>
        public Guid SelectedPhenotypeSchemaId { get { return this.m_selectedPhenotypeSchemaIdAndName.First; } }

        public string SelectedPhenotypeSchemaName { get { return this.m_selectedPhenotypeSchemaIdAndName.Second; } }

        /// <summary>
        /// Replaces the threshold list with a new empty one and recreates the colocalization
        /// numerator parameters. Renderers, scaling and phenotype settings are left as they are,
        /// and neither setter used here raises an event.
        /// </summary>
        public void Reset()
        {
            this.ThresholdParameters = new List<ThresholdMaskParameters>();

            this.ColocNumeratorParameters = new ThresholdMaskParameters("Numerator",
                Color.Yellow, false, 0.0f, 0.0f, 0);
        }

        /// <summary>
        /// Returns true only when the compartment is used by scoring and GetVisibility reported its
        /// renderer type hidden, after switching that renderer visible.
        /// </summary>
        bool ShowCompartment(CellCompartment.CompartmentType ctype, Type type)
        {
            if (this.IsCompartmentUsedByScoring(ctype))
            {
                if (!this.GetVisibility(type))
                {
                    this.SetVisibility(type, true);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Raises the ViewSettingsChangedEvent.
        /// </summary>
        /// <param name="obj">"this" or other sender of the event</param>
        /// <param name="info">The ViewChangeInfo to send to SVC users and recipients</param>
        protected void SendViewSettingsChanged(object obj, ViewChangeInfo info)
        {
            if (this.m_viewSettingsChanged != null)
            {
                this.m_viewSettingsChanged(obj, info);
            }
        }   /* SendViewSettingsChanged */

        /// <summary>
        /// Adds one instance of each standard renderer type in a fixed order;
        /// ExtractedSignalRenderer and PhenotypeTrainingRenderer get false where the others get
        /// true. Because AddOverlayRenderer skips types already present, calling this again, as
        /// Deserialize does, only appends the types the list lacks.
        /// </summary>
        protected void AddStandardRenderers()
        {
            this.AddOverlayRenderer(new ClassMapRenderer(true));
            this.AddOverlayRenderer(new TrainingRegionRenderer(true));

            this.AddOverlayRenderer(new NuclearRenderer(true));
            this.AddOverlayRenderer(new CytoplasmRenderer(true));
            this.AddOverlayRenderer(new MembraneRenderer(true));
            this.AddOverlayRenderer(new ComponentRegionRenderer(true));

            this.AddOverlayRenderer(new ColocRenderer(true));

            this.AddOverlayRenderer(new PhenotypeRenderer(true));
            this.AddOverlayRenderer(new SpectralRegionRenderer(true));

            this.AddOverlayRenderer(new ExtractedSignalRenderer(false));
            this.AddOverlayRenderer(new PhenotypeTrainingRenderer(false));

            this.AddOverlayRenderer(new LegendRenderer(true));
            this.AddOverlayRenderer(new ProcessRegionRenderer(true));
            this.AddOverlayRenderer(new PreviewRegionRenderer(true));
        }

        /// <summary>
        /// Compares exact runtime types, so the first instance of a type wins and later ones of
        /// that type are ignored.
        /// </summary>
        public void AddOverlayRenderer(IOverlayRenderer<FieldVan> renderer)
        {
            // overlay already exists, don't add it
            if (OverlayRenderers.Find(a => a.GetType() == renderer.GetType()) != null)
            {
                return;
            }

            OverlayRenderers.Add(renderer);
        }

        /// <summary>
        /// Does nothing when no renderer of exactly this type is present.
        /// </summary>
        public void SetVisibility(Type rendererType, bool visible)
        {
            var renderer = this.FindOverlay(rendererType);
            if (renderer != null)
            {
                renderer.Visible = visible;
            }
        }

        public bool GetVisibility(Type rendererType)
        {
            // A missing renderer counts as not visible.
            return this.FindOverlay(rendererType)?.Visible ?? false;
        }

        /// <summary>
        /// Stores the dictionary on the PhenotypeRenderer and raises no event; does nothing if the
        /// list holds no PhenotypeRenderer.
        /// </summary>
        public void SetPhenotypeVisibility(Dictionary<Guid, bool> visibility)
        {
            var renderer = this.FindOverlay(typeof(PhenotypeRenderer));
            if (renderer != null)
            {
                ((PhenotypeRenderer)renderer).VisiblePhenotypes = visibility;
            }
        }

        /// <summary>
        /// Returns null when the list has no PhenotypeRenderer, so callers must handle null.
        /// </summary>
        public Dictionary<Guid, bool> GetPhenotypeVisibility()
        {
            var renderer = this.FindOverlay(typeof(PhenotypeRenderer));
            if (renderer != null)
            {
                return ((PhenotypeRenderer)renderer).VisiblePhenotypes;
            }
            return null;
        }

        /// <summary>
        /// Linear search for the first renderer whose runtime type equals overlayType exactly, so
        /// base or interface types never match. Returns null when none matches, including after
        /// Dispose has cleared the list.
        /// </summary>
        public IAlphaVisible FindOverlay(Type overlayType)
        {
            foreach (var renderer in this.OverlayRenderers)
            {
                if (renderer.GetType().Equals(overlayType))
                {
                    return renderer;
                }
            }
            return null;
        }

        /// <summary>
        /// Only the id decides whether the event fires, but the name is stored either way. Example:
        /// selecting the current id with a new name updates SelectedPhenotypeSchemaName silently,
        /// while a different id raises evci_PhenotypeSchemaChanged.
        /// </summary>
        public void SelectPhenotypeSchema(Pair<Guid, string> schemaIdAndName)
        {
            var changed = schemaIdAndName.First != this.m_selectedPhenotypeSchemaIdAndName.First;
            this.m_selectedPhenotypeSchemaIdAndName = schemaIdAndName;
            if (changed)
            {
                this.SendViewSettingsChanged(this, ViewChangeInfo.evci_PhenotypeSchemaChanged);
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Disposes each renderer and empties the list, so afterwards FindOverlay returns null,
        /// GetVisibility returns false and GetPhenotypeVisibility returns null.
        /// </summary>
        public virtual void Dispose()
        {
            foreach (var renderer in this.OverlayRenderers)
            {
                renderer.Dispose();
            }

            this.OverlayRenderers.Clear();
        }

        #endregion

        #region IMangoSerializable Members

        /// <summary>
        /// Writes version 11 and then each setting under a key string that Deserialize must read
        /// with exactly the same name.
        /// </summary>
        public void Serialize(Serializer ser)
        {
            ser.Serialize(11, "Version");
            ser.Serialize(this.m_phenotypes, "v6,5_PhenotypeDetails");
            ser.Serialize(this.m_selectedPhenotypeSchemaIdAndName, "v5_PhenotypeSchemaId");
            ser.Serialize(this.UnmixedPixelUnit, "v5_RenderPixelUnits");
            ser.Serialize(this.ImageScaling, "v5_ImageScaling");
            ser.Serialize(this.SelectedScalingLimits, "v5_SelectedScalingLimits");
            ser.Serialize(this.ThresholdParameters, "v4_ThresholdParameters");
            ser.Serialize(this.ColocNumeratorParameters, "v2_ColocNumeratorParameters");
            ser.Serialize(this.ScoreViewSettings, "ScoreViewSettings");
            ser.Serialize(this.ShowScoreThresholds, "v7_ShowScoreThresholds");
            ser.Serialize(this.OverlayRenderers, "v8_OverlayRenderers");
        }

        public void Deserialize(Serializer ser)
        {
            // Each case reads the keys its version added and then jumps to the next lower case, so
            // version N reads the fields of every version from N down to 1. Example: version 8
            // reads the scaling mode and limits and the threshold parameters, skips the v3 flag,
            // then reads colocalization, score settings and the threshold flag, skips the v1 lists
            // and ends with the renderers. A version outside 1 to 11 throws.
            var version = ser.Deserialize<int>("Version");
            switch (version)
            {
                default:
                    throw new ArgumentOutOfRangeException("version",
                        string.Format("Unknown version of serialized SharedViewSettings {0}", version));
                case (11):
                    this.m_phenotypes = ser.Deserialize<PhenotypeResultCollectionTable>("v6,5_PhenotypeDetails");
                    goto case (10);
                case (10):
                    this.m_selectedPhenotypeSchemaIdAndName = ser.Deserialize<Pair<Guid, string>>("v5_PhenotypeSchemaId");
                    goto case (9);
                case (9):
                    this.m_unmixedPixelUnit = ser.Deserialize<EPixelUnitType>("v5_RenderPixelUnits");
                    goto case (8);
                case (8):
                    this.m_imageScaling = ser.Deserialize<EImageScaling>("v5_ImageScaling");
                    this.m_selectedScalingLimits = ser.Deserialize<SerializableRange<decimal>[]>("v5_SelectedScalingLimits");
                    goto case (7);
                case (7):
                    this.ThresholdParameters = ser.Deserialize<List<ThresholdMaskParameters>>("v4_ThresholdParameters");
                    goto case (6);
                case (6):
                    // Goes through the ImageScaling setter, so loading an older save can raise
                    // evci_ImageScalingChanged.
                    if (version < 8)
                    {
                        bool oldVersionFlag = ser.Deserialize<bool>("v3_ShowImageScaling");
                        this.ImageScaling = oldVersionFlag ?
                            EImageScaling.AcrossAll :
                            EImageScaling.Individually;
                    }
                    goto case (5);
                case (5):
                    this.ColocNumeratorParameters = ser.Deserialize<ThresholdMaskParameters>("v2_ColocNumeratorParameters");
                    goto case (4);
                case (4):
                    this.ScoreViewSettings = ser.Deserialize<ScoreViewSettings>("ScoreViewSettings");
                    // ScoreViewSettings is assigned first, so the compartment check in this setter
                    // sees the loaded scoring settings; the setter can raise change events and
                    // show compartment renderers during loading.
                    this.ShowScoreThresholds = ser.Deserialize<bool>("v7_ShowScoreThresholds");
                    goto case (3);
                case (3):
                    // Versions before 7 kept the threshold parameters under older keys, and
                    // v1_ScoreList is read first.
                    if (version < 7)
                    {
                        this.ThresholdParameters = ser.Deserialize<List<ThresholdMaskParameters>>("v1_ScoreList");
                    }
                    goto case (2);
                case (2):
                    if (version < 7)
                    {
                        // This second key is read for every version before 7, but its list is used
                        // only when the first key left the list empty.
                        var loadedScoreList = ser.Deserialize<List<ThresholdMaskParameters>>("v1_ThresholdScoreList");
                        if (this.ThresholdParameters.Count == 0)
                        {
                            // the original serialized variable name of the score list was ScoreList, but was erroneously changed to ThresholdScoreList
                            // for historical reasons on Feb 27, 2010--we need to uphold the ability to load the list using either name.
                            this.ThresholdParameters = loadedScoreList;
                        }
                    }
                    goto case (1);
                case (1):
                    // The loaded renderers replace the current list. AddStandardRenderers then
                    // appends each standard type the saved list lacks, while the loaded instances
                    // stay as they were.
                    var loadedRenderers = ser.Deserialize<List<IOverlayRenderer<FieldVan>>>("v8_OverlayRenderers");

                    OverlayHelpers.MakeProcessRendererLastToDraw(loadedRenderers);

                    OverlayRenderers.Clear();
                    OverlayRenderers.AddRange(loadedRenderers);
                    this.AddStandardRenderers();
                    break;
            }
        }
        #endregion


        /// <summary>
        /// True when the compartment is the primary scoring compartment, or when the score type is
        /// DoublePositivity and it is the second compartment. Example: with Nucleus and Membrane
        /// under DoublePositivity, Membrane gives true, but under another score type Membrane gives
        /// false. Null score settings give false.
        /// </summary>
        bool IsCompartmentUsedByScoring(CellCompartment.CompartmentType senderCmpType)
        {
            if (this.ScoreViewSettings == null)
            {
                return false;
            }

            if (this.ScoreViewSettings.CompartmentType == senderCmpType)
            {
                return true;
            }
            if (this.ScoreViewSettings.ScoreType == ScoreViewSettings.Histograms.DoublePositivity)
            {
                if (this.ScoreViewSettings.CompartmentType2 == senderCmpType)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The chosen value is held by the DoublePositivityDisplay property and is not serialized.
        /// </summary>
        public enum EDoublePositivityDisplay
        {
            Double,
            Compartment1,
            Compartment2
        }
    }
}
