namespace Mango.Views {
  public partial class ComponentImageViewSettings {
    // Serialization keys.
    private const string m_tokenPictureRenderer = "PictureRenderer";
    private const string m_tokenOverlayRenderers = "OverlayRenderers";
    private const string m_tokenShowClassMap = "ShowClassMap";
    private const string m_tokenShowCytoplasm = "ShowCytoplasm";
    private const string m_tokenShowMembrane = "ShowMembrane";
    private const string m_tokenShowNuclear = "ShowNuclear";
    private const string m_tokenShowNear = "ShowNear";
    private const string m_tokenShowSimulatedPath = "ShowSimulatedPath";
    private const string m_tokenScaleAcrossImages = "ScaleAcrossImages";
    private const string m_tokenComponentIndex = "ComponentIndex";
  }
}
