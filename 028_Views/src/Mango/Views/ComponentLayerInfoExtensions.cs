#region Namespace Using Directives
using System.Collections.Generic;
using System.Linq;
using Mango.Data;
#endregion
#pragma warning disable SA0001
namespace Mango.Views {
  /// <summary>Extension methods for the <see cref="ComponentLayerInfo"/> objects.</summary>
  public static partial class ComponentLayerInfoExtensions {
    /// <summary>
    /// Inserts (appends) a new <see cref="ComponentLayerInfo"/> into the collection, by grabbing the
    /// color-mapped stain and naming information for each component in the specified van, and populating the collection with values
    /// based on those, and default visualization and color settings.
    /// </summary>
    /// <param name="infoList">Target collection to populate.</param>
    /// <param name="van">The van to take component information from.</param>
    public static void PopulateFromVan(this IList<ComponentLayerInfo> infoList, SnapshotVan van) {
      // With a null van the list is left unchanged.
      if (van == null) {
        return;
      }

      ComponentLayerInfo info;
      var index = 0;
      // Indexes follow the order of GetComponents, starting at 0.
      foreach (IComponentImage component in van.GetComponents()) {
        var slElement = component.SpectralLibraryElement;
        var stain = slElement.Stain;
        // Color is the stain colour worked out for the component's native pixel units, while
        // AlternateColor keeps the stain's own colour.
        info = new ComponentLayerInfo(stain.CalculateColor(((IConvertiblePixelUnits)component).NativePixelUnits), index++, component.Name, true, slElement.Marker);
        info.AlternateColor = stain.Color;
        info.EditingEnabled = true;
        infoList.Add(info);
      }
    }

    /// <summary>
    /// Copies the value of "AlternateColor" into "Color" for each element.
    /// </summary>
    /// <param name="infoList">List to operate on.</param>
    public static void AssignAltColorToColor(this IList<ComponentLayerInfo> infoList) {
      foreach (var info in infoList) {
        // This undoes simulated pathology colours by putting back each component's stained colour.
        info.Color = info.AlternateColor;
      }
    }

    /// <summary>Tests each element of the two collections to see if they "match".</summary>
    /// <remarks>
    /// two component infos are defined to match each other if
    /// Name and Color match.
    /// </remarks>
    /// <param name="lhs">A collection of <see cref="ComponentLayerInfo"/> as the LHS of a "LHS.SequenceEqual(RHS)" statement.</param>
    /// <param name="rhs">A collection of <see cref="ComponentLayerInfo"/> as the RHS of a "LHS.SequenceEqual(RHS)" statement.</param>
    /// <returns>True if all elements match, or they are empty.</returns>
    public static bool NamesAndColorsMatch(this IList<ComponentLayerInfo> lhs, IList<ComponentLayerInfo> rhs) {
      // Lists of different length or order never match; both lists must be non-null.
      return lhs.SequenceEqual(rhs, new NameAndColorComparer());
    }

    /// <summary>Inner class for name and color matching.</summary>
    private sealed partial class NameAndColorComparer : IEqualityComparer<ComponentLayerInfo> {
      /// <seealso cref="IEqualityComparer{T}.Equals(T, T)"/>
      public bool Equals(ComponentLayerInfo a, ComponentLayerInfo b) {
        // Names are compared exactly, with case; colours are compared by ARGB value, so a named
        // colour equals the same colour given by components.
        if (a.Name.Equals(b.Name)) {
          return a.Color.ToArgb().Equals(b.Color.ToArgb());
        }

        return false;
      }
    }
  }
}
