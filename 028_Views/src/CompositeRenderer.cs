using System;
using System.Collections.Generic;
using System.Drawing;
using Cyvirel;
using FenteRia;
using Mango.Data;
using Mango.Serialization;
using Mango.Views;

/// A renderer that composites multiple monochrome values into a single, overall view.
[MangoSerialization(SerializeAs = "CompositeRenderer")]
partial class CompositeRenderer : PictureRendererBase, IDisplayModeSelectable, IComponentSelectable
{
    private DisplayMode displayMode;
    private bool alternativeColors;

    /// The ComponentLayerInfo that will be used to render the layers.
    private List<ComponentLayerInfo> componentInfo;

    /// List of mappings from 8-bit pixel values to Colors.  They are cached
    /// here to avoid recomputing them for each one of these that must be exported.
    private List<Dictionary<byte,Color>> cachedPalettes = new List<Dictionary<byte, Color>>();

    /// Flag that indicates whether the components are selectable.
    private bool selectable;

    /// Constructor.
    public CompositeRenderer()
        : base(false, CacheType.cst_Scaled | CacheType.cst_Rendered, 0f, 0f, 1f)
    {
    }

    /// Gets the Boolean value indicating whether the components are selectable.
    public bool IsSelectable() 
    {
        return selectable;
    }

    /// Sets the Boolean value indicating whether the components are selectable.
    public void SetSelectable(bool value)
    {
        selectable = value;
    }

    /// Indicates whether this image uses the alternative colors of the layers.
    public bool GetInvertColors()
    {
        return alternativeColors;
    }

    /// Sets whether the alternative colors are used
    /// and clears the cached palettes and image if
    /// it has changed.
    public void SetInvertColors(bool update )
    {
        if( update != GetInvertColors() )
        {
            alternativeColors = update;
            cachedPalettes.Clear();
            ClearRenderedBytes();
            NotifyChange(ViewChangeInfo.evci_ImageColorChanged);
        }
    }
    
    /// The list of displayed layer names and colors.
    public virtual IList<ComponentLayerInfo> ComponentInfo
    {
        get => componentInfo;
        
        set
        {
            // Assigning the same list instance is a no-op and raises no change notification.
            if (ReferenceEquals(value, componentInfo))
                return;

            //
            // If components are being hidden or shown then we need to invalidate all the caches.
            // Otherwise, we can stick with the cached images and just reassemble it.
            //
            if (CompositeHasChanged(value, componentInfo))
            {
                cachedPalettes.Clear();
                ClearScaled();
                ClearRenderedBytes();
            }

            // The previous list is captured before the field is replaced so that brightness,
            // contrast and gamma can be carried over by layer name from the old layers to the new
            // ones.
            var layers = ComponentInfo;
            // A clone is stored rather than the caller's list, so later edits to the caller's list
            // do not reach this renderer without passing through this setter.
            componentInfo = ListUtil.SafeClone(value);
            ApplyBcgToComponents(layers);

            NotifyChange(ViewChangeInfo.evci_ImageComponentChanged);
        }
    }
    
    /// Determines whether we have a composite that has changed.  The parameters
    /// are the composite being set and the existing one.
    private bool CompositeHasChanged(IList<ComponentLayerInfo> v, IList<ComponentLayerInfo> existing)
    {
        return !ListUtil.ElementsEqual(v, existing);
    }

    /// Gets the DisplayMode that will be used to display the image being rendered.
    public DisplayMode DisplayMode
    {
        get => displayMode;
        set
        {
            if (value == DisplayMode)
                return;

            displayMode = value;
            cachedPalettes.Clear();
            ClearRenderedBytes();
            NotifyChange(ViewChangeInfo.evci_ImageColorChanged);
        }
    }

    /// Should be called when the ColorPalette has changed.
    public void InvalidatePalettes()
    {
        cachedPalettes.Clear();
        ClearRenderedBytes();
        NotifyChange(ViewChangeInfo.evci_ImageColorChanged);
    }

    protected override List<Array> GetLayerArrays(FieldVan var)
    {
        if (var == null || var.GetComponentCount() < 1 || ComponentInfo == null || ComponentInfo.Count < 1)
            return null;

        var components = var.GetComponents();

        // Only the first component's element type is checked; the remaining components are assumed
        // to share it.
        var firstArrayType = components[0].Image.GetType().GetElementType();
        switch (Type.GetTypeCode(firstArrayType))
        {
            case TypeCode.Byte:
            case TypeCode.Int16:
            case TypeCode.UInt16:
            case TypeCode.Single:
                return _GetArrays(components);

            default:
                throw new ArgumentException(Texts.S.FieldVanIsUnsupported);
        }
    }

    /// Determines whether this renderer is compatible with the given van.
    public override bool CompatibleWith(FieldVan v)
    {
        // With no layer info yet, any van is accepted.
        if (ComponentInfo == null)
            return true;

        var components = v.GetComponents();
        return System.Linq.Enumerable.All(ComponentInfo, componentLayerInfo => _ComponentExists(componentLayerInfo, components));
    }

    /// This is called when we are changing vans.
    protected override bool HandleEntryChange(FieldVan v, FieldVanChangeType t)
    {
        bool vanUpdated = base.HandleEntryChange(v, t);

        // A change in the van's components invalidates its scale limits, its cached entry and the
        // rendered bytes, and forces the update flag to true.
        if( t.ComponentsChanged() )
        {
            ClearScaleLimitsFor(v);
            PurgeEntry(v);
            ClearRenderedBytes();
            vanUpdated = true;
        }

        return vanUpdated;
    }

    protected override void OnBcgChanged()
    {
        // Palettes embed brightness, contrast and gamma, so they are dropped here; scaled data is
        // kept.
        cachedPalettes.Clear();
        NotifyChange(ViewChangeInfo.evci_ImageBcgChanged);
    }

    /// Determines if the given ComponentLayerInfo matches any of the range 
    /// [0, componentImages.Count) and a component with the same index and name exists.
    private bool _ComponentExists(ComponentLayerInfo cli, List<IComponentImage> componentImages)
    {
        var validIndexRange = new Range<int>(0, componentImages.Count);
        // The index must lie in [0, Count) and the name must also match; a valid index with a
        // different name still fails.
        if (validIndexRange.ContainsOpenRight(cli.ComponentIndex))
            return NameHelpers.NamesMatch(componentImages[cli.ComponentIndex].Name, cli.Name);

        return false;
    }

    /// Applies any changes to Brightness / Contrast in the Component Info when
    /// the Component Info is changed.
    protected virtual void ApplyBcgToComponents(IList<ComponentLayerInfo> existing)
    {
        if (ComponentInfo == null || ComponentInfo.Count == 0)
            return;

        // Generate Brightness and Contrast setting lists.
        var comp_B = _GetBrightnessBcgSettings(existing, Brightness, defaultBrightness);
        var comp_C = _GetBrightnessBcgSettings(existing, Contrast, defaultContrast);
        var comp_G = _GetBrightnessBcgSettings(existing, Gamma, defaultGamma);

        SetBcg(comp_B, comp_C, comp_G);
    }

    /// Gets a list of brightness and contrast values that correspond exactly to the component 
    /// info.  Uses the given components if there is a name match, otherwise uses the given
    /// defaults.
    private float[] _GetBrightnessBcgSettings(IList<ComponentLayerInfo> existing_cli, float[] b_c, float defaultVal)
    {
        // Each new layer starts at the default; for example, with three new layers and an old list
        // holding only "A" at position 1, the layer named "A" takes the old value at index 1 and
        // the other two keep the default.
        var weights = new float[ComponentInfo.Count];
        ArrayUtil.AssignAll(weights, defaultVal);

        if (existing_cli != null)
        {
            int count = existing_cli.Count;

            for (int i = 0; i < ComponentInfo.Count; i++)
            {
                for (int j = 0; j < count; ++j)
                {
                    // Matching is by name only, so the first old layer with the same name wins
                    // when names repeat.
                    if (!_Equals(ComponentInfo[i], existing_cli[j]))
                    {
                        continue;
                    }

                    // An old layer whose index has no entry in the settings array leaves the
                    // default in place.
                    if (j >= b_c.Length)
                    {
                        break;
                    }

                    weights[i] = b_c[j];
                    break;
                }
            }
        }

        return weights;
    }

    /// Checks if the component info objects have the same name.
    private bool _Equals(ComponentLayerInfo a, ComponentLayerInfo b)
    {
        return a.Name == b.Name;
    }

    /// Returns true if the scaling is not raw, or if the raw scale limits
    /// have the same number of entries as there are components.
    private bool _UsingValidRawScaleLimits( int numComponents )
    {
        // Non-raw scaling always passes; raw scaling needs exactly one limit pair per component.
        return  ScalingType != ScalingType.est_Raw ||
                (RawScaleLimits != null &&
                RawScaleLimits.Length == numComponents);
    }

    /// Verifies the existence of components behind an image. This could be used to verify
    /// the existence of cubes, but is purposely abstracted to only examine components since
    /// a cube does/may not exist for every component.
    private bool _ComponentsExistBehindImage( List<IComponentImage> components )
    {
        if (components == null)
            return false;

        var validIndexRange = new Range<int>(0, components.Count);

        return ComponentInfo != null &&
               ComponentInfo.Count > 0 &&
               System.Linq.Enumerable.All(ComponentInfo, componentLayerInfo => validIndexRange.ContainsOpenRight(componentLayerInfo.ComponentIndex));
    }

    private void _RefreshPalettes()
    {
        // Create list of palettes.
        if (cachedPalettes != null && cachedPalettes.Count == ComponentInfo.Count 
            && System.Linq.Enumerable.All(cachedPalettes, palette => palette != null && System.Linq.Enumerable.Count(palette) == 256))
            return;

        if (cachedPalettes == null)
            cachedPalettes = new List<Dictionary<byte, Color>>();
        else
            cachedPalettes.Clear();

        Color [] colors = _GetColorsOfComponents();
        // The BCG arrays are grown to the layer count before being indexed per layer below.
        EnsureBcgLength(ComponentInfo.Count);
        for (int i = 0; i < ComponentInfo.Count; ++i)
            cachedPalettes.Add(PaletteHelper.MakeColorPalette(DisplayMode, colors[i],
                Brightness[i], Contrast[i], Gamma[i]));
    }

    /// Returns the list of colors that should be used for the component colors.
    private Color [] _GetColorsOfComponents()
    {
        Color [] colors = new Color[ComponentInfo.Count];
        for (int i = 0; i < colors.Length; i++)
        {
            // Get the color of the layer, dependent on the draw alternative state.
            Color layerColor = _GetComponentColor(i);

            // The palettes show the complement of the color they are given, so the layer color is
            // passed complemented; a color that would not show (and alternate colors are not used)
            // is passed as it is, so its complement shows.
            colors[i] = _IsBlackLessIllogicalWithDisplayMode(
                layerColor, DisplayMode) && !GetInvertColors() ? layerColor : DrawingUtil.Complement(layerColor);
        }

        return colors;
    }

    /// Returns either the color of the layer, or the layer's alternate color if 
    /// all the items are to be drawn with alternate colors.
    private Color _GetComponentColor(int index)
    {
        return (GetInvertColors()) ? ComponentInfo[index].AlternateColor : ComponentInfo[index].Color;
    }

    /// Checks if the color is black or white and the current display mode
    /// would cause it to appear invisible against the background.
    private bool _IsBlackLessIllogicalWithDisplayMode(Color c, DisplayMode dm)
    {
        // This tests the DisplayMode property, not the dm parameter.
        if (c == Color.Black && DisplayMode == DisplayMode.edm_Radiant)
            return true;

        if (c == Color.White)
            return DisplayMode == DisplayMode.edm_Absorptive;

        return false;
    }

    /// Checks whether no layer in the component info is visible.
    private bool _FirstComponentInInfoIsFirstVisibleLayer()
    {
        // Despite the name, this is true only when no layer is visible, because the index search
        // returns Count in that case.
        return _GetIndexOfFirstVisibleLayer() == ComponentInfo.Count;
    }

    /// Iterates over the ComponentInfo list and returns the index 
    /// of the first visible layer. Returns the ComponentInfo.Count 
    /// in the event that there are no visible layers in the info.
    private int _GetIndexOfFirstVisibleLayer()
    {
        for (int i = 0; i < ComponentInfo.Count; ++i)
        {
            if (ComponentInfo[i].Visible)
                return i;
        }

        return ComponentInfo.Count;
    }

    public override SerializableRange<decimal>[] GetScaleLimitsForVan(FieldVan van)
    {
        if (_ComponentsExistBehindImage(van.GetComponents()))
        {
            return base.GetScaleLimitsForVan(van);
        }

        return null;
    }

    /// Gets the Arrays from the Van, one for each component listed in the ComponentLayerInfo.
    private List<Array> _GetArrays(IList<IComponentImage> components)
    {
        var arrays = new List<Array>();

        foreach (var componentLayerInfo in ComponentInfo)
        {
            // ComponentIndex is not range-checked here; an out-of-range index throws.
            var normalizedArray = components[componentLayerInfo.ComponentIndex].Image;
            arrays.Add(normalizedArray);
        }

        return arrays;
    }

    public override void Serialize(Serializer serializer)
    {
        serializer.Serialize(3, Texts.S.Serialization_SerializationVersion);

        base.Serialize(serializer);

        serializer.Serialize(GetInvertColors(), "Show Alternative Colors");
        serializer.Serialize(DisplayMode, "DisplayMode");
        serializer.Serialize(ComponentInfo, "ComponentInfo");
    }

    public override void Deserialize(Serializer serializer)
    {
        int serVersion = serializer.Deserialize<int>(Texts.S.Serialization_SerializationVersion);

        base.Deserialize(serializer);

        switch (serVersion)
        {
            case 1:
                // Version 1 has no alternative-colors entry, so it is turned off.
                SetInvertColors(false);
                break;

            case 2:
            case 3:
                // Version 2 data predates the stored cache type, so the constructor's
                // scaled-and-rendered cache type is restored.
                if (serVersion < 3)
                    CacheType = CacheType.cst_Scaled | CacheType.cst_Rendered;

                SetInvertColors(serializer.Deserialize<bool>("Show Alternative Colors"));
                break;

            default:
                throw new ArgumentOutOfRangeException(Texts.S.AttemptingToDeserializeUnknownVersion);
        }

        // Fields are assigned directly, bypassing the setters, so no caches are cleared, no BCG
        // carry-over runs and no change is notified.
        displayMode = serializer.Deserialize<DisplayMode>("DisplayMode");
        componentInfo = serializer.Deserialize<List<ComponentLayerInfo>>("ComponentInfo");
    }
}
