/*
 * Converts objects to and from an indented UTF-8 XML format in which every value is an element
 * named by its caller. The static helpers wrap one Serializer around a file, string or stream
 * inside an en-US culture scope. An instance opens itself lazily for writing or reading and
 * refuses the other mode afterwards. Serialize picks a writer per value: a dispatch entry,
 * XmlWriter.WriteValue, an enum name, or WriteObject for IMangoSerializable objects, lists,
 * dictionaries and arrays. Deserialize mirrors that choice from the expected type, while "ref"
 * attributes let a shared object be written once and "subtype"/"params" attributes, resolved
 * through TypeRegistry, restore registered subclasses.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Globalization;
using System.ComponentModel;
using System.Threading;
using System.Linq;
using System.Drawing;

namespace Mango.Serialization
{
    /// <summary>
    /// A tag-based serializer.
    /// </summary>
    public class Serializer : IDisposable
    {
        #region Locale Isolation
        /// <summary>
        /// Sets the current thread's culture to en-US for the lifetime of the instance, and on
        /// Dispose puts back the culture captured at construction. Culture-sensitive formatting and
        /// parsing inside a using block, such as int.Parse of array dimensions, therefore follows
        /// en-US rules whatever the machine culture. Scopes must be disposed in reverse order of
        /// creation, as nested using blocks do, or an outer culture is restored too early.
        /// </summary>
        public class InvariantLocale : IDisposable
        {
            private static string US_CULTURE = "en-US";
            private CultureInfo m_originalCulture;

            public InvariantLocale()
            {
                m_originalCulture = Thread.CurrentThread.CurrentCulture;
                Thread.CurrentThread.CurrentCulture = new CultureInfo(US_CULTURE);
            }

            public void Dispose()
            {
                Thread.CurrentThread.CurrentCulture = m_originalCulture;
            }
        }
        #endregion

        #region Utilities

        /// <summary>
        /// Serialize an object to a path/file.
        /// </summary>
        /// <param name="path">A path to the file; directories that
        /// don't exist will be created.</param>
        /// <param name="obj">An object to serialize.</param>
        public static void SerializeToFile(string path, object obj)
        {
            // The default element name "root" is also the default rootName of DeserializeFromFile,
            // so the two calls pair without naming the root.
            SerializeToFile(path, obj, "root");
        }

        /// <summary>
        /// Serialize an object to a path/file.
        /// </summary>
        /// <param name="path">A path to the file; directories that
        /// don't exist will be created.</param>
        /// <param name="obj">An object to serialize.</param>
        /// <param name="objName">The root object name.</param>
        public static void SerializeToFile(string path, object obj, string objName)
        {
            // The full path gives a bare file name its folder, so CreateDirectory never gets "".
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            // File.Create replaces any existing file, and the stream is closed when serialization
            // ends or throws.
            using (Stream stream = File.Create(path))
            {
                SerializeToStream(stream, obj, objName);
            }
        }

        /// <summary>
        /// Serialize an object to a stream.
        /// </summary>
        public static void SerializeToStream(Stream stream, object obj, string objName)
        {
            // The culture scope encloses the whole Serializer lifetime, its Dispose included, so
            // everything written under it follows the same conventions.
            using (new InvariantLocale())
            {
                using (Serializer ser = new Serializer(stream))
                {
                    ser.Serialize(obj, objName);
                }
            }
        }

        /// <summary>
        /// Deserialize an object from a path/file.
        /// </summary>
        public static void DeserializeFromFile<T>(string path, T obj, string rootName = "root") where T : class, IMangoSerializable
        {
            // Fills an existing object instead of creating one; no subtype attribute or root ref
            // id is consulted on this path.
            using (Stream stream = File.OpenRead(path))
            {
                DeserializeFromStream(stream, obj, rootName);
            }
        }

        /// <summary>
        /// Deserialize an object from a stream.
        /// </summary>
        public static void DeserializeFromStream<T>(Stream s, T obj, string rootName = "root") where T : class, IMangoSerializable
        {
            using (new InvariantLocale())
            {
                using (Serializer ser = new Serializer(s))
                {
                    // Reader stays null until InitializeForRead creates it and moves onto the
                    // first element, so this call must come before the direct Reader use below.
                    ser.InitializeForRead();

                    // ReadStartElement throws XmlException when the root is named differently and
                    // ignores the attributes the writer put on it. obj.Deserialize must consume
                    // exactly the root's children so that ReadEndElement finds the closing tag.
                    ser.Reader.ReadStartElement(rootName);
                    obj.Deserialize(ser);
                    ser.Reader.ReadEndElement();
                }
            }
        }

        /// <summary>
        /// Deserialize an object from a path/file.
        /// </summary>
        public static T DeserializeFromFile<T>(string path, string objName)
        {
            using (Stream stream = File.OpenRead(path))
            {
                return DeserializeFromStream<T>(stream, objName);
            }
        }

        /// <summary>
        /// Deserialize an object from a stream.
        /// </summary>
        public static T DeserializeFromStream<T>(Stream stream, string objName)
        {
            using (new InvariantLocale())
            {
                using (Serializer ser = new Serializer(stream))
                {
                    // The first element of the input must be named objName; the reader is not
                    // searched forward, unlike in the child variants below.
                    return ser.Deserialize<T>(objName);
                }
            }
        }

        /// <summary>
        /// Deserialize one child object from a path/file.
        /// This is used if a file has multiple entries.
        /// </summary>
        public static T DeserializeChildFromFile<T>(string path, string objName)
        {
            using (Stream stream = File.OpenRead(path))
            {
                return DeserializeChildFromStream<T>(stream, objName);
            }
        }

        /// <summary>
        /// Deserialize one child object from a string.
        /// This is used if a file has multiple entries.
        /// </summary>
        public static T DeserializeChildFromString<T>(string source, string name)
        {
            using (MemoryStream stream =
                        new MemoryStream(Encoding.UTF8.GetBytes(source)))
            {
                // The string is encoded as UTF-8 to match the StreamReader encoding that
                // InitializeForRead uses.
                return DeserializeChildFromStream<T>(stream, name);
            }
        }

        /// <summary>
        /// Deserialize one child object from a stream.
        /// This is used if a file has multiple entries.
        /// </summary>
        public static T DeserializeChildFromStream<T>(Stream stream, string objName)
        {
            using (new InvariantLocale())
            {
                using (Serializer ser = new Serializer(stream))
                {
                    // SkipTo moves to the first element named objName after the current position,
                    // at any depth, so a file holding several named entries can yield any one of
                    // them; Deserialize then checks the name again and reads it.
                    ser.SkipTo(objName);
                    return ser.Deserialize<T>(objName);
                }
            }
        }

        /// <summary>
        /// Make a deep copy of a serializable object.
        /// </summary>
        public static object DeepCopyOf(object source)
        {
            // A null source yields null without writing anything.
            if (source == null) return null;

            using (new InvariantLocale())
            {
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    // serialize object to memory
                    using (Serializer writer = new Serializer(memoryStream))
                    {
                        // The writing Serializer is disposed before the MemoryStream is rewound
                        // and read, and its top-level Serialize call has already flushed the XML
                        // into the stream.
                        writer.Serialize(source, "root");
                    }

                    // deserialize object from memory
                    memoryStream.Seek(0, SeekOrigin.Begin);
                    using (Serializer reader = new Serializer(memoryStream))
                    {
                        // Reading with source.GetType() rebuilds the exact runtime class. A fresh
                        // read cache means shared references inside the copy point to copied
                        // objects, not to those of the source.
                        return reader.Deserialize(source.GetType(), "root");
                    }
                }
            }
        }

        /// <summary>
        /// Create a memento of an object.
        /// </summary>
        public static string CreateMemento<T>(T source) where T : class, IMangoSerializable
        {
            using (MemoryStream s = new MemoryStream())
            {
                SerializeToStream(s, source, "root");
                // The memento is the whole XML document, root "root" included, decoded back to
                // text; RestoreMemento expects exactly such a string.
                return new UTF8Encoding().GetString(s.ToArray());
            }
        }

        /// <summary>
        /// Restore an object from a memento.
        /// </summary>
        public static void RestoreMemento<T>(T dest, string memento) where T : class, IMangoSerializable
        {
            // Re-encoding as UTF-8 gives the reader the bytes CreateMemento produced, and the root
            // must be named "root".
            byte[] bytes = new UTF8Encoding().GetBytes(memento);
            using (MemoryStream s = new MemoryStream(bytes))
            {
                DeserializeFromStream(s, dest, "root");
            }
        }
        #endregion

        /// <summary>
        /// At most one of Reader and Writer is ever non-null: each is created on first use, and
        /// each Initialize method throws if the other one already exists.
        /// </summary>
        public XmlReader Reader { get; private set; }
        public XmlWriter Writer { get; private set; }

        /// <summary>
        /// Opens the reader if needed and returns the name of the current node, so an
        /// IMangoSerializable.Deserialize can look at the next element before choosing what to
        /// read. At an end tag it returns the name of the element being closed.
        /// </summary>
        public string NextTag 
        {
            get
            {
                InitializeForRead();
                return Reader.Name;
            }
        }

        #region Native type read/write dispatch

        private delegate void ElementWriter(Serializer ser, object value);

        /// <summary>
        /// Types listed here are written by a custom writer and read back by their entry in
        /// m_readerDispatch. Types found only in the reader table are written with
        /// XmlWriter.WriteValue, so each pair of entries must agree on one text format.
        /// </summary>
        private static Dictionary<Type, ElementWriter> m_writerDispatch =
            new Dictionary<Type, ElementWriter>();

        private static void InitializeWriterDispatch()
        {
            // Each type routed through WriteInvariantString is read back by
            // ConvertFromInvariantString with the same TypeConverter, so both sides use the
            // converter's invariant-culture text whatever the thread culture.
            m_writerDispatch[typeof(uint)] = WriteInvariantString;
            m_writerDispatch[typeof(ulong)] = WriteInvariantString;
            m_writerDispatch[typeof(Double)] = WriteDouble;
            m_writerDispatch[typeof(Color)] = WriteInvariantString;
            m_writerDispatch[typeof(Point)] = WriteInvariantString;
            // PointF is written as a SizeF, with its X and Y stored as Width and Height;
            // ReadPointF reverses the swap.
            m_writerDispatch[typeof(PointF)] = WritePointFInvariantString;
            m_writerDispatch[typeof(Rectangle)] = WriteInvariantString;
            m_writerDispatch[typeof(Size)] = WriteInvariantString;
            m_writerDispatch[typeof(SizeF)] = WriteInvariantString;
            m_writerDispatch[typeof(Guid)] = WriteInvariantString;
            m_writerDispatch[typeof(UInt16)] = WriteInvariantString;
        }

        /// <summary>
        /// The "R" format with invariant number info writes text that parses back to the identical
        /// double and always uses '.' as the decimal separator.
        /// </summary>
        private static void WriteDouble(Serializer ser, object value)
        {
            ser.Writer.WriteString(((Double)value).ToString(
                "R", NumberFormatInfo.InvariantInfo));
        }

        private static void WriteInvariantString(Serializer ser, object value)
        {
            // The converter is looked up from the runtime type of the value.
            string str = TypeDescriptor.GetConverter(value).ConvertToInvariantString(value);
            ser.Writer.WriteString(str);
        }

        private static void WritePointFInvariantString(Serializer ser, object value)
        {
            WriteInvariantString(ser, new SizeF((PointF)value));
        }

        private delegate object ElementReader(Serializer ser);

        /// <summary>
        /// Keyed by the declared type passed to Deserialize. Each reader consumes the whole element
        /// including its end tag, as the ReadElementContentAs methods do, and leaves the reader on
        /// the following node.
        /// </summary>
        private static Dictionary<Type, ElementReader> m_readerDispatch =
            new Dictionary<Type, ElementReader>();

        private static void InitializeReaderDispatch()
        {
            m_readerDispatch[typeof(byte)] = ReadByte;
            m_readerDispatch[typeof(int)] = ReadInt;
            m_readerDispatch[typeof(uint)] = ReadUInt;
            m_readerDispatch[typeof(long)] = ReadLong;
            m_readerDispatch[typeof(ulong)] = ReadULong;
            m_readerDispatch[typeof(Single)] = ReadFloat;
            m_readerDispatch[typeof(Double)] = ReadDouble;
            m_readerDispatch[typeof(Decimal)] = ReadDecimal;
            m_readerDispatch[typeof(bool)] = ReadBool;
            m_readerDispatch[typeof(String)] = ReadString;
            m_readerDispatch[typeof(DateTime)] = ReadDateTime;
            m_readerDispatch[typeof(Color)] = ReadColor;
            m_readerDispatch[typeof(Point)] = ReadPoint;
            m_readerDispatch[typeof(PointF)] = ReadPointF;
            m_readerDispatch[typeof(Rectangle)] = ReadRectangle;
            m_readerDispatch[typeof(Size)] = ReadSize;
            m_readerDispatch[typeof(SizeF)] = ReadSizeF;
            m_readerDispatch[typeof(Guid)] = ReadGuid;
            m_readerDispatch[typeof(UInt16)] = ReadUInt16;
        }

        private static object ReadByte(Serializer ser)
        {
            // The text is parsed as an int and narrowed to Byte, so the boxed result is a Byte, as
            // callers that unbox to byte need.
            return (Byte)ser.Reader.ReadElementContentAsInt();
        }

        private static object ReadInt(Serializer ser)
        {
            return ser.Reader.ReadElementContentAsInt();
        }

        private static object ReadUInt(Serializer ser)
        {
            return ConvertFromInvariantString(ser, typeof(uint));
        }

        private static object ReadUInt16(Serializer ser)
        {
            return ConvertFromInvariantString(ser, typeof(UInt16));
        }

        private static object ReadLong(Serializer ser)
        {
            return ser.Reader.ReadElementContentAsLong();
        }

        private static object ReadULong(Serializer ser)
        {
            return ConvertFromInvariantString(ser, typeof(ulong));
        }

        private static object ReadFloat(Serializer ser)
        {
            return ser.Reader.ReadElementContentAsFloat();
        }

        private static object ReadDouble(Serializer ser)
        {
            return ser.Reader.ReadElementContentAsDouble();
        }

        private static object ReadDecimal(Serializer ser)
        {
            return ser.Reader.ReadElementContentAsDecimal();
        }

        private static object ReadBool(Serializer ser)
        {
            return ser.Reader.ReadElementContentAsBoolean();
        }

        private static object ReadString(Serializer ser)
        {
            // A whitespace-only value is content, not layout: read it with all whitespace kept,
            // then skip the layout that follows the end tag.
            var reader = (XmlTextReader)ser.Reader;
            // The cast holds because InitializeForRead always creates an XmlTextReader.
            reader.WhitespaceHandling = WhitespaceHandling.All;
            var value = reader.ReadElementContentAsString();
            // Restoring Significant puts the reader back in the mode InitializeForRead chose, so
            // indentation between later elements is skipped again.
            reader.WhitespaceHandling = WhitespaceHandling.Significant;
            reader.MoveToContent();
            return value;
        }

        private static object ReadDateTime(Serializer ser)
        {
            return ser.Reader.ReadElementContentAsDateTime();
        }

        private static object ReadColor(Serializer ser)
        {
            return ConvertFromInvariantString(ser, typeof(Color));
        }

        private static object ReadPoint(Serializer ser)
        {
            return ConvertFromInvariantString(ser, typeof(Point));
        }

        private static object ReadPointF(Serializer ser)
        {
            // Mirrors WritePointFInvariantString: the text is a SizeF whose Width and Height
            // become X and Y.
            SizeF size = (SizeF)ReadSizeF(ser);
            return new PointF(size.Width, size.Height);
        }

        private static object ReadRectangle(Serializer ser)
        {
            return ConvertFromInvariantString(ser, typeof(Rectangle));
        }

        private static object ReadSize(Serializer ser)
        {
            return ConvertFromInvariantString(ser, typeof(Size));
        }

        private static object ReadSizeF(Serializer ser)
        {
            return ConvertFromInvariantString(ser, typeof(SizeF));
        }

        private static object ReadGuid(Serializer ser)
        {
            return ConvertFromInvariantString(ser, typeof(Guid));
        }

        private static object ConvertFromInvariantString(Serializer ser, Type type)
        {
            // Reads the element's whole text, leaving the reader past its end tag, then parses it
            // in the invariant culture, mirroring WriteInvariantString.
            var str = ser.Reader.ReadElementContentAsString();
            return TypeDescriptor.GetConverter(type).ConvertFromInvariantString(str);
        }

        #endregion

        #region Serializer internals
        private Stream m_stream;
        /// <summary>
        /// The nesting depth of Serialize calls: 1 while the top-level element is open, 0 between
        /// top-level calls.
        /// </summary>
        private int m_level;
        /// <summary>
        /// Assigned by InitializeForWrite, one per written document, so ref ids are unique within
        /// that document only.
        /// </summary>
        private SerializationCache m_writeCache;
        /// <summary>
        /// While false, WriteObject writes no ref attribute and checks no cache.
        /// </summary>
        private bool m_writeCacheEnabled = true;
        /// <summary>
        /// Maps each ref id read so far to the object built for it. An entry is added before the
        /// object's children are read, so back references resolve.
        /// </summary>
        private Dictionary<string, object> m_readCache;

        private static Type m_genericListType;
        private static Type m_genericDictType;
        private static Type m_genericNullableType;

        /// <summary>
        /// Attribute names: "ref" carries the shared-object id, "dim" the array lengths, "params"
        /// the generic argument names and "subtype" the registered alias, and "s_v" is written with
        /// "1" on each top-level element.
        /// </summary>
        private const string REFID_ATTRIBUTE = "ref";
        private const string DIMENSION_ATTRIBUTE = "dim";
        private const string GENERIC_ATTRIBUTE = "params";
        private const string SERIALIZE_AS_ATTRIBUTE = "subtype";
        private const string VERSION_ATTRIBUTE = "s_v";
        /// <summary>
        /// The size in bytes of the buffer behind each base64 item element of a primitive array,
        /// used on both write and read.
        /// </summary>
        internal const int ARRAY_CHUNK_SIZE = 1032;

        /// <summary>
        /// The stream is only stored; no reader or writer exists until the first read or write call
        /// decides the instance's mode.
        /// </summary>
        public Serializer(Stream stream)
        {
            m_stream = stream;
            m_level = 0;
        }
        
        /// <summary>
        /// Runs once before Serializer is first used. It fills both dispatch tables, caches the
        /// open List, Dictionary and Nullable definitions for comparison with
        /// GetGenericTypeDefinition, and registers alias types from the loaded assemblies.
        /// </summary>
        static Serializer()
        {
            InitializeWriterDispatch();
            InitializeReaderDispatch();
            m_genericListType = typeof(List<int>).GetGenericTypeDefinition();
            m_genericDictType = typeof(Dictionary<int,int>).GetGenericTypeDefinition();
            m_genericNullableType = typeof(Nullable<int>).GetGenericTypeDefinition();
            TypeRegistry.RegisterAssemblies();
        }

        public delegate void SerializeCallbackEventHandler(string objectName);
        public SerializeCallbackEventHandler SerializeCallbackEvent;

        /// <summary>
        /// Disposes whichever XML reader or writer was opened and clears it, so a second Dispose
        /// does nothing; m_stream itself is not disposed here.
        /// </summary>
        public void Dispose()
        {
            if (Reader != null) 
            {
                Reader.Dispose();
                Reader = null;
            }
            if (Writer != null) 
            {
                Writer.Dispose();
                Writer = null;
            }
        }

        /// <summary>
        /// With the cache off, an object reachable from several places is written in full at each
        /// one and read back as separate copies. The flag is restored even if Serialize throws.
        /// </summary>
        public void SerializeWithoutAliasPreservation(object source, string name)
        {
            bool oldAlias = m_writeCacheEnabled;
            try
            {
                m_writeCacheEnabled = false;
                Serialize(source, name);
            }
            finally
            {
                m_writeCacheEnabled = oldAlias;
            }
        }

        public void Serialize(object source, string name)
        {
            // Keys such as "Current Version" are not XML names; they are written escaped.
            name = XmlConvert.EncodeLocalName(XmlConvert.DecodeName(name));
            // Decoding before encoding keeps the step stable: "Current Version" and
            // "Current_x0020_Version" both become "Current_x0020_Version". Skip and Deserialize
            // apply the same step, so they match the tag whichever form a caller passes.
            InitializeForWrite();

            // Only the top-level element, at level 1, carries the s_v version attribute; nested
            // Serialize calls made from WriteObject run at deeper levels.
            m_level++;
            Writer.WriteStartElement(name);

            if (m_level == 1)
            {
                Writer.WriteAttributeString(VERSION_ATTRIBUTE, "1");
            }

            // isValue decides the end tag. True writes a full end tag (<x></x>) even for empty
            // content, so "" or an empty list reads back as a value. False writes <x /> with at
            // most a ref attribute, which Deserialize reads as null or as a cached reference.
            bool isValue = true;
            if (source == null)
            {
                isValue = false;
            }
            else
            {
                Type type = source.GetType();
                // Dispatch order is a custom writer first, then XmlWriter.WriteValue for types the
                // reader table knows, then an enum's "G" name, and WriteObject for everything
                // else. A flags combination becomes a comma-separated list of names, which
                // Enum.Parse accepts.
                if (m_writerDispatch.ContainsKey(type))
                {
                    m_writerDispatch[type](this, source);
                }
                else if (m_readerDispatch.ContainsKey(type))
                {
                    Writer.WriteValue(source);
                }
                else if (source is Enum)
                {
                    Writer.WriteString(((Enum)source).ToString("G"));
                }
                else
                {
                    // WriteObject returns false when the object was already written, leaving only
                    // its ref attribute.
                    isValue = WriteObject(source, name);
                }
            }

            if (isValue)
            {
                Writer.WriteFullEndElement();
            }
            else
            {
                Writer.WriteEndElement();
            }

            m_level--;

            // The writer is flushed after each top-level element so the stream holds the complete
            // XML before the caller uses it.
            if (m_level == 0)
            {
                Writer.Flush();
            }
        }

        /// <summary>
        /// Verify that the reader is currently located at a specified element,
        /// then skip passed it.
        /// </summary>
        public void Skip(string name) 
        {
            // Keys such as "Current Version" are not XML names; they are written escaped.
            name = XmlConvert.EncodeLocalName(XmlConvert.DecodeName(name));
            // Throws XmlException with line information if the current element has another name;
            // otherwise Reader.Skip moves past the element and all its descendants.
            InitializeForRead();
            if (!Reader.Name.Equals(name))
            {
                ThrowXmlException(String.Format("Unexpected tag: {0}", Reader.Name));
            }
            Reader.Skip();
        }

        /// <summary>
        /// Advance the reader to just before a specified element
        /// </summary>
        private void SkipTo(string name)
        {
            InitializeForRead();
            // ReadToFollowing searches forward in document order at any depth. When the name is
            // absent it leaves the reader at the end of input, which becomes an XmlException here.
            if (!Reader.ReadToFollowing(name))
            {
                ThrowXmlException(String.Format("Element <{0}> not found.", name));
            }
        }

        /// <summary>
        /// Deserialize a T, advancing from a current element that must have a
        /// specified name
        /// </summary>
        public T Deserialize<T>(string name)
        {
            return (T)Deserialize(typeof(T), name);
        }

        /// <summary>
        /// Deserialize a T, advancing from a current element that must have a
        /// specified name
        /// </summary>
        public object Deserialize(Type type, string name)
        {
            // Keys such as "Current Version" are not XML names; they are written escaped.
            name = XmlConvert.EncodeLocalName(XmlConvert.DecodeName(name));
            InitializeForRead();
            if (!Reader.Name.Equals(name))
            {
                ThrowXmlException(String.Format("Unexpected tag: {0}", Reader.Name));
            }

            // Serialize closes every value with a full end tag, so only the nulls and references
            // it wrote appear as empty elements. Without a ref attribute the element means null;
            // with one it names an object read earlier in this document.
            if (Reader.IsEmptyElement)
            {
                // The attribute must be read before ReadStartElement moves off the start tag.
                string refId = Reader[REFID_ATTRIBUTE];
                Reader.ReadStartElement(name);

                if (refId == null)
                {
                    return null;
                }
                object value;
                // The first occurrence of a shared object comes before its references in document
                // order, because the writer writes it in full the first time it meets it; an id
                // not yet seen throws.
                if (!m_readCache.TryGetValue(refId, out value))
                {
                    ThrowXmlException(String.Format("No value found for {0}: {1}",
                        REFID_ATTRIBUTE, refId));
                }
                return value;
            }

            // Values are read by the declared type passed in, not by anything in the XML. Enum
            // text goes through ReadString and Enum.Parse, which is case-sensitive and accepts the
            // comma-separated names of a flags value.
            if (m_readerDispatch.ContainsKey(type))
            {
                return m_readerDispatch[type](this);
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, (string)ReadString(this));
            }

            return ReadObject(type, name);
        }

        private bool WriteObject(object source, string name)
        {
            // When the cache is on, every object written here gets a ref attribute, new or
            // repeated. A repeat gets nothing else, and Serialize closes it as an empty element.
            if (m_writeCacheEnabled)
            {
                string refId;
                bool alreadyCached = m_writeCache.Contains(source, out refId);
                Writer.WriteAttributeString(REFID_ATTRIBUTE, refId);
                if (alreadyCached)
                {
                    return false;
                }
            }

            Type type = source.GetType();
            if (source is IMangoSerializable)
            {
                // Attributes must be written before IMangoSerializable.Serialize adds child
                // elements, since an XmlWriter accepts attributes only while the start tag is
                // open.
                WriteSubclassAttributes(type);
                ((IMangoSerializable)source).Serialize(this);
            }
            else if (type.IsGenericType)
            {
                // IMangoSerializable is tested first, so a generic class implementing it uses its
                // own Serialize. A boxed Nullable arrives as its underlying value or null and
                // never reaches this branch.
                WriteGenericType(source, name);
            }
            else if (source is Array)
            {
                WriteArray((Array)source, name);
            }
            else
            {
                ThrowXmlException(String.Format("Unable to serialize objects of type {0}",
                    source.GetType()));
            }

            return true;
        }
        #endregion

        #region Subclass tags
        /// <summary>
        /// Write out the type information necessary to deserialize into subclasses.
        /// </summary>
        private void WriteSubclassAttributes(Type type)
        {
            // Only a type that carries the attribute itself gets a subtype, because the lookup
            // does not inherit. An unattributed subclass is written without one and reads back as
            // whatever type the reader declares.
            string serializeAs = MangoSerializationAttribute.SerializeTypeAs(type);

            if (serializeAs != null)
            {
                Writer.WriteAttributeString(SERIALIZE_AS_ATTRIBUTE, serializeAs);
                if (type.IsGenericType)
                {
                    // For a generic alias the type arguments go into params. The registry must
                    // hold the open generic definition so that GetActualType can rebuild the
                    // closed type.
                    Writer.WriteAttributeString(GENERIC_ATTRIBUTE, GenericParametersOf(type));
                }
            }
        }

        /// <summary>
        /// Return a comma-separated string of the generic parameters to a type.
        /// </summary>
        private string GenericParametersOf(Type type)
        {
            Type[] genericParams = type.GetGenericArguments();
            string[] tags = new string[genericParams.Length];
            for (int i = 0; i < genericParams.Length; ++i)
            {
                // Each argument is written as its own alias when it has one. Otherwise only types
                // from the core library assembly are accepted and written by FullName, and any
                // other type throws ArgumentException. For example, int and a class aliased
                // "widget" give "System.Int32,widget".
                tags[i] = MangoSerializationAttribute.SerializeTypeAs(genericParams[i]);
                if (tags[i] == null)
                {
                    if (!genericParams[i].Assembly.FullName.Contains("mscorlib") &&
                        !genericParams[i].Assembly.FullName.Contains("System.Private.CoreLib"))
                    {
                        throw new ArgumentException(string.Format(
                            "Unsupported generic parameter type: {0}", genericParams[i]));
                    }
                    // The FullName of a constructed core generic, such as a List of int, contains
                    // bracketed, assembly-qualified arguments with commas of their own, which
                    // GenericParameterTypes has to step over.
                    tags[i] = genericParams[i].FullName;
                }
            }
            return string.Join(",", tags);
        }
        
        /// <summary>
        /// Returns the generic types for a comma-separated string
        /// </summary>
        private Type[] GenericParameterTypes(string paramString)
        {
            // Only commas outside brackets separate the parameters, so a FullName with nested
            // generic arguments stays whole.
            List<string> parts = new List<string>();
            // depth counts open brackets. "System.Int32,widget" splits into "System.Int32" and
            // "widget". In "List`1[[System.Int32, mscorlib]],widget" the inner comma sits at depth
            // 2 and stays part of the first name.
            int depth = 0, start = 0;
            for (int i = 0; i < paramString.Length; ++i) {
                if (paramString[i] == '[') ++depth;
                else if (paramString[i] == ']') --depth;
                else if (paramString[i] == ',' && depth == 0) {
                    parts.Add(paramString.Substring(start, i - start));
                    start = i + 1;
                }
            }
            // The text after the last top-level comma is the final argument, so a string with no
            // such comma gives a single argument.
            parts.Add(paramString.Substring(start));
            string[] tags = parts.ToArray();
            Type[] result = new Type[tags.Length];
            for (int i = 0; i < tags.Length; ++i) {
                // Aliases are tried first, then Type.GetType for a FullName. A name that neither
                // resolves leaves null in the array, and the MakeGenericType call in GetActualType
                // then throws.
                result[i] = TypeRegistry.Get(tags[i]);
                if (result[i] == null) {
                    result[i] = Type.GetType(tags[i]);
                }
            }
            return result;
        }
        #endregion

        #region Serializable objects - read
        private object ReadObject(Type type, string name)
        {
            // The ref attribute is read while the reader is still on the start tag, before any
            // branch moves past it.
            string refId = Reader[REFID_ATTRIBUTE];

            // The order of tests matters: IMangoSerializable wins over the generic test, and
            // Nullable is split off before ReadGenericType, which handles only List and
            // Dictionary.
            if (typeof(IMangoSerializable).IsAssignableFrom(type)) 
            {
                return ReadMangoSerializable(type, name, refId);
            }
            if (type.IsGenericType)
            {
                if (type.GetGenericTypeDefinition() == m_genericNullableType)
                {
                    return ReadNullable(type, name, refId);
                }
                return ReadGenericType(type, name, refId);
            }

            if (typeof(Array).IsAssignableFrom(type))
            {
                return ReadArray(type, name, refId);
            }
            ThrowXmlException(String.Format("Can't deserialize {0}", type));
            return null;
        }

        private object ReadMangoSerializable(Type type, string name, string refId)
        {
            // GetActualType reads the subtype attributes from the current start tag, so it must
            // run before ReadStartElement.
            type = GetActualType(type);
            Reader.ReadStartElement(name);

            // Passing true lets a non-public parameterless constructor be used; the new object is
            // then filled by its own Deserialize.
            object obj = Activator.CreateInstance(type, true);
            // Caching before Deserialize lets a descendant that refers back to this object, such
            // as a child holding its parent, resolve to the partly built instance.
            SaveToReadCache(obj, refId);
            ((IMangoSerializable)(obj)).Deserialize(this);

            // The object's Deserialize must consume exactly its child elements, or this
            // ReadEndElement throws.
            Reader.ReadEndElement();
            return obj;
        }

        private void SaveToReadCache(object value, string refId)
        {
            // A null refId, as written with the cache off, or a null value is not cached; reusing
            // an id within one document throws.
            if (refId != null && value != null)
            {
                if (m_readCache.ContainsKey(refId))
                {
                    ThrowXmlException(String.Format("Duplicate value for {0}: {1}",
                        REFID_ATTRIBUTE, refId));
                }
                m_readCache[refId] = value;
            }
        }

        private Type GetActualType(Type type)
        {
            // Without a subtype attribute the declared type is used unchanged.
            string serializeAs = Reader[SERIALIZE_AS_ATTRIBUTE];
            if (serializeAs != null)
            {
                Type newType = TypeRegistry.Get(serializeAs);
                if (newType == null)
                {
                    ThrowXmlException(String.Format("Unable to create {0} with subtype {1}.",
                        type, serializeAs));
                }
                type = newType;
                // An open generic alias needs its params attribute. For example, an alias of a
                // one-argument generic class with params "System.Int32" becomes that class closed
                // over int.
                if (type.IsGenericTypeDefinition)
                {
                    string paramString = Reader[GENERIC_ATTRIBUTE];
                    if (String.IsNullOrEmpty(paramString))
                    {
                        ThrowXmlException(String.Format(
                            "Missing generic type parameters for {0} " +
                            "with subtype {1}.", type, serializeAs));
                    }
                    Type[] paramTypes = GenericParameterTypes(paramString);
                    type = type.MakeGenericType(paramTypes);
                }
            }

            return type;
        }
        #endregion

        #region Generic objects - write
        private void WriteGenericType(object source, string name)
        {
            Type type = source.GetType().GetGenericTypeDefinition();

            if (type == m_genericListType)
            {
                // Each list item becomes a child named after the list plus "-i". A list named
                // "scores" holding 1 and 2 writes <scores-i>1</scores-i> and
                // <scores-i>2</scores-i> inside <scores>.
                string valueName = name + "-i";
                IEnumerable ie = (IEnumerable)source;

                foreach (object child in ie)
                {
                    Serialize(child, valueName);
                }
            }
            else if (type == m_genericDictType)
            {
                // Entries alternate a "-k" key child and a "-v" value child in the dictionary's
                // enumeration order; ReadDictionary reads them back in pairs.
                string keyName = name + "-k";
                string valueName = name + "-v";
                IDictionary dict = (IDictionary)source;

                foreach (DictionaryEntry kvp in dict)
                {
                    Serialize(kvp.Key, keyName);
                    Serialize(kvp.Value, valueName);
                }
            }
            else
            {
                throw new XmlException(String.Format("Unable to serialize objects of type {0}",
                    source.GetType()));
            }
        }
        #endregion

        #region Generic objects - read
        private object ReadGenericType(Type type, string name, string refId)
        {
            Type genericTypeDef = type.GetGenericTypeDefinition();
            if (genericTypeDef == m_genericListType)
            {
                return ReadList(type, name, refId);
            }
            if (genericTypeDef == m_genericDictType)
            {
                return ReadDictionary(type, name, refId);
            }

            ThrowXmlException(String.Format("Can't deserialize {0}", type));
            return null;
        }

        private object ReadList(Type type, string name, string refId)
        {
            string valueName = name + "-i";
            Type valueType = type.GetGenericArguments()[0];

            // The list is created and cached before its items are read, so items that refer back
            // to it resolve.
            IList result = (IList)Activator.CreateInstance(type);
            SaveToReadCache(result, refId);
            Reader.ReadStartElement(name);
            // Items are read while the next element carries the item name. The list's own end tag
            // stops the loop, including for an empty list written as <scores></scores>.
            while (Reader.Name.Equals(valueName))
            {
                result.Add(Deserialize(valueType, valueName));
            }
            Reader.ReadEndElement();

            return result;
        }

        private object ReadDictionary(Type type, string name, string refId)
        {
            string keyName = name + "-k";
            Type keyType = type.GetGenericArguments()[0];
            string valueName = name + "-v";
            Type valueType = type.GetGenericArguments()[1];

            IDictionary result = (IDictionary)Activator.CreateInstance(type);
            SaveToReadCache(result, refId);

            Reader.ReadStartElement(name);
            // Every key element must be followed by its value element, or Deserialize throws on
            // the unexpected tag; a repeated key makes IDictionary.Add throw.
            while (Reader.Name.Equals(keyName))
            {
                object key = Deserialize(keyType, keyName);
                object value = Deserialize(valueType, valueName);
                result.Add(key, value);
            }
            Reader.ReadEndElement();

            return result;
        }

        private object ReadNullable(Type type, string name, string refId)
        {
            var underlyingType = type.GetGenericArguments()[0];
            // The element is read under the same name as the underlying type, so the Nullable
            // wrapper leaves no trace in the XML, matching the write side.
            var underlyingValue = Deserialize(underlyingType, name);
            var result = Activator.CreateInstance(type, underlyingValue);

            // SaveToReadCache ignores null values, so the result is cached
            // directly under its refId
            if (refId != null)
            {
                m_readCache[refId] = result;
            }
            return result;
        }

        #endregion

        #region Arrays - write
        private void WriteArray(Array array, string name)
        {
            Type valueType = array.GetType().GetElementType();
            
            // The dim attribute lists one length per rank and is written even for an empty array,
            // before any child element.
            Writer.WriteAttributeString(DIMENSION_ATTRIBUTE, DimensionsOf(array));
            // An empty array has no children, but Serialize still closes it with a full end tag,
            // so it reads back as a zero-length array rather than null.
            if (array.Length == 0) { return; }

            string itemName = name + "-i";
            // Arrays of primitive types such as int, double or bool are packed as raw bytes into
            // base64 item elements, one per buffer that Next fills, until Next returns 0. Strings
            // and decimals are not primitive and take the per-element path.
            if (valueType.IsPrimitive)
            {
                var writeBuffer = new byte[ARRAY_CHUNK_SIZE];
                var chunkWriter = ArrayChunkWriter.Create(array, writeBuffer);

                while (true)
                {
                    int numWrote = chunkWriter.Next();
                    if (numWrote == 0) { break; }

                    Writer.WriteStartElement(itemName);
                    Writer.WriteBase64(writeBuffer, 0, numWrote);
                    Writer.WriteEndElement();
                }
            }
            else
            {
                // Other elements are serialized one by one in the order ArrayIndexer yields them,
                // which ReadArray replays with its own ArrayIndexer.
                foreach (object x in new ArrayIndexer(array))
                {
                    Serialize(x, itemName);
                }
            }
        }

        private string DimensionsOf(Array array)
        {
            // A 2 by 3 array gives "2,3"; a jagged array has rank 1 and gives only its outer
            // length.
            string[] tags = new string[array.Rank];
            for (int i = 0; i < array.Rank; ++i)
            {
                tags[i] = array.GetLength(i).ToString();
            }
            return string.Join(",", tags);
        }
        #endregion

        #region Arrays - read
        private object ReadArray(Type type, string name, string refId)
        {
            string dimensions = Reader[DIMENSION_ATTRIBUTE];
            if (dimensions == null)
            {
                ThrowXmlException("Missing dimensions for array");
            }

            string itemName = name + "-i";
            Type valueType = type.GetElementType();
            // The lengths are parsed back from the dim text, "2,3" giving {2, 3}, and the array is
            // allocated at full size before any item is read.
            int[] lengths = dimensions.Split(',').Select(s => int.Parse(s)).ToArray();
            Array array = Array.CreateInstance(type.GetElementType(), lengths);

            // The array is cached before its items for the same back-reference reason as lists: a
            // reference to it from inside gets the array being filled.
            SaveToReadCache(array, refId);

            if (valueType.IsPrimitive)
            {
                byte[] readBuffer = new byte[ARRAY_CHUNK_SIZE];
                ArrayChunkReader chunkReader = ArrayChunkReader.Create(readBuffer, array);

                Reader.ReadStartElement(name);
                while (Reader.Name.Equals(itemName))
                {
                    Reader.ReadStartElement(itemName);
                    while (true)
                    {
                        // Each item element's base64 text is decoded into the buffer, at most
                        // ARRAY_CHUNK_SIZE bytes at a time, until ReadContentAsBase64 returns 0 at
                        // the element's end. chunkReader.Eat receives the count decoded each time.
                        var numRead = Reader.ReadContentAsBase64(readBuffer, 0, ARRAY_CHUNK_SIZE);
                        if (numRead == 0) { break; }
                        chunkReader.Eat(numRead);

                    }
                    Reader.ReadEndElement();
                }
                Reader.ReadEndElement();
            }
            else
            {
                Reader.ReadStartElement(name);
                var indexer = new ArrayIndexer(array);
                // The indexer is advanced once before the loop to sit on the first slot, and once
                // after each stored item; slots without an item element keep their default value.
                indexer.MoveNext();
                while (Reader.Name.Equals(itemName))
                {
                    indexer.Current = Deserialize(valueType, itemName);
                    indexer.MoveNext();
                }
                Reader.ReadEndElement();
            }

            return array;
        }
        #endregion

        #region Reader/Writer state checking
        private void InitializeForWrite()
        {
            // Called on every Serialize; it creates the writer only once and throws if the
            // instance is already reading.
            if (Writer != null) { return; }
            if (Reader != null)
            {
                throw new InvalidOperationException("Serializer is already open for reading.");
            }
            var writerSettings = new XmlWriterSettings();
            // Indentation uses one space, and NewLineHandling.None writes line breaks inside
            // values unchanged.
            writerSettings.Indent = true;
            writerSettings.IndentChars = " ";
            writerSettings.NewLineHandling = NewLineHandling.None;
            Writer = XmlWriter.Create(new StreamWriter(m_stream, Encoding.UTF8), writerSettings);
            
            // A fresh cache per writer means ref ids are unique only within one document.
            m_writeCache = new SerializationCache();
        }

        private void InitializeForRead()
        {
            if (Reader != null) { return; }
            if (Writer != null)
            {
                throw new InvalidOperationException("Serializer is already open for writing.");
            }
            var xmlReader = new XmlTextReader(new StreamReader(m_stream, Encoding.UTF8));
            // A null XmlResolver means no external resource is resolved while parsing. Significant
            // whitespace handling drops the indentation between elements so Reader.Name lands on
            // elements; ReadString overrides this for its own text.
            xmlReader.XmlResolver = null;
            xmlReader.Normalization = false;
            xmlReader.WhitespaceHandling = WhitespaceHandling.Significant;
            Reader = xmlReader;
            // MoveToContent skips the XML declaration and leading whitespace, leaving the reader
            // on the root element that the first name check expects.
            Reader.MoveToContent();
            m_readCache = new Dictionary<string, object>();
        }
        #endregion

        /// <summary>
        /// Create an XML exception with line number info.
        /// </summary>
        private void ThrowXmlException(string msg)
        {
            ThrowXmlException(msg, null);
        }

        /// <summary>
        /// Create an XML exception with line number info and an inner exception.
        /// </summary>
        private void ThrowXmlException(string msg, Exception innerException)
        {
            // Line and position come from the reader when it supplies them; during writing Reader
            // is null and both are 0.
            var info = Reader as IXmlLineInfo;
            throw new XmlException(msg, innerException, 
                (info == null) ? 0 : info.LineNumber, 
                (info == null) ? 0 : info.LinePosition);
        }
    }
}
