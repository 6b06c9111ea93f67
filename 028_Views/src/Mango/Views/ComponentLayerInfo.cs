#region Namespace Using Directives
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using FenteRia;
using Mango.Data;
using Mango.Serialization;
#endregion

// NOTE: warning SA0001: FxCop Analysis warning "CA1062:Validate arguments of public methods" is disabled.
// This warning/pragma is disabled to avoid adding Argument checks in our methods.
#pragma warning disable SA0001
namespace Mango.Views {
  /// <summary>Class aggregates information about components.</summary>
  public class ComponentLayerInfo : IMangoSerializable, IEquatable<ComponentLayerInfo> {
    /// <summary>The visibility of the component.</summary>
    public bool Visible;

    /// <summary>Initializes a new instance of the ComponentLayerInfo class given a data source component, which has a “name”.</summary>
    /// <param name="color">The mapped color of the data source component.</param>
    /// <param name="index">Component Id or (0-based) index.</param>
    /// <param name="name">The name of the data source component.</param>
    /// <param name="visible">Whether the component will be visible when rendered.</param>
    /// <param name="epitope">The epitope of the data source component.</param>
    public ComponentLayerInfo(Color color, int index, string name, bool visible, string epitope) : this(color, index, name, visible) {
      // Runs after the four-argument constructor, so Color and AlternateColor start equal.
      Epitope = epitope;
    }

    /// <summary>The 'current' color that the consumer wants to be displayed (mapped) to this component.
    /// It can be overriden, e.g. by the choice of simulated pathology colors.</summary>
    public Color Color = Color.Black;

    /// <summary>Initially, <see cref="AlternateColor"/> is the same value as <see cref="Color"/>. When in a pathology view, <see cref="Color"/> is used
    /// to communicate the current display color, while <see cref="AlternateColor"/> keeps the stained color of the <see cref="IComponentImage"/>.</summary>
    public Color AlternateColor = Color.Black;

    /// <summary>The component index.</summary>
    public int ComponentIndex = -1;

    /// <summary>The name of the data source component.</summary>
    public string Name = string.Empty;

    /// <summary>The epitope of the data source component.</summary>
    public string Epitope = string.Empty;

    /// <summary>Whether editing is enabled for this component.</summary>
    public bool EditingEnabled = true;

    /// <summary>Initializes a new instance of the ComponentLayerInfo class given a data source component, which has a “name”.</summary>
    /// <param name="color">The color of the data source component.</param>
    /// <param name="index">The index of the data source component.</param>
    /// <param name="name">The name of the data source component.</param>
    /// <param name="visible">Visibility of the layer.</param>
    public ComponentLayerInfo(Color color, int index, string name, bool visible) {
      Color = color;
      // AlternateColor starts equal to Color so the stained colour survives later changes to
      // Color.
      AlternateColor = color;

      ComponentIndex = index;
      Name = name;
      Visible = visible;
    }

    /// <summary>Private constructor for when serialization is to be used.</summary>
    private ComponentLayerInfo() {
    }

    /// <summary>Represent the state of this <see cref="ComponentLayerInfo"/>.</summary>
    /// <returns>A string representation of this object.</returns>
    public override string ToString() {
      // Invisible layers print as "N", not "Hidden".
      return string.Format("Index: {0}  Name: {1}  Visible: {2}", ComponentIndex, Name, Visible ? "Visible" : "N");
    }

#pragma warning disable SA1602
    public void Serialize(Serializer ser) {
      // Fields are written newest-first, in the exact order Deserialize reads them back.
      ser.Serialize(3, "SerializationVersion");

      ser.Serialize(EditingEnabled, "EditingEnabled");
      ser.Serialize(Epitope, "Epitope");
      ser.Serialize(AlternateColor, "AlternateColor");
      ser.Serialize(Color, "Color");
      ser.Serialize(ComponentIndex, "ComponentIndex");
      ser.Serialize(Name, "Name");
      ser.Serialize(Visible, "Visible");
    }

    [SuppressMessage(@"StyleCop.CSharp.ReadabilityRules", "SA1120:CommentsMustContainText", Justification = @"Comments are for code review; they don't offer anything to be documented outside that context.")]
    public void Deserialize(Serializer ser) {
      var version = ser.Deserialize<int>("SerializationVersion");

      // Versions below 1 or above 3 throw; a newer file is refused instead of being read in part.
      if ((version < 1) || (version > 3)) {
        throw new ArgumentOutOfRangeException("No deserialized version available");
      }

      // In older versions EditingEnabled keeps its default of true.
      if (version >= 3) {
        // As of version 3: EditingEnabled is a serialized value.
        EditingEnabled = ser.Deserialize<bool>("EditingEnabled");
      }

      if (version >= 2) {
        // As of version 2: Epitope and AlternateColor are serialized values.
        Epitope = ser.Deserialize<string>("Epitope");
        AlternateColor = ser.Deserialize<Color>("AlternateColor");
      }

      Color = ser.Deserialize<Color>("Color");

      // Version 1 has no separate stained colour, so AlternateColor is copied from Color.
      if (version == 1) {
        // In this case we are reading the original color from the serialized object.
        AlternateColor = Color;
      }

      ComponentIndex = ser.Deserialize<int>("ComponentIndex");
      Name = ser.Deserialize<string>("Name");
      Visible = ser.Deserialize<bool>("Visible");
    }
#pragma warning restore SA1602

    #region IEquatable<ComponentLayerInfo> implementation
    /// <seealso cref="object.Equals(object)"/>
    public override bool Equals(object obj) {
      // Any non-ComponentLayerInfo object, including null, is unequal.
      return (obj is ComponentLayerInfo) && Equals((ComponentLayerInfo)obj);
    }

    /// <seealso cref="IEquatable{T}.Equals(T)"/>
    public bool Equals(ComponentLayerInfo rhs) {
      // Throws when rhs is null; the == operator checks for null before calling this.
      return (ComponentIndex == rhs.ComponentIndex)
        && (Color == rhs.Color)
        && (AlternateColor == rhs.AlternateColor)
        && (Visible == rhs.Visible)
        && NameHelpers.NamesMatch(Name, rhs.Name)
        && NameHelpers.NamesMatch(Epitope, rhs.Epitope)
        && (EditingEnabled == rhs.EditingEnabled);
    }

    /// <seealso cref="object.GetHashCode"/>
    public override int GetHashCode() {
      // All fields that Equals compares are hashed, so equal objects give equal hashes.
      return ComponentIndex.GetHashCode() ^ Color.GetHashCode() ^ AlternateColor.GetHashCode() ^ Visible.GetHashCode()
        ^ FenteRia.StringUtil.SafeHash(Name) ^ FenteRia.StringUtil.SafeHash(Epitope) ^ EditingEnabled.GetHashCode();
    }

    /// <summary>Basic equality operator, defers to <see cref="Equals(ComponentLayerInfo)"/> implementation.</summary>
    public static bool operator ==(ComponentLayerInfo a, ComponentLayerInfo b) {
      // If both are the null or the same instance, return true
      if (ReferenceEquals(a, b)) {
        return true;
      }
      // If only one is the null, return false
      if (((object)a == null) || ((object)b == null)) {
        return false;
      }

      return a.Equals(b);
    }

    /// <summary>Basic inequality operator, defers to <see cref="Equals(ComponentLayerInfo)"/> implementation.</summary>
    public static bool operator !=(ComponentLayerInfo a, ComponentLayerInfo b) {
      return (a == b) == false;
    }
    #endregion
  }
}
