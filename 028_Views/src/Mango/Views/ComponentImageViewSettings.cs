using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using FenteRia;
using Mango.Data;
using Mango.Serialization;

namespace Mango.Views {
  /// <summary>
  /// Serialized under this fixed name, so renaming the class does not change what is written to or
  /// read from saved settings.
  /// </summary>
  [MangoSerialization(SerializeAs = @"ComponentImageViewSettings")]
  /// <summary>Image view settings for single components of multispectral images.</summary>
  public partial class ComponentImageViewSettings : CompositeImageViewSettings, IMangoSerializable {
    #region Fields
    /// <summary>
    /// Holds the full component list of the data; the renderer's own list holds only the one or two
    /// layers built by SetComponent.
    /// </summary>
    private IList<ComponentLayerInfo> componentInfo;
    private bool m_dataSupportsSimulatedPathologyView;
    private EImagingMode m_imagingMode;
    #endregion

    #region Properties
    /// <summary>The index of the component whose view settings are given here.</summary>
    /// <remarks>Returns -1 if the component info isn't yet set up.</remarks>
    public int ComponentIndex => (ComponentInfo != null)? ComponentInfo.ComponentIndex : -1;

    /// <summary>The name of the component whose settings are given here.</summary>
    /// <returns> The name of the component, or an empty string if ComponentInfo is null.</returns>
    public string ComponentName => (ComponentInfo != null)? ComponentInfo.Name : string.Empty;

    /// <summary>The epitope of the component whose settings are given here.</summary>
    /// <returns> The epitope of the component, or an empty string if ComponentInfo is null.</returns>
    public string ComponentEpitope => (ComponentInfo != null)? ComponentInfo.Epitope : string.Empty;

    /// <summary>Sets the display mode and re-applies the current component.</summary>
    public override DisplayMode DisplayMode {
      // Only a renderer that implements IDisplayModeSelectable can take a new display mode; for
      // any other renderer the value is dropped without touching the base setting.
      set {
        var component = PictureRenderer as IDisplayModeSelectable;
        if (component == null) {
          return;
        }

        // Setting the mode it already has returns early, so the layers are not rebuilt for
        // nothing.
        if (component.DisplayMode == value) return;
        base.DisplayMode = value;

        // The layer colours and scale factors depend on the display mode, so the current component
        // is rebuilt after the mode changes.
        SetComponent(ComponentIndex);
      }
    }

    /// <summary>The info for the currently selected component.</summary>
    /// <returns> The first component layer info of the picture renderer, or null if it has none.</returns>
    protected ComponentLayerInfo ComponentInfo {
      get {
        // This is the renderer's current layer list, not the stored componentInfo field, so index
        // 0 is the shown component and never the counterstain added after it.
        var componentInfos = GetPictureRendererComponentInfos();
        return (componentInfos == null) ? null : componentInfos[0];
      }
    }

    /// <summary>Returns true if the image supports the simulated pathology view(s).</summary>
    /// <returns> True if the image supports the simulated pathology views; false otherwise.</returns>
    /// <remarks>A value of false implies that the image does not have an appropriate counterstain.</remarks>
    public bool DataSupportsSimulatedPathologyView {
      get { return m_dataSupportsSimulatedPathologyView; }
      set { m_dataSupportsSimulatedPathologyView = value; }
    }

    /// <summary>The imaging mode for the current image.</summary>
    public EImagingMode ImagingMode {
      get { return m_imagingMode; }
      set { m_imagingMode = value; }
    }

    /// <summary>Returns true if the image is being viewed in a simulated pathology view.</summary>
    /// <returns>
    /// False if the display mode is not absorptive, if DataSupportsSimulatedPathologyView is false, or if no
    /// counterstain was found; otherwise true.
    /// </returns>
    public bool IsSimulatedPathologyView {
      get {
        if (DisplayMode != DisplayMode.edm_Absorptive) return false;
        if (!DataSupportsSimulatedPathologyView) return false;
        // All three checks must pass; a counterstain alone is not enough when the data is flagged
        // as not supporting the view.
        return FindCounterstainComponent() != null;
      }
    }
    #endregion

    #region Constructors/Destructors
    /// <summary>Initializes a new instance of the ComponentImageViewSettings class.</summary>
    public ComponentImageViewSettings() : base(ImageViewType.EImageView_Component) {
      Name = @"Component View";
    }
    #endregion

    #region Methods
    private IList<ComponentLayerInfo> GetPictureRendererComponentInfos() {
      var selectable = PictureRenderer as IComponentSelectable;
      // A renderer that is not component-selectable, has no list or has an empty list all give
      // null, so callers only need to check for null before taking element 0.
      if ((selectable != null) && (selectable.ComponentInfo != null) && (selectable.ComponentInfo.Count >= 1)) {
        return selectable.ComponentInfo;
      }

      return null;
    }

    /// <summary>Sets the “component info”, which contains information about the components from the van, specifically the name, epitope, etc.</summary>
    /// <param name="componentInfo">An IList that contains information about the components from the van.</param>
    public override void SetComponentInfo(IList<ComponentLayerInfo> componentInfo) {
      this.componentInfo = componentInfo;
    }

    /// <summary>Get the component layer info stored in this object.</summary>
    /// <returns>The component layer info.</returns>
    public override IList<ComponentLayerInfo> GetComponentLayerInfo() {
      // Never returns null; with no info set, callers get a new empty list, and adding to it does
      // not change this object.
      return (componentInfo == null) ? new List<ComponentLayerInfo>() : componentInfo;
    }

    /// <summary> Sets the component in which the settings are to be referred.</summary>
    /// <param name="index">The index of the component that is currently shown in the image.</param>
    public void SetComponent(int index) {
      // The configured colours and scale maxima are read before the index check, on every call, so
      // configuration changes apply the next time a component is set.
      var simHHighlightStainColor = ConfigUtils.Get<Color>(StringLookup.GetString(311639056), Color.FromArgb(255, 110, 190));
      var simHCounterstainColor = ConfigUtils.Get<Color>(StringLookup.GetString(311639043), Color.RoyalBlue);
      var simHGenericStainColor = ConfigUtils.Get<Color>(StringLookup.GetString(311639288), Color.FromArgb(165, 42, 20));
      var simHCounterstainScaleMax = ConfigUtils.Get<decimal>(StringLookup.GetString(311639273), 120m);
      var simHSecondaryScaleMax = ConfigUtils.Get<decimal>(StringLookup.GetString(311639233), 160m);

      // An index of -1 is what ComponentIndex gives when no renderer info exists; out-of-range
      // indexes are also ignored. componentInfo must already be set, or Count() throws.
      if ((index == -1) || (index >= componentInfo.Count())) {
        return;
      }

      var isAbsorptiveView = (DisplayMode == DisplayMode.edm_Absorptive);

      decimal[] absoluteScaleFactors = null;
      var counterstain = FindCounterstainComponent();
      if ((counterstain != null) && DataSupportsSimulatedPathologyView) {
        // We are going to have up to two layers if we're in simulated pathology view, and one layer otherwise.
        var layers = new List<ComponentLayerInfo>();

        // When any layer other than the counterstain is selected, it is shown together with the counterstain.
        var counterstainIsSelected = counterstain.ComponentIndex == index;
        // A selected non-counterstain comes first and the counterstain second, so the scale
        // factors at [0] and [1] follow that order.
        if (!counterstainIsSelected) {
          var component = componentInfo[index];

          // Outside absorptive mode the layers are white, and the stained colour is kept only in
          // AlternateColor.
          var nonCounterstainColor = isAbsorptiveView
            ? (IsHighlightStainLayer(component) ? simHHighlightStainColor : simHGenericStainColor)
            : Color.White;
          var nonCounterstainComponentLayerInfo = new ComponentLayerInfo(nonCounterstainColor, component.ComponentIndex, component.Name, true);
          nonCounterstainComponentLayerInfo.AlternateColor = component.Color;
          layers.Add(nonCounterstainComponentLayerInfo);

          if (isAbsorptiveView) {
            // Each factor is 100 divided by the configured maximum; with the defaults of 160 and
            // 120 this gives 0.625 for the secondary stain and about 0.833 for the counterstain.
            absoluteScaleFactors = new[] { 100.0m / simHSecondaryScaleMax, 100.0m / simHCounterstainScaleMax };
          }
        }
        else if (isAbsorptiveView) {
          // Only one layer is shown.
          absoluteScaleFactors = new[] { 100.0m / simHCounterstainScaleMax };
        }

        // In non-absorptive mode the counterstain is kept as a layer but hidden unless it is the
        // selected component itself.
        var counterstainComponentLayerInfo = new ComponentLayerInfo(isAbsorptiveView ? simHCounterstainColor : Color.White, counterstain.ComponentIndex, counterstain.Name, isAbsorptiveView || counterstainIsSelected);
        counterstainComponentLayerInfo.AlternateColor = counterstain.Color;
        layers.Add(counterstainComponentLayerInfo);

        SetComponentInfos(layers, absoluteScaleFactors);

        // Abundance is off whenever layers are combined with the counterstain and on only for the
        // single-component view.
        Abundance = false;
      }
      else {
        // We're just showing the single selected component.
        var info = new ComponentLayerInfo(Color.White, index, componentInfo[index].Name, true);
        info.AlternateColor = componentInfo[index].Color;

        // Here absoluteScaleFactors is always null, so the renderer gets no fixed scaling.
        SetComponentInfos(new List<ComponentLayerInfo> { info }, absoluteScaleFactors);

        Abundance = true;
      }
    }

    /// <summary>Finds the component that is likely the counterstain.</summary>
    /// <returns>The counterstain component, or null if the image contains no counterstains.</returns>
    public ComponentLayerInfo FindCounterstainComponent() {
      if (componentInfo == null) {
        return null;
      }

      // The first name that matches wins; when several components match, the later ones are never
      // used as the counterstain.
      var counterstains = componentInfo.FirstOrDefault(IsCounterstainName);
      return counterstains;
    }

    /// <summary>Checks if the given name is (likely) a counterstain given the imaging mode (fluorescence/brightfield).</summary>
    /// <param name="name">The name of the stain/component to check.</param>
    /// <param name="imagingMode">The imaging mode of the data source or component.</param>
    /// <returns>True if the name is (likely) a counterstain; false otherwise.</returns>
    /// <remarks>Is at least case-insensitive.</remarks>
    public static bool IsCounterstainName(string name, EImagingMode imagingMode) {
      // Make sure comparisons are case insensitive
      name = name.ToLowerInvariant();

      // NOTE: The below are heuristics based on the component name only.

      if (imagingMode == EImagingMode.im_Fluorescence) {
        // For fluorescence, heuristic is to use anything with DAPI in the name
        return name.Contains("dapi");
      }
      else if (imagingMode == EImagingMode.im_Brightfield) {
        // In brightfield, heuristic is to use anything with either hematoxylin or haematoxylin in it.
        return name.Contains("hematox") || name.Contains("haematox");
      }

      // Any imaging mode other than fluorescence or brightfield never has a counterstain, so the
      // simulated pathology view is not offered.
      return false;
    }

    /// <summary>Checks if the given component is shown in the highlight color in the simulated pathology view.</summary>
    /// <param name="component">The component to check.</param>
    /// <returns>True if the component gets the highlight color; false otherwise.</returns>
    private bool IsHighlightStainLayer(ComponentLayerInfo component) {
      // Names are lowercased before comparison, so the looked-up strings must be lowercase to
      // match.
      var name = component.Name.ToLowerInvariant();
      if (ImagingMode == EImagingMode.im_Fluorescence) {
        // In fluorescence mode a component matches either by an exact name or by containing a
        // second string; other modes use containment only.
        return name.Equals(StringLookup.GetString(311639188)) || name.Contains(StringLookup.GetString(311639199));
      }

      return name.Contains(StringLookup.GetString(311639178));
    }

    /// <summary> Checks if the given component is a counterstain.</summary>
    /// <param name="component">The component to check.</param>
    /// <returns>True if the component is a counterstain; false otherwise.</returns>
    private bool IsCounterstainName(ComponentLayerInfo component) {
      return IsCounterstainName(component.Name, ImagingMode);
    }

    private void SetComponentInfos(List<ComponentLayerInfo> layers, decimal[] component_scale_factors) {
      // The cast throws if the renderer is not a ComponentRenderer.
      var ir = (ComponentRenderer)PictureRenderer;
      // Both properties are set inside one BeginUpdate/EndUpdate pair, and the finally block makes
      // sure EndUpdate runs even if a setter throws.
      ir.BeginUpdate();
      try {
        ir.ComponentInfo = layers;
        ir.ScaleWindowFactor = component_scale_factors;
      }
      finally {
        ir.EndUpdate();
      }
    }

    /// <summary> Copies the scale limits of compositeSettings to the components shown here.</summary>
    /// <param name="compositeSettings">The image view settings to copy the scale limits from.</param>
    public void CopyScaleLimitsFrom(CompositeImageViewSettings compositeSettings) {
      var ir = (ComponentRenderer)PictureRenderer;
      ISignalScalable<FieldVan> scalable = ir;
      // After the cast above this is only null when PictureRenderer itself is null.
      if (scalable == null) {
        return;
      }

      if (compositeSettings.CustomScaleLimits == null) {
        scalable.CustomScaleLimits = null;
      }
      else {
        // Limits are picked by each shown layer's ComponentIndex, so the composite array must have
        // an entry for every index the renderer shows.
        var ranges = ir.ComponentInfo.Select(info => compositeSettings.CustomScaleLimits[info.ComponentIndex]).ToArray();
        scalable.CustomScaleLimits = ranges;
      }
    }
    #endregion

    #region Serialization/deserialization
    #region IMangoSerializable Members
    /// <seealso cref="CompositeImageViewSettings.Serialize"/>
    public override void Serialize(Serializer ser) {
      // The version is written before the base data, because Deserialize reads it first to decide
      // how to read the rest.
      ser.Serialize(3, @"SerializationVersion");
      base.Serialize(ser);
    }

    /// <seealso cref="CompositeImageViewSettings.Deserialize"/>
    public override void Deserialize(Serializer ser) {
      var version = ser.Deserialize<int>(@"SerializationVersion");

      if (version >= 3) {
        // Only version 3 and later use the base format; older data goes through the legacy reader
        // below.
        base.Deserialize(ser);
      }
      else {
        // Older versions stored the renderers in a format of their own.
        DeserializeOldOverlayRenderers(ser);
      }

      // Versions 1 and 2 also stored component selection values.
      if (version < 3) {
        // This runs after the renderers are restored, because SetComponent for version 1 needs the
        // picture renderer.
        DeserializeSelectedComponent(version, ser);
      }
    }

    /// <summary>Deserialize using old serializer (versions 1, 2 and 3).</summary>
    /// <param name="ser">The de-serializer.</param>
    private void DeserializeOldOverlayRenderers(Serializer ser) {
      // The old format stores a second version number of its own, read here apart from the outer
      // one.
      var version = ser.Deserialize<int>(@"SerializationVersion");

      switch (version) {
        case 3:
          DeserializeVersion3(ser);
          break;
        case 1:
        case 2:
          DeserializeVersion2(ser, version);
          break;
        default:
          // Versions outside 1 to 3 stop the load with an exception instead of reading the stream
          // wrongly.
          throw new ArgumentOutOfRangeException(nameof(version), $"Version {version} is not supported.");
      }
    }

    /// <summary>Deserialize the sub-components (from the serializer).</summary>
    /// <param name="ser">The <see cref="Serializer"/> to use for deserializing.</param>
    private void DeserializeVersion3(Serializer ser) {
      m_pictureRenderer = ser.Deserialize<IPictureRenderer<FieldVan>>(m_tokenPictureRenderer);
      ConnectRenderer(m_pictureRenderer, true);

      var loadedOverlayRenderers = ser.Deserialize<List<IOverlayRenderer<FieldVan>>>(m_tokenOverlayRenderers);
      // The process renderer is moved to the end of the list so it draws last, over the other
      // overlays.
      OverlayHelpers.MakeProcessRendererLastToDraw(loadedOverlayRenderers);

      OverlayRenderers.Clear();
      OverlayRenderers.AddRange(loadedOverlayRenderers);
      SetOverlayConnection(true);
    }

    /// <summary>Deserialize the <see cref="IOverlayRenderer{TVan}"/>s stored by versions 1 and 2 out of <see cref="Serializer"/>.</summary>
    [SuppressMessage(@"StyleCop.CSharp.ReadabilityRules", "SA1120:CommentsMustContainText", Justification = @"Comments are for code review; they don't offer anything to be documented outside that context.")]
    private void DeserializeVersion2(Serializer ser, int version) {
      OverlayRenderers.Clear();

      var showClassMap = ser.Deserialize<bool>(m_tokenShowClassMap);
      var showCytoplasm = ser.Deserialize<bool>(m_tokenShowCytoplasm);
      // Version 1 has no membrane flag, so none is read and membrane stays hidden; the read order
      // must match the order the values were written.
      var showMembrane = version == 1 ? false : ser.Deserialize<bool>(m_tokenShowMembrane);
      var showNuclear = ser.Deserialize<bool>(m_tokenShowNuclear);
      var showNear = ser.Deserialize<bool>(m_tokenShowNear);
      var showSimulatedPath = ser.Deserialize<bool>(m_tokenShowSimulatedPath);

      // The renderers are rebuilt here from the stored visibility flags, because the old format
      // held flags and no renderer objects.
      AddOverlayRenderer(new ClassMapRenderer(showClassMap));
      AddOverlayRenderer(new NucleolusRenderer(showSimulatedPath));
      AddOverlayRenderer(new NuclearRenderer(showNuclear));
      AddOverlayRenderer(new CytoplasmRenderer(showCytoplasm));
      AddOverlayRenderer(new MembraneRenderer(showMembrane));
      AddOverlayRenderer(new ProcessRegionRenderer(showNear));
    }

    /// <summary>
    /// Deserialize bits specific to the older version.
    /// Called at the end of Deserialize method.
    /// </summary>
    /// <param name="version">Version of the serializer.</param>
    /// <param name="ser">The <see cref="Serializer"/> to use for deserializing.</param>
    /// <exception cref="ArgumentOutOfRangeException">Thrown when version is not supported.</exception>
    private void DeserializeSelectedComponent(int version, Serializer ser) {
      switch (version) {
        case 1:
          m_scaleAcrossImagesLegacy = ser.Deserialize<bool>(m_tokenScaleAcrossImages);

          var componentIndex = ser.Deserialize<int>(m_tokenComponentIndex);

          // The stored component name is read and not used.
          ser.Deserialize<string>(@"SelectedComponentName");

          // The selection is applied by index; the component list must already be set, or
          // SetComponent throws.
          SetComponent(componentIndex);
          break;
        case 2:
          m_scaleAcrossImagesLegacy = ser.Deserialize<bool>(m_tokenScaleAcrossImages);
          break;
        default:
          throw new ArgumentOutOfRangeException(nameof(version), $"Version {version} is not supported.");
      }
    }
    #endregion
    #endregion
  }
}
