/*
 * Writes an object graph as nested XML elements and reads it back, over one stream per Serializer
 * instance. Serialize dispatches on the value's runtime type. Primitive-table types and enums
 * become element text, while IMangoSerializable objects, List, Dictionary and arrays become child
 * elements; an object's own Serialize and Deserialize methods call back into this class for each
 * field. With alias preservation on, every object element gets an "r" attribute, and a repeated
 * reference is written as an empty element carrying only that alias. On reading, the depot of
 * stashed objects turns that alias back into the same instance. The static helpers run one
 * Serializer inside a culture switch and dispose it when done.
 */
namespace Mango.Serialization {
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Globalization;
  using System.IO;
  using System.Linq;
  using System.Text;
  using System.Xml;

  /// <summary>
  /// Serializer provides Serialization and Deserialization of .NET object graphs
  /// to XML. It is stream based and attempts to minimize memory utilization. As such
  /// it wraps read and write streams for subsequent calls on the object.
  /// </summary>
  public partial class Serializer : IDisposable {

    /// <summary>
    /// An attempt at limiting the code complexity in Serialize.
    /// </summary>
    private delegate void SerializeHandler(Serializer s, object o);
    /// <summary>
    /// An attempt at limiting the code complexity in Deserialize.
    /// </summary>
    private delegate object DeserializeHandler(Serializer s);
    /// <summary>
    /// Keyed by exact runtime type and filled once by the static constructor. A type that appears
    /// only in the deserializer table is still written as a primitive, through
    /// XmlWriter.WriteValue.
    /// </summary>
    private static Dictionary<Type, SerializeHandler> serializerPrimitives = new Dictionary<Type, SerializeHandler>();
    private static Dictionary<Type, DeserializeHandler> deserializerPrimitives = new Dictionary<Type, DeserializeHandler>();

    /// <summary>
    /// Open generic definitions, compared with GetGenericTypeDefinition results to recognise List,
    /// Dictionary and Nullable whatever their type arguments.
    /// </summary>
    private static Type listTypeDefinition = typeof(List<int>).GetGenericTypeDefinition();
    private static Type dictionaryTypeDefinition = typeof(Dictionary<int,int>).GetGenericTypeDefinition();
    private static Type nullableTypeDefinition = typeof(Nullable<int>).GetGenericTypeDefinition();

    /// <summary>
    /// Runs before any member of the class is used, so the primitive tables and the type registry
    /// are filled before the first call.
    /// </summary>
    static Serializer() {
      SetupPrimitives();
      SetupDeserializerPrimitives();
      TypeRegistry.RegisterAssemblies();
    }

    private Stream stream;
    /// <summary>
    /// Depth of the element being written. At 1 the outermost element receives the xmlns attribute,
    /// and returning to 0 flushes the writer.
    /// </summary>
    private int nestingLevel;

    private XmlReader r;
    private XmlWriter w;
    /// <summary>
    /// When true, SerializeElement writes an "r" alias attribute on every non-primitive element.
    /// SerializeWithoutAliasPreservation clears it for a single call.
    /// </summary>
    private bool PreserveAliases = true;

    /// <summary>
    /// Created by BeginSerialization and kept for the lifetime of this serializer, so a shared
    /// object is recognised anywhere in the graph.
    /// </summary>
    private AliasTracker aliases;

    /// <summary>
    /// Created by BeginDeserialization. Maps "r" alias strings to objects already built, so a later
    /// empty element with the same alias returns that instance.
    /// </summary>
    private Dictionary<string, object> resolutionDepot;

    public Serializer(Stream stream) {
      this.stream = stream;
      this.nestingLevel = 0;
    }

    public XmlReader Reader {
      get {
        return this.r;
      }
    }
    private void SetReader(XmlReader value) {
      this.r = value;
    }
    public XmlWriter Writer {
      get {
        return this.w;
      }
    }
    private void SetWriter(XmlWriter value) {
      this.w = value;
    }
    /// <summary>
    /// Starting the reader here lets an IMangoSerializable.Deserialize implementation peek at the
    /// current element name before choosing what to read.
    /// </summary>
    public string NextTag {
      get {
        BeginDeserialization();
        return this.Reader.Name;
      }
    }

    public static void SerializeToFile (string path, object obj) {
      SerializeToFile (path, obj, "root");
    }
    /// <summary>
    /// Missing parent directories are created first. A bare file name has an empty directory part,
    /// which skips that step.
    /// </summary>
    public static void SerializeToFile (string path, object obj, string objName) {
      var directory = Path.GetDirectoryName(path);
      if (!string.IsNullOrEmpty(directory)) {
        Directory.CreateDirectory (directory);
      }
      using (var stream = File.Create(path)) {
        SerializeToStream (stream, obj, objName);
      }
    }
    public static void SerializeToStream (Stream stream, object obj, string objName) {
      using (new InvariantLocale()) {
        using (var s = new Serializer(stream)) {
          s.Serialize(obj, objName);
        }
      }
    }
    /// <summary>
    /// Fills an existing object instead of creating one. The root start tag is consumed here,
    /// obj.Deserialize reads the children, and the closing tag must follow; the root's own
    /// attributes are not used.
    /// </summary>
    public static void DeserializeFromFile<T>(string path, T obj, string rootName = "root") where T : class, IMangoSerializable {
      using (var stream = File.OpenRead(path)) {
        DeserializeFromStream<T>(stream, obj, rootName);
      }
    }
    public static void DeserializeFromStream<T> (Stream s, T obj, string rootName = "root") where T : class, IMangoSerializable {
      using (new InvariantLocale()) {
        using (var ser = new Serializer(s)) {
          ser.BeginDeserialization();
          ser.Reader.ReadStartElement(rootName);
          obj.Deserialize(ser);
          ser.Reader.ReadEndElement();
        }
      }
    }
    public static T DeserializeFromFile<T>(string path, string objName) {
      T result = default;
      using (var stream = File.OpenRead(path)) {
        var ret = DeserializeFromStream<T>(stream, objName);
        result = ret;
      }
      return result;
    }
    /// <summary>
    /// The element the reader lands on after MoveToContent must be named objName, and a new T is
    /// built from it.
    /// </summary>
    public static T DeserializeFromStream<T>(Stream stream, string objName) {
      T result = default;
      using (new InvariantLocale()) {
        using (var s = new Serializer(stream)) {
          var ret = s.Deserialize<T>(objName);
          result = ret;
        }
      }
      return result;
    }

    public static T DeserializeChildFromFile<T>(string path, string objName) {
      T result = default;
      using (var stream = File.OpenRead(path)) {
        var ret = DeserializeChildFromStream<T>(stream, objName);
        result = ret;
      }
      return result;
    }
    public static T DeserializeChildFromString<T>(string source, string name) {
      T result = default;
      using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(source))) {
        var ret = DeserializeChildFromStream<T>(stream, name);
        result = ret;
      }
      return result;
    }
    /// <summary>
    /// ReadNext searches forward for an element named objName at any depth, so a nested element can
    /// be extracted without reading its ancestors.
    /// </summary>
    public static T DeserializeChildFromStream<T>(Stream stream, string objName) {
      T result = default;
      using (new InvariantLocale()) {
        using (var s = new Serializer(stream)) {
          s.ReadNext(objName);
          var ret = s.Deserialize<T>(objName);
          result = ret;
        }
      }
      return result;
    }

    /// <summary>
    /// Clones by writing source into a memory stream and reading it back as source's runtime type.
    /// Reachable objects in the copy are new instances, and references shared in the source stay
    /// shared in the copy while aliases are preserved. Null returns null without serializing.
    /// </summary>
    public static object DeepCopyOf (object source) {
      if (source == null) {
        return null;
      } 
      using (new InvariantLocale()) {
        using (var stream = new MemoryStream()) {
          using (var s = new Serializer(stream)) {
            s.Serialize(source, "root");
          }
          // The first serializer is disposed before rewinding, so its writer has finished. A
          // second Serializer is needed because one instance refuses to read after it has written.
          stream.Seek(0, SeekOrigin.Begin);
          using (var s = new Serializer(stream)) {
            return s.Deserialize(source.GetType(), "root");
          }
        }
      }
    }
    public static string CreateMemento<T>(T source) where T : class, IMangoSerializable {
      using (var s = new MemoryStream()) {
        SerializeToStream(s, source, "root");
        var xml = new UTF8Encoding(false).GetString(s.ToArray());
        return xml;
      }
    }
    public static void RestoreMemento<T>(T dest, string memento) where T : class, IMangoSerializable {
      using (var s = new MemoryStream(new UTF8Encoding(false).GetBytes(memento))) {
        DeserializeFromStream(s, dest, "root");
      }
    }

    /// <summary>
    /// Switches the current thread's culture to en-US inside a using block and restores the
    /// previous culture on Dispose. Culture-sensitive formatting and parsing inside the block
    /// therefore use one fixed culture.
    /// </summary>
    public class InvariantLocale : IDisposable {
      private static string english = "en-US";
      private CultureInfo oldLocale;
      public InvariantLocale () {
        this.oldLocale = System.Threading.Thread.CurrentThread.CurrentCulture;
        System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo(english);
      }
      public void Dispose () {
        System.Threading.Thread.CurrentThread.CurrentCulture = this.oldLocale;
      }
    }

    public delegate void SerializeCallbackEventHandler (string objectName);
    public SerializeCallbackEventHandler SerializeCallbackEvent;

    /// <summary>
    /// At most one of reader and writer is non-null, since each Begin method refuses the other
    /// mode. Setting them to null makes a second Dispose do nothing.
    /// </summary>
    public void Dispose() {
      if (this.Reader != null) {
        this.Reader.Dispose();
        this.SetReader(null);
      } if (this.Writer != null) {
        this.Writer.Dispose();
        this.SetWriter(null);
      }
    }

    /// <summary>
    /// The finally block restores the previous flag even if serialization throws. Without "r"
    /// attributes, an object reached twice is written out twice and reads back as two separate
    /// objects.
    /// </summary>
    public void SerializeWithoutAliasPreservation (object source, string name) {
      bool oldPreserveAliases = this.PreserveAliases;
      try {
        this.PreserveAliases = false;
        this.Serialize(source, name);
      } finally {
        this.PreserveAliases = oldPreserveAliases;
      }
    }

    /// <summary>
    /// Serialize an object graph by reference. When this method is called the value
    /// of source is examined so that primitive values are serialized as element text
    /// and object, collection and array types are serialized as nested elements
    /// and contents. Object types must implement IMangoSerializable. Of the collection
    /// types List{} and Dictionary{} are serialized, as are arrays. Types attributed with
    /// MangoSerializationAttribute have their type written so that they are deserialized
    /// as that type. In general this method merely extracts the dynamic type from source,
    /// sets it's content into the XML based on that dynamic type, and then invokes
    /// IMangoSerializable.Serialize in order to proceed to it's nested elements. As such
    /// that method is commonly implemented like so:
    /// 
    /// public void Serialize (Serializer s) {
    ///   s.Serialize (foo, fooName);
    ///   s.Serialize (bar, barName);
    ///   s.Serialize (baz, bazName);
    ///   s.Serialize (quux, quuxName);
    /// }
    /// </summary>
    public void Serialize (object source, string name) {
      // The writer is created on the first call, and nested calls from
      // IMangoSerializable.Serialize reuse it.
      BeginSerialization();

      ++this.nestingLevel;
      this.Writer.WriteStartElement(name);
      if (this.nestingLevel == 1) {
        this.Writer.WriteAttributeString("xmlns", MangoSerializationAttribute.serializationNamespace);
      }
      // A null source leaves the element self-closing with no "r" attribute, which Deserialize
      // reads back as null.
      bool needsEndElement = true;
      if (source == null) {
        needsEndElement = false;
      } else {
        Type type = source.GetType();
        // The order is: custom writers, then types XmlWriter formats itself, then enums as their
        // numeric value. For example, an enum member whose value is 2 is written as "2", which
        // Enum.Parse accepts on reading.
        if (serializerPrimitives.ContainsKey (type)) {
          serializerPrimitives[type] (this, source);
        } else if (deserializerPrimitives.ContainsKey (type)) {
          this.Writer.WriteValue(source);
        } else if (source is System.Enum) {
          this.Writer.WriteString(((Enum)source).ToString("D"));
        } else {
          // False comes back only for an alias hit, whose element carries nothing but the "r"
          // attribute.
          needsEndElement = SerializeElement(source, name);
        }
      }
      // Every non-null value gets a full end tag, so an empty string, list or array becomes
      // <x></x> rather than <x/>. Deserialize treats any self-closing element as null or an alias
      // reference, so this distinction keeps such values intact.
      if (needsEndElement) {
        this.Writer.WriteFullEndElement();
      } else {
        this.Writer.WriteEndElement();
      }
      --this.nestingLevel;
      if (this.nestingLevel == 0) { 
        this.Writer.Flush();
      }
    }

    /// <summary>
    /// Checks the name, then discards the whole current element with its children, letting a caller
    /// pass over a field it does not read.
    /// </summary>
    public void Skip (string name) {
      BeginDeserialization();
      if (!this.Reader.Name.Equals (name)) {
        Exception(string.Format("Deserializing {0}.  Failed to find proper element.", this.Reader.Name));
      }
      this.Reader.Skip();
    }
    /// <summary>
    /// Moves forward from the current position to the next element named name at any depth,
    /// throwing if none follows.
    /// </summary>
    private void ReadNext (string name) {
      BeginDeserialization();
      if (!this.Reader.ReadToFollowing (name)) { 
        Exception(string.Format("Failed to read {0} to following.", name));
      }
    }

    public T Deserialize <T>(string name) {
      return (T)Deserialize (typeof(T), name);
    }

    /// <summary>
    /// The reader must be on the start tag named name. On return it has moved past that element's
    /// end tag, so callers can read sibling fields one after another.
    /// </summary>
    public object Deserialize (Type type, string name) {
      BeginDeserialization();

      if (!this.Reader.Name.Equals(name)) {
        Exception(string.Format("Deserializing {0}.  Failed to find proper element.", this.Reader.Name));
      }
      // A self-closing element is either null (no "r") or a back-reference to an object already
      // stashed under that alias. The attribute is read before ReadStartElement because attributes
      // are only reachable while positioned on the start tag.
      if (this.Reader.IsEmptyElement) {
        var resolveKey = Reader["r"];
        this.Reader.ReadStartElement(name);
        if (resolveKey == null) {
          return null;
        }
        object resolved;
        if (!resolutionDepot.TryGetValue(resolveKey, out resolved)) {
          Exception(string.Format("Failed to resolve {0}: {1}", "r", resolveKey));
        }
        return resolved;
      }

      if (deserializerPrimitives.ContainsKey(type)) {
        return deserializerPrimitives[type](this);
      } else if (type.IsEnum) {
        return Enum.Parse(type, (string)DeserializeStringPrimitive(this));
      }
      return DeserializeElement(type, name);
    }

    /// <summary>
    /// Returns true when the element needs content and a full end tag, and false when it was
    /// written as an alias back-reference.
    /// </summary>
    private bool SerializeElement(object source, string name) {

      if (this.PreserveAliases) {
        string alias;
        // The alias is written on both a hit and a miss, so the first occurrence carries the alias
        // that later references point to.
        bool hit = aliases.CheckAlias(source, out alias);
        Writer.WriteAttributeString("r", alias);
        if (hit) {
          return false;
        }
      }

      // IMangoSerializable is tested before the collection checks, so a generic type implementing
      // it goes through its own Serialize.
      Type t = source.GetType();
      if (source is IMangoSerializable) {
        SerializeType(t);
        ((IMangoSerializable)source).Serialize(this);
      } else if (t.IsGenericType) {
        SerializeCollection(source, name);
      } else if (source is Array) {
        SerializeArray((Array)source, name);
      } else {
        Exception(string.Format("Cannot serialize type: {0}", source.GetType()));
      }
      return true;
    }
    /// <summary>
    /// "t" is written only for types MangoSerializationAttribute gives a name. For a generic type,
    /// "m" adds the argument names, which ResolveType uses to rebuild the closed type.
    /// </summary>
    private void SerializeType(Type t) {
      var serName = MangoSerializationAttribute.SerializeTypeAs(t);
      if (serName != null) {
        this.Writer.WriteAttributeString("t", serName);
        if (t.IsGenericType) {
          this.Writer.WriteAttributeString("m", SerializeGenericTypes(t));
        }
      }
    }
    /// <summary>
    /// Argument names are joined with commas. An argument without a serialization name falls back
    /// to its FullName, but only if its assembly name contains one of the two listed strings;
    /// otherwise ArgumentException is thrown.
    /// </summary>
    private string SerializeGenericTypes(Type t) {
      var args = t.GetGenericArguments();
      var argNames = new string[args.Length];
      for (int i = 0; i < args.Length; ++i) {
        argNames[i] = MangoSerializationAttribute.SerializeTypeAs(args[i]);
        if (argNames[i] == null) {
          if (!args[i].Assembly.FullName.Contains("Mango.Serialization.Test") && !args[i].Assembly.FullName.Contains("mscorlib")) {
            throw new ArgumentException(string.Format("Generic types must reside in types attributed with MangoSerialization or Mango.Serialization.Test: Offender: {0}", args[i]));
          }
          argNames[i] = args[i].FullName;
        }
      }

      return string.Join(",", argNames);
    }
    /// <summary>
    /// Each name is looked up in TypeRegistry first, then in the assembly that defines object.
    /// </summary>
    private Type[] DeserializeGenericTypes (string source) {
      var args = SplitGenericTypeNames(source);
      var argTypes = new Type[args.Length];
      for (int i = 0; i < args.Length; ++i) {
        argTypes[i] = TypeRegistry.Get(args[i]);
        if (argTypes[i] == null) {
          argTypes[i] = typeof(object).Assembly.GetType(args[i]);
        }
      }
      return argTypes;
    }

    /// <summary>
    /// Splits only on commas outside square brackets, without trimming. For example, "A,G`1[[B,
    /// Lib]]" gives "A" and "G`1[[B, Lib]]", because the inner comma is seen at depth 2.
    /// </summary>
    private static string[] SplitGenericTypeNames (string source) {
      var parts = new List<string>();
      int depth = 0, start = 0;
      for (int i = 0; i < source.Length; ++i) {
        char c = source[i];
        if (c == '[') {
          ++depth;
        } else if (c == ']') {
          --depth;
        } else if (c == ',' && depth == 0) {
          parts.Add(source.Substring(start, i - start));
          start = i + 1;
        }
      }
      parts.Add(source.Substring(start));
      return parts.ToArray();
    }

    /// <summary>
    /// Dispatches on the declared type, except that IMangoSerializable targets may be redirected by
    /// a "t" attribute. The "r" alias is captured while the reader is still on the start tag.
    /// </summary>
    private object DeserializeElement(Type type, string name) {
      var r = Reader["r"];
      if (typeof(IMangoSerializable).IsAssignableFrom(type)) {
        return DeserializeMangoSerializable(type, name, r);
      } else if (type.IsGenericType) {
        if (type.GetGenericTypeDefinition () == nullableTypeDefinition) {
          return DeserializeNullable(type, name, r);
        }
        return DeserializeGeneric(type, name, r);
      } else if (typeof(Array).IsAssignableFrom(type)) {
        return DeserializeArray(type, name, r);
      }
      Exception(string.Format("Cannot deserialize type: {0}", type));
      return null;
    }
    private object DeserializeMangoSerializable(Type type, string name, string r) {
      // Type resolution must read its attributes before ReadStartElement moves off them.
      type = ResolveType(type);
      Reader.ReadStartElement(name);
      // The true argument also accepts a non-public parameterless constructor. Stashing before
      // reading fields lets a field that refers back to this object, directly or through a cycle,
      // resolve to it.
      object result = Activator.CreateInstance(type, true);
      StashResolution (result, r);
      ((IMangoSerializable)result).Deserialize(this);
      Reader.ReadEndElement();
      return result;
    }

    /// <summary>
    /// With aliases off there is no key and nothing is recorded. A repeated alias throws instead of
    /// replacing the earlier object.
    /// </summary>
    private void StashResolution (object result, string r) {
      if (r != null && result != null) {
        if (resolutionDepot.ContainsKey(r)) {
          Exception(string.Format("Already stashed {0}: {1}", "r", r));
        }
        resolutionDepot[r] = result;
      }
    }

    /// <summary>
    /// A "t" attribute, when present, replaces the declared type; for example, a field declared as
    /// an interface comes back as the registered concrete type. A generic definition found this way
    /// is closed with the "m" argument list.
    /// </summary>
    private Type ResolveType (Type type) {
      // Deserialize Type: Check for a resolved type instead of the source type.
      var t = Reader["t"];
      if (t != null) {
        var resolved = TypeRegistry.Get(t);
        if (resolved == null) {
          Exception(string.Format("Resolved type: {1} not found for source type: {0}.", type, t));
        }
        type = resolved;
        if (type.IsGenericTypeDefinition) {
          var m = Reader["m"];
          if (string.IsNullOrEmpty(m)) {
            Exception(string.Format("Generic types requires generic argument list specifier m.  Offender: {0}:{1}", type, t));
          }
          var closedTypes = DeserializeGenericTypes(m);
          type = type.MakeGenericType(closedTypes);
        }
      }
      return type;
    }

    /// <summary>
    /// Items become sibling elements named after the collection. For example, a list named Foo
    /// holds Foo-Item elements, and a dictionary named Foo alternates Foo-Key and Foo-Value.
    /// </summary>
    private void SerializeCollection(object source, string name) {
      Type d = source.GetType().GetGenericTypeDefinition();
      if (d == listTypeDefinition) {
        var itemName = name + "-Item";
        foreach (var item in (IList)source) {
          this.Serialize(item, itemName);
        }
      } else if (d == dictionaryTypeDefinition) {
        var keyName = name + "-Key";
        var valueName = name + "-Value";
        // Entries are written in the dictionary's own enumeration order, and reading adds the
        // pairs back in that order.
        foreach (DictionaryEntry entry in (IDictionary)source) {
          this.Serialize(entry.Key, keyName);
          this.Serialize(entry.Value, valueName);
        }
      } else {
        throw new XmlException(string.Format("Cannot serialize type: {0}", source.GetType()));
      }
    }
    private object DeserializeGeneric(Type type, string name, string r) {
      Type d = type.GetGenericTypeDefinition();
      if (d == listTypeDefinition) {
        return DeserializeList(type, name, r);
      } else if (d == dictionaryTypeDefinition) {
        return DeserializeDictionary(type, name, r);
      }
      Exception (string.Format ("Cannot deserialize type: {0}", type));
      return null;
    }
    private IList DeserializeList(Type type, string name, string r) {
      var itemName = name + "-Item";
      var itemType = type.GetGenericArguments()[0];
      IList result = (IList)Activator.CreateInstance(type);
      // The list is stashed before its items are read, so an item that refers back to the list
      // resolves. Reading stops at the first child whose name differs from the item name, normally
      // the list's end tag.
      StashResolution(result, r);
      Reader.ReadStartElement(name);
      while (Reader.Name.Equals(itemName)) {
        result.Add(Deserialize(itemType, itemName));
      }
      Reader.ReadEndElement();
      return result;
    }
    private IDictionary DeserializeDictionary (Type type, string name, string r) {
      var keyName = name + "-Key";
      var keyType = type.GetGenericArguments()[0];
      var valueName = name + "-Value";
      var valueType = type.GetGenericArguments()[1];
      var result = (IDictionary)Activator.CreateInstance(type);
      StashResolution(result, r);
      Reader.ReadStartElement(name);
      // Each iteration expects a key element immediately followed by its value element. A
      // duplicate key makes IDictionary.Add throw.
      while (Reader.Name.Equals(keyName)) {
        var key = Deserialize(keyType, keyName);
        var value = Deserialize(valueType, valueName);
        result.Add(key, value);
      }
      Reader.ReadEndElement();
      return result;
    }
    /// <summary>
    /// A Nullable is read as its underlying type from the same element. An empty element never gets
    /// here, because Deserialize returns null for it first.
    /// </summary>
    private object DeserializeNullable(Type type, string name, string r) {
      var elemType = type.GetGenericArguments()[0];
      var elem = Deserialize(elemType, name);
      var result = Activator.CreateInstance(type, new object [] { elem });
      if (r != null) {
        resolutionDepot[r] = result;
      }
      return result;
    }


    private void SerializeArray(Array source, string name) {
      var elemType = source.GetType().GetElementType();
      // Attributes must come before child content, so "d" is written first. An empty array gets
      // only this attribute and then a full end tag.
      this.Writer.WriteAttributeString("d", SerializeDimensions(source));

      if (source.Length == 0) {
        return;
      }

      var itemName = name + "-Item";
      if (elemType.IsPrimitive) {
        // write primitives en-bulk in base64 chunks, one item element per chunk.
        var buffer = new byte[1032];
        var arrayConverter = ArrayChunkReader.With(source, buffer);
        while (true) {
          // 1032 is a multiple of 8, so the buffer holds a whole number of values of 1, 2, 4 or 8
          // bytes. The loop ends when the chunk reader yields 0 bytes.
          int count = arrayConverter.ToBytes();
          if (count == 0) {
            break;
          }
          this.Writer.WriteStartElement(itemName);
          this.Writer.WriteBase64(buffer, 0, count);
          this.Writer.WriteEndElement();
        }
      } else {
        // object-serialize the arrays through an indexer.
        foreach (var element in new ArrayIndexer(source)) {
          Serialize(element, itemName);
        }
      }
    }
    /// <summary>
    /// Lengths per dimension joined by commas: an int[2,3] gives "2,3", and a one-dimensional array
    /// of 5 gives "5".
    /// </summary>
    private string SerializeDimensions (Array a) {
      string[] dims = new string[a.Rank];
      for (int dim = 0; dim < a.Rank; dim++) {
        dims[dim] = a.GetLength(dim).ToString();
      }
      return string.Join(",", dims);
    }

    private object DeserializeArray (Type type, string name, string r) {

      var dims = Reader["d"];
      if (dims == null) {
        Exception ("Array is missing 'd' Dimensions attribute.");
      }

      // "2,3" becomes {2, 3}, and Array.CreateInstance builds a 2 by 3 array of the element type.
      // The array is stashed before any element is read.
      var dimsLengths = dims.Split(',').Select (s => int.Parse(s)).ToArray();
      var array = Array.CreateInstance(type.GetElementType(), dimsLengths);
      StashResolution (array, r);

      var itemName = name + "-Item";
      var elementType = type.GetElementType();
      if (elementType.IsPrimitive) {
        var buffer = new byte[1032];
        var converter = ArrayChunkWriter.With(buffer, array);
        Reader.ReadStartElement (name);
        while (Reader.Name.Equals (itemName)) {
          Reader.ReadStartElement (itemName);
          // Each ReadContentAsBase64 call returns the number of decoded bytes, and 0 at the end of
          // the item's text. Each batch goes to one chunk writer shared across all item elements,
          // so chunks fill the array in sequence.
          for (int count = Reader.ReadContentAsBase64 (buffer, 0, buffer.Length); count > 0; count = Reader.ReadContentAsBase64 (buffer, 0, buffer.Length)) {
            converter.FromBytes (count);
          }
          Reader.ReadEndElement();
        }
        Reader.ReadEndElement();
      } else {
        Reader.ReadStartElement(name);
        var indexer = new ArrayIndexer (array);
        // Advancing once before the loop puts Current on the first position. Writing and reading
        // both step through the array with ArrayIndexer, so the Nth item element fills the Nth
        // position it visits.
        indexer.MoveNext();
        while (Reader.Name.Equals(itemName)) { 
          indexer.Current = Deserialize(elementType, itemName);
          indexer.MoveNext();
        }
        Reader.ReadEndElement();
      }
      return array;
    }
  }
}
