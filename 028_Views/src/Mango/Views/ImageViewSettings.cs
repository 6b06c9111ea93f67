using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Mango.Serialization;
using Mango.Data;


namespace Mango.Views {
  /// <summary>
  /// An object which can contain display settings for all IImageView classes.  The settings
  /// for each IImageView class are stored in an dictionary, with the corresponding enum 
  /// ImageView_Type as the key
  /// 
  /// RGB, Mono and Pseudocolor images views share the same RenderSettings objects, a different
  /// one for each channel. This means changing the brightness of one image will change the 
  /// same channel in other image windows.
  /// 
  /// Composite rendering has their own RenderSettings objects for each channel. Brightness 
  /// changes do not propagate.
  /// 
  /// </summary>
  [MangoSerializationAttribute(SerializeAs = "ImageViewSettings")]
  public partial class ImageViewSettings : SettingsByType<ImageViewType, ImageViewTypeSettings>, IMangoSerializable {
    private IConfigureImageViewSettings defaultRestorer;

    public ImageViewSettings(SharedViewSettings sharedSettings)
      : base(ImageViewSettings.AreEqual, (ImageViewType)(-1), sharedSettings) {

      // Starts on the cube view, so CurrentSettings has a valid type before any user choice.
      CurrentType = ImageViewType.EImageView_Cube;
    }


    public IConfigureImageViewSettings DefaultRestorer 
    {
        get => this.defaultRestorer;
        set => this.defaultRestorer = value;
    }



    // returns true if there is a ComponentImageView settings object, and if
    // it uses legacy scaling
    internal bool IsComponentScalingEnabled() {
      // Returns false when no component settings have been created yet, which Deserialize relies
      // on for version 3 data lacking a component view.
      if ( ComponentViewSettings != null ) {
        return ( ( ComponentImageViewSettings ) ComponentViewSettings ).UsesLegacyScaling();
      }  else {
        return false;
      }
    }

   
    private static bool AreEqual(ImageViewType left, ImageViewType right) {
      return left == right;
    }

    public void ShowClassMaskForAll(bool show) {
      SetVisibilityOfRenderTypeForAll(typeof(ClassMapRenderer), show);
    }

    public void ShowNucleiForAll(bool show) {
      SetVisibilityOfRenderTypeForAll(typeof(NuclearRenderer), show);
    }

    public void ShowCytoplasmForAll(bool show) {
      SetVisibilityOfRenderTypeForAll(typeof(CytoplasmRenderer), show);
    }

    public void ShowMembraneForAll(bool show) {
      SetVisibilityOfRenderTypeForAll(typeof(MembraneRenderer), show);
    }

    public void ShowTrainingRegionsForAll(bool show) {
      SetVisibilityOfRenderTypeForAll(typeof(TrainingRegionRenderer), show);
    }

    public void ShowProcessRegionsForAll(bool show) {
      SetVisibilityOfRenderTypeForAll(typeof(ProcessRegionRenderer), show);
    }

    public void ShowSpectralRegionsForAll(bool show) {
      SetVisibilityOfRenderTypeForAll(typeof(SpectralRegionRenderer), show);
    }

    public void ShowSignalMaskForAll(bool show) {
      SetVisibilityOfRenderTypeForAll(typeof(ExtractedSignalRenderer), show);
    }

    public void ShowTrainingPhenotypesForAll(bool show) {
      SetVisibilityOfRenderTypeForAll(typeof(PhenotypeTrainingRenderer), show);
    }

    public void ShowLegendForAll(bool show) {
      SetVisibilityOfRenderTypeForAll(typeof(LegendRenderer), show);
    }

    public void ShowPhenotypesForAll(bool show) {
      SetVisibilityOfRenderTypeForAll(typeof(PhenotypeRenderer), show);
      // A null argument is passed after the overlay switch so that per-phenotype visibility
      // follows the global setting.
      SharedSettings.SetPhenotypeVisibility(null);
    }

    public void SetLegendLengthForAll(int textLength) {
      // If no legend overlay is registered the length is silently not applied.
      var renderer = SharedSettings.FindOverlay(typeof(LegendRenderer)) as LegendRenderer;
      if ( renderer != null )
        renderer.MaxTextLength = textLength;
    }

    /// <summary>
    /// Sets the visibility of the specified overlay rendering type in
    /// the shared settings.
    /// </summary>
    /// <param name="overlayRendererType">The type of the overlay renderer.</param>
    /// <param name="visible">The visibility to set.</param>
    private void SetVisibilityOfRenderTypeForAll(Type overlayRendererType, bool visible) {
      // Overlays not present in the shared settings are skipped without error, so a type that was
      // never added stays absent.
      if ( SharedSettings.FindOverlay(overlayRendererType) != null ) {
        SharedSettings.FindOverlay(overlayRendererType).Visible = visible;
      }
    }


    /// <summary>
    /// Gets rid of all cached values
    /// </summary>
    public void ClearCache(CacheType c) {
      // Views without a picture renderer are skipped.
      foreach ( ImageViewTypeSettings s in AllSettings )
        if ( s.PictureRenderer != null )
          s.PictureRenderer.ClearCache( c );

      foreach ( IOverlayRenderer<FieldVan> overlay in SharedSettings.OverlayRenderers )
        overlay.ClearCache( c );
    }

    /// <summary>
    /// A cache type change does not itself clear existing
    /// cached data.
    /// </summary>
    public void SetCacheTypeForAll( CacheType type ) {
      foreach ( ImageViewTypeSettings s in AllSettings )
        if ( s.PictureRenderer != null )
          s.PictureRenderer.CacheType = type;

      foreach ( IOverlayRenderer<FieldVan> overlay in SharedSettings.OverlayRenderers )
        overlay.CacheType = type;
    }

    public void SetImageScaling( SharedViewSettings.EImageScaling imageScaling ) {
      SharedSettings.ImageScaling = imageScaling;
    }

    /// <summary>
    /// Returns the ImageViewSettings member of a ViewSettings object, or null if the ViewSettings
    /// object is null or the member is null.
    /// </summary>
    /// <param name="viewSettings"></param>
    /// <returns></returns>
    public static ImageViewSettings GetImageViewSettings( ViewSettings viewSettings ) {
      return viewSettings != null ? viewSettings.ImageViewSettings : null;
    }

    public ImageViewTypeSettings CubeViewSettings {
      get { return GetTypeIfPresent( ImageViewType.EImageView_Cube ); }
    }

    public ImageViewTypeSettings ComponentViewSettings {
      get { return GetTypeIfPresent( ImageViewType.EImageView_Component ); }
    }

    public ImageViewTypeSettings CompositeViewSettings {
      get { return GetTypeIfPresent( ImageViewType.EImageView_Composite ); }
    }

    public ImageViewTypeSettings RgbViewSettings {
      get { return GetTypeIfPresent( ImageViewType.EImageView_RGB ); }
    }

    public ImageViewTypeSettings MonoViewSettings {
      get { return GetTypeIfPresent( ImageViewType.EImageView_Mono ); }
    }

    /// <summary>
    /// Makes a settings object of the specified type, will throw an ArgumentException
    /// for an unsupported ImageViewType
    /// </summary>
    /// <param name="type"></param>
    /// <returns></returns>
    protected override ImageViewTypeSettings MakeTypeSettings( ImageViewType type ) {
      ImageViewTypeSettings settings;
      switch ( type ) {
      case ImageViewType.EImageView_Cube:
        settings = new CubeImageViewSettings();
        break;
      case ImageViewType.EImageView_Component:
        settings = new ComponentImageViewSettings();
        break;
      case ImageViewType.EImageView_Composite:
        settings = new CompositeImageViewSettings();
        break;
      case ImageViewType.EImageView_RGB:
        settings = new RgbImageViewSettings();
        break;
      case ImageViewType.EImageView_Mono:
        settings = new MonoImageViewSettings();
        break;
      case ImageViewType.EImageView_Pseudocolor:
        settings = new PseudocolorImageViewSettings();
        break;
      default:
        // Reached for the (ImageViewType)(-1) sentinel passed to the base constructor, or any
        // value not listed above.
        throw new ArgumentException( "type", "Invalid ImageViewType" );
      }

      // Every per-type settings object must point at this instance's shared settings; overlays and
      // channel render settings are shared through it across views.
      settings.SharedSettings = SharedSettings;
      return settings;
    }

    public override bool CompatibleWith(FieldVan van) {
      ImageViewType current = CurrentType;
      // Pseudocolor is deliberately absent from this list, so a pseudocolor current type is never
      // compatible even though MakeTypeSettings can build it.
      return (current == ImageViewType.EImageView_Cube 
        || current == ImageViewType.EImageView_Component
        || current == ImageViewType.EImageView_Composite
        || current == ImageViewType.EImageView_RGB
        || current == ImageViewType.EImageView_Mono) && CurrentSettings.CompatibleWith(van);
    }

    public ImageViewSettings CloneForNewRun() {
      // A full serializer round trip, so the copy shares no settings objects with this run,
      // including the shared overlay settings.
      return (ImageViewSettings) Serializer.DeepCopyOf(this);
    }

    #region IMangoSerializable implementation

    public virtual void Serialize(Serializer ser) {
      // Bump this number whenever the written layout changes, and add a matching case in
      // Deserialize.
      ser.Serialize(4, "version");
      ser.Serialize(SharedSettings, "SharedViewSettings");
      ser.Serialize(m_settingsDictionary, "TypeSettings");
      ser.Serialize(CurrentType, "CurrentType");
    }

    public virtual void Deserialize(Serializer ser) {
      int version = ser.Deserialize<int>("version");

      switch ( version ) {
      // Version 1 data can no longer be read and is rejected outright rather than loaded
      // partially.
      case 1:
        throw new DeprecatedException(string.Format("Version {0}", version));

      // Version 2 stores no shared settings; the ones given to the constructor are kept as they
      // are.
      case 2:
        break;

      case 3:
      case 4:
        SharedSettings = ser.Deserialize<SharedViewSettings>("SharedViewSettings");
        break;

      default:
        throw new ArgumentOutOfRangeException("version", 
          string.Format("Version {0} not supported", version));
      }

      m_settingsDictionary = ser.Deserialize<Dictionary<ImageViewType, ImageViewTypeSettings>>("TypeSettings");
      CurrentType = ser.Deserialize<ImageViewType>("CurrentType");

      // Event wiring is redone here because deserialization replaces the settings dictionary, so
      // the new objects must be connected before use.
      ConnectToInternalEvents( true );

      // Version 3 files carry no reliable scaling value of their own, so it is derived from the
      // component view: legacy component scaling maps to scaling across all images, otherwise
      // to scaling each image on its own.
      // This runs after the type dictionary is loaded because IsComponentScalingEnabled reads it.
      if ( version == 3 && SharedSettings != null ) {
        SharedSettings.ImageScaling = IsComponentScalingEnabled() ? 
          SharedViewSettings.EImageScaling.AcrossAll :
          SharedViewSettings.EImageScaling.Individually;
      }
    }

    #endregion
  }
}
