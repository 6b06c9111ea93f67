/*
 * Creates the XML writer or reader lazily over the serializer's stream on first use. One instance
 * then either writes or reads, and starting the other mode throws. Read errors become XmlException
 * carrying the reader's line and position.
 */
namespace Mango.Serialization {
  using System;
  using System.Collections.Generic;
  using System.Xml;

  public partial class Serializer : IDisposable {

    private void BeginSerialization() {
      if (this.Writer != null) {
        return;
      } 
      if (this.Reader != null) {
        throw new InvalidOperationException ("Serializer is deserializing - cannot also serialize.");
      }
      var settings = new XmlWriterSettings();
      settings.Indent = true;
      settings.IndentChars = "  ";
      settings.NewLineHandling = NewLineHandling.None;
      // Output is UTF-8 with two-space indentation. A fresh AliasTracker starts with the writer.
      this.SetWriter(XmlWriter.Create(new System.IO.StreamWriter(this.stream, System.Text.Encoding.UTF8), settings));
      this.aliases = new AliasTracker();
    }
    private void BeginDeserialization() {
      if (this.Reader != null) {
        return;
      }
      if (this.Writer != null) {
        throw new InvalidOperationException("Serializer is serializing - cannot also deserialize.");
      }
      var reader = new XmlTextReader(new System.IO.StreamReader(this.stream, System.Text.Encoding.UTF8));
      reader.Normalization = false;
      reader.WhitespaceHandling = WhitespaceHandling.Significant;
      this.SetReader(reader);
      // MoveToContent skips the declaration and leading whitespace, so Reader.Name is the first
      // element's name.
      this.Reader.MoveToContent();
      this.resolutionDepot = new Dictionary<string, object>();
    }

    private void Exception (string msg) {
      Exception(msg, null);
    }
    private void Exception (string msg, Exception inner) {
      IXmlLineInfo nfo = this.Reader as IXmlLineInfo;
      // While serializing there is no reader, so line and position are reported as 0.
      throw new XmlException(msg, inner, (nfo == null) ? 0 : nfo.LineNumber, (nfo == null) ? 0 : nfo.LinePosition);
    }
  }
}
