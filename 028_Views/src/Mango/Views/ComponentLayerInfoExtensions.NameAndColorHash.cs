using Mango.Data;

namespace Mango.Views {
  public static partial class ComponentLayerInfoExtensions {
    private sealed partial class NameAndColorComparer {
      /// <summary>Hash of the name and the ARGB colour, the two values Equals compares.</summary>
      public int GetHashCode(ComponentLayerInfo info) {
        unchecked {
          return ((info.Name == null ? 0 : info.Name.GetHashCode()) * 397) ^ info.Color.ToArgb();
        }
      }
    }
  }
}
