/*
 * Holds the two per-type tables that Serialize and Deserialize consult before falling back to
 * element handling. Writers render a value as element text through its TypeDescriptor converter in
 * invariant culture. The exceptions are double, written with the round-trip "R" format, and
 * PointF, written through the SizeF converter. Readers each consume a whole element, text and end
 * tag, using XmlReader's typed content methods where one exists and the type's converter
 * otherwise. Types listed only on the reading side, such as int, string, bool and DateTime, are
 * written by XmlWriter.WriteValue.
 */
namespace Mango.Serialization {
  using System;
  using System.ComponentModel;
  using System.Drawing;
  using System.Globalization;

  public partial class Serializer {

    private static void SetupPrimitives() {
      // Unsigned integers, drawing structs and Guid are written with their type converter, so the
      // text is what DeserializeConvertablePrimitive parses back.
      serializerPrimitives[typeof(uint)] = TestEnumeration;
      serializerPrimitives[typeof(ulong)] = TestEnumeration;
      serializerPrimitives[typeof(double)] = TestDouble;
      serializerPrimitives[typeof(Color)] = TestEnumeration;
      serializerPrimitives[typeof(Point)] = TestEnumeration;
      serializerPrimitives[typeof(PointF)] = TestPointF;
      serializerPrimitives[typeof(Rectangle)] = TestEnumeration;
      serializerPrimitives[typeof(Size)] = TestEnumeration;
      serializerPrimitives[typeof(SizeF)] = TestEnumeration;
      serializerPrimitives[typeof(Guid)] = TestEnumeration;
      serializerPrimitives[typeof(ushort)] = TestEnumeration;
    }

    /// <summary>
    /// "R" yields text that parses back to the same double; for example, 0.1 is written as "0.1".
    /// </summary>
    private static void TestDouble (Serializer s, object o) {
      double d = (double)o;
      s.Writer.WriteString(d.ToString("R", NumberFormatInfo.InvariantInfo));
    }
    private static void TestEnumeration (Serializer s, object o) {
      s.Writer.WriteString(TypeDescriptor.GetConverter(o).ConvertToInvariantString(o));
    }
    /// <summary>
    /// The point travels as a SizeF with the same two values. The reading-side TestPointF turns
    /// that SizeF back into a PointF.
    /// </summary>
    private static void TestPointF (Serializer s, object o) {
      TestEnumeration (s, new SizeF((PointF)o));
    }

    /// <summary>
    /// TestDouble and TestPointF each exist in both tables, and each table's delegate type selects
    /// the matching overload.
    /// </summary>
    private static void SetupDeserializerPrimitives () {
      deserializerPrimitives[typeof(byte)] = TestByte;
      deserializerPrimitives[typeof(int)] = TestInt32;
      deserializerPrimitives[typeof(uint)] = TestUInt32;
      deserializerPrimitives[typeof(long)] = TestInt64;
      deserializerPrimitives[typeof(ulong)] = TestUInt64;
      deserializerPrimitives[typeof(float)] = TestSingle;
      deserializerPrimitives[typeof(double)] = TestDouble;
      deserializerPrimitives[typeof(decimal)] = TestDecimal;
      deserializerPrimitives[typeof(bool)] = TestBoolean;
      deserializerPrimitives[typeof(string)] = DeserializeStringPrimitive;
      deserializerPrimitives[typeof(DateTime)] = TestDateTime;
      deserializerPrimitives[typeof(Color)] = TestColor;
      deserializerPrimitives[typeof(Point)] = TestPoint;
      deserializerPrimitives[typeof(PointF)] = TestPointF;
      deserializerPrimitives[typeof(Rectangle)] = TestRectangle;
      deserializerPrimitives[typeof(Size)] = TestSize;
      deserializerPrimitives[typeof(SizeF)] = TestSizeF;
      deserializerPrimitives[typeof(Guid)] = TestGuid;
      deserializerPrimitives[typeof(ushort)] = TestUInt16;
    }
    private static object TestByte (Serializer s) {
      // The text is parsed as an int and then narrowed to byte.
      return (byte)s.Reader.ReadElementContentAsInt();
    }
    private static object TestInt32 (Serializer s) {
      return s.Reader.ReadElementContentAsInt();
    }
    private static object TestUInt32 (Serializer s) {
      // XmlReader has no named content method for unsigned types, so these go through the type
      // converter, matching how they are written.
      return DeserializeConvertablePrimitive (s, typeof(uint));
    }
    private static object TestUInt16 (Serializer s) {
      return DeserializeConvertablePrimitive(s, typeof(ushort));
    }
    private static object TestInt64 (Serializer s) {
      return s.Reader.ReadElementContentAsLong();
    }
    private static object TestUInt64 (Serializer s) {
      return DeserializeConvertablePrimitive(s, typeof(ulong));
    }
    private static object TestSingle (Serializer s) {
      return s.Reader.ReadElementContentAsFloat();
    }
    private static object TestDouble (Serializer s) {
      return s.Reader.ReadElementContentAsDouble();
    }
    private static object TestDecimal (Serializer s) {
      return s.Reader.ReadElementContentAsDecimal();
    }
    private static object TestBoolean (Serializer s) {
      return s.Reader.ReadElementContentAsBoolean();
    }
    private static object DeserializeStringPrimitive(Serializer s) {
      return s.Reader.ReadElementContentAsString();
    }
    private static object TestDateTime (Serializer s) {
      return s.Reader.ReadElementContentAsDateTime();
    }
    private static object TestColor (Serializer s) {
      return DeserializeConvertablePrimitive(s, typeof(Color));
    }
    private static object TestPoint(Serializer s) {
      return DeserializeConvertablePrimitive(s, typeof(Point));
    }
    private static object TestPointF (Serializer s) {
      var size = (SizeF)TestSizeF(s);
      return new PointF(size.Width, size.Height);
    }
    private static object TestRectangle(Serializer s) {
      return DeserializeConvertablePrimitive(s, typeof(Rectangle));
    }
    private static object TestSize(Serializer s) {
      return DeserializeConvertablePrimitive(s, typeof(Size));
    }
    private static object TestSizeF(Serializer s) {
      return DeserializeConvertablePrimitive(s, typeof(SizeF));
    }
    private static object TestGuid(Serializer s) {
      return DeserializeConvertablePrimitive(s, typeof(Guid));
    }

    /// <summary>
    /// ReadElementContentAsString consumes the element and its end tag. The type's converter then
    /// parses the text in invariant culture, the reverse of TestEnumeration.
    /// </summary>
    private static object DeserializeConvertablePrimitive (Serializer s, Type t) {
      var elementString = s.Reader.ReadElementContentAsString();
      return TypeDescriptor.GetConverter(t).ConvertFromInvariantString(elementString);
    }
  }
}
