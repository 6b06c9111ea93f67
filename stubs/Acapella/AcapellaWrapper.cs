// Stand-in for the C API of the in-process native image-analysis script engine that the Acapella
// wrapper drives. The engine itself is not available. Items, lists and containers work for real
// (stored, copied, read back, released); parsing loads the script text into the script item.
// Running a script is what only the engine can do: AcaRunScript reports through GetLastError that
// no engine is present and returns ACA_FALSE.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Acapella
{
    internal static unsafe class AcapellaWrapper
    {
        private enum Kind { Empty, Scalar, Array, String, List, Container, Script }

        private sealed class Value
        {
            public Kind Kind;
            public aca_elemtype_t_tag ElemType;
            public int[] Dims;
            public IntPtr Data;    // native bytes of a scalar, array or null-terminated string
            public long Size;
            public List<Value> List;
            public Dictionary<string, Value> Items;
            public string Text;    // script text

            public Value Copy ()
            {
                var copy = new Value { Kind = Kind, ElemType = ElemType, Text = Text, Size = Size };
                if (Dims != null) copy.Dims = (int[])Dims.Clone ();
                if (Data != IntPtr.Zero)
                {
                    copy.Data = Marshal.AllocHGlobal ((IntPtr)Size);
                    Buffer.MemoryCopy ((void*)Data, (void*)copy.Data, Size, Size);
                }
                if (List != null) copy.List = List.ConvertAll (v => v.Copy ());
                if (Items != null)
                {
                    copy.Items = new Dictionary<string, Value> ();
                    foreach (var pair in Items) copy.Items.Add (pair.Key, pair.Value.Copy ());
                }
                return copy;
            }

            public void Free ()
            {
                if (Data != IntPtr.Zero) Marshal.FreeHGlobal (Data);
                Data = IntPtr.Zero;
                if (List != null) foreach (var v in List) v.Free ();
                if (Items != null) foreach (var v in Items.Values) v.Free ();
                List = null;
                Items = null;
                Kind = Kind.Empty;
            }
        }

        private static readonly object s_lock = new object ();
        private static readonly Dictionary<int, Value> s_items = new Dictionary<int, Value> ();
        private static int s_nextId;
        [ThreadStatic] private static string s_lastError;

        public static string GetLastError ()
        {
            return s_lastError ?? string.Empty;
        }

        private static aca_bool_t_tag Fail (string message)
        {
            s_lastError = message;
            return aca_bool_t_tag.ACA_FALSE;
        }

        // ---- storage of the items themselves (C++ operator new / delete)

        public static void* @new (uint size)
        {
            byte* p = (byte*)Marshal.AllocHGlobal ((int)size);
            for (uint i = 0; i < size; i++) p [i] = 0;
            return p;
        }

        public static void delete (void* p)
        {
            Marshal.FreeHGlobal ((IntPtr)p);
        }

        public static void AcaInitItem (aca_item_tag* item)
        {
            lock (s_lock)
            {
                item->id = ++s_nextId;
                s_items.Add (item->id, new Value ());
            }
        }

        public static void AcaReleaseItem (aca_item_tag* item)
        {
            if (item == null) return;
            lock (s_lock)
            {
                if (s_items.TryGetValue (item->id, out Value v))
                {
                    v.Free ();
                    s_items.Remove (item->id);
                }
                item->id = 0;
            }
        }

        private static Value Find (aca_item_tag* item)
        {
            if (item == null || !s_items.TryGetValue (item->id, out Value v))
            {
                s_lastError = "The item is not initialized.";
                return null;
            }
            return v;
        }

        private static void Replace (aca_item_tag* item, Value v)
        {
            s_items [item->id].Free ();
            s_items [item->id] = v;
        }

        private static string ReadString (sbyte* text)
        {
            int n = 0;
            while (text [n] != 0) n++;
            return new string (text, 0, n, Encoding.UTF8);
        }

        private static int ElementSize (aca_elemtype_t_tag type)
        {
            switch (type)
            {
                case aca_elemtype_t_tag.ACA_TYPE_INT32:
                case aca_elemtype_t_tag.ACA_TYPE_UINT32:
                case aca_elemtype_t_tag.ACA_TYPE_FLOAT32:
                    return 4;
                case aca_elemtype_t_tag.ACA_TYPE_INT16:
                case aca_elemtype_t_tag.ACA_TYPE_UINT16:
                    return 2;
                case aca_elemtype_t_tag.ACA_TYPE_CHAR:
                case aca_elemtype_t_tag.ACA_TYPE_UCHAR:
                    return 1;
                case aca_elemtype_t_tag.ACA_TYPE_FLOAT64:
                    return 8;
            }
            return 0;
        }

        private static Value Blob (Kind kind, aca_elemtype_t_tag type, int[] dims, void* data, long size)
        {
            var v = new Value { Kind = kind, ElemType = type, Dims = dims, Size = size };
            v.Data = Marshal.AllocHGlobal ((IntPtr)Math.Max (size, 1));
            Buffer.MemoryCopy (data, (void*)v.Data, size, size);
            return v;
        }

        // ---- scalars, strings, arrays

        public static aca_bool_t_tag AcaSetScalar (aca_item_tag* item, aca_elemtype_t_tag type, void* value)
        {
            lock (s_lock)
            {
                if (Find (item) == null) return aca_bool_t_tag.ACA_FALSE;
                int size = ElementSize (type);
                if (size == 0) return Fail ("Unknown element type.");
                Replace (item, Blob (Kind.Scalar, type, null, value, size));
                return aca_bool_t_tag.ACA_TRUE;
            }
        }

        /// <summary>Gives the scalar's element type and copies its bytes to value (8 bytes suffice).</summary>
        public static aca_bool_t_tag AcaGetScalar (aca_item_tag* item, aca_elemtype_t_tag* type, void* value)
        {
            lock (s_lock)
            {
                Value v = Find (item);
                if (v == null) return aca_bool_t_tag.ACA_FALSE;
                if (v.Kind != Kind.Scalar) return Fail ("The item is not a scalar.");
                *type = v.ElemType;
                Buffer.MemoryCopy ((void*)v.Data, value, v.Size, v.Size);
                return aca_bool_t_tag.ACA_TRUE;
            }
        }

        public static aca_bool_t_tag AcaSetString (aca_item_tag* item, sbyte* text)
        {
            lock (s_lock)
            {
                if (Find (item) == null) return aca_bool_t_tag.ACA_FALSE;
                if (text == null) return Fail ("The string is null.");
                int n = 0;
                while (text [n] != 0) n++;
                Replace (item, Blob (Kind.String, aca_elemtype_t_tag.ACA_TYPE_CHAR, null, text, n + 1));
                return aca_bool_t_tag.ACA_TRUE;
            }
        }

        /// <summary>The text stays owned by the item and is valid until the item is released.</summary>
        public static aca_bool_t_tag AcaGetString (aca_item_tag* item, sbyte** text)
        {
            lock (s_lock)
            {
                Value v = Find (item);
                if (v == null) return aca_bool_t_tag.ACA_FALSE;
                if (v.Kind != Kind.String) return Fail ("The item is not a string.");
                *text = (sbyte*)v.Data;
                return aca_bool_t_tag.ACA_TRUE;
            }
        }

        /// <summary>Copies a dense array of ndims dimensions (dims[0] outermost) into the item.</summary>
        public static aca_bool_t_tag AcaSetArray (aca_item_tag* item, aca_elemtype_t_tag type, int ndims, int* dims, void* data)
        {
            lock (s_lock)
            {
                if (Find (item) == null) return aca_bool_t_tag.ACA_FALSE;
                int size = ElementSize (type);
                if (size == 0) return Fail ("Unknown element type.");
                if (ndims < 1) return Fail ("An array needs at least one dimension.");
                var d = new int [ndims];
                long count = 1;
                for (int i = 0; i < ndims; i++)
                {
                    if (dims [i] < 0) return Fail ("Negative array dimension.");
                    d [i] = dims [i];
                    count *= dims [i];
                }
                Replace (item, Blob (Kind.Array, type, d, data, count * size));
                return aca_bool_t_tag.ACA_TRUE;
            }
        }

        /// <summary>Gives the array's type and dimensions (dims holds maxdims entries) and a pointer to
        /// its data, owned by the item until it is released.</summary>
        public static aca_bool_t_tag AcaGetArray (aca_item_tag* item, aca_elemtype_t_tag* type, int* ndims, int* dims, int maxdims, void** data)
        {
            lock (s_lock)
            {
                Value v = Find (item);
                if (v == null) return aca_bool_t_tag.ACA_FALSE;
                if (v.Kind != Kind.Array) return Fail ("The item is not an array.");
                if (v.Dims.Length > maxdims) return Fail ("The array has more dimensions than requested.");
                *type = v.ElemType;
                *ndims = v.Dims.Length;
                for (int i = 0; i < v.Dims.Length; i++) dims [i] = v.Dims [i];
                *data = (void*)v.Data;
                return aca_bool_t_tag.ACA_TRUE;
            }
        }

        // ---- lists and containers

        private static Value Take (aca_item_tag* value, aca_bool_t_tag move)
        {
            Value v = Find (value);
            if (v == null) return null;
            if (move == aca_bool_t_tag.ACA_FALSE) return v.Copy ();
            s_items [value->id] = new Value ();
            return v;
        }

        /// <summary>Sets element idx of a list (idx == count appends); an empty item becomes a list.
        /// The value is copied, or moved out of its item when move is ACA_TRUE.</summary>
        public static aca_bool_t_tag AcaSetListElem (aca_item_tag* list, int idx, aca_bool_t_tag move, aca_item_tag* value)
        {
            lock (s_lock)
            {
                Value l = Find (list);
                if (l == null) return aca_bool_t_tag.ACA_FALSE;
                if (l.Kind == Kind.Empty)
                {
                    l.Kind = Kind.List;
                    l.List = new List<Value> ();
                }
                if (l.Kind != Kind.List) return Fail ("The item is not a list.");
                if (idx < 0 || idx > l.List.Count) return Fail ("List index out of range.");
                if (value == list) return Fail ("A list cannot contain itself.");
                Value v = Take (value, move);
                if (v == null) return aca_bool_t_tag.ACA_FALSE;
                if (idx == l.List.Count)
                {
                    l.List.Add (v);
                }
                else
                {
                    l.List [idx].Free ();
                    l.List [idx] = v;
                }
                return aca_bool_t_tag.ACA_TRUE;
            }
        }

        public static aca_bool_t_tag AcaSetContainer (aca_item_tag* item)
        {
            lock (s_lock)
            {
                if (Find (item) == null) return aca_bool_t_tag.ACA_FALSE;
                Replace (item, new Value { Kind = Kind.Container, Items = new Dictionary<string, Value> () });
                return aca_bool_t_tag.ACA_TRUE;
            }
        }

        /// <summary>Stores the value under name, replacing what was there; copied, or moved out of
        /// its item when move is ACA_TRUE.</summary>
        public static aca_bool_t_tag AcaSetContainerElem (aca_item_tag* container, sbyte* name, aca_bool_t_tag move, aca_item_tag* value)
        {
            lock (s_lock)
            {
                Value c = Find (container);
                if (c == null) return aca_bool_t_tag.ACA_FALSE;
                if (c.Kind != Kind.Container) return Fail ("The item is not a container.");
                if (name == null) return Fail ("The name is null.");
                if (value == container) return Fail ("A container cannot contain itself.");
                Value v = Take (value, move);
                if (v == null) return aca_bool_t_tag.ACA_FALSE;
                string key = ReadString (name);
                if (c.Items.TryGetValue (key, out Value old)) old.Free ();
                c.Items [key] = v;
                return aca_bool_t_tag.ACA_TRUE;
            }
        }

        /// <summary>Copies the value stored under name into result.</summary>
        public static aca_bool_t_tag AcaGetContainerElem (aca_item_tag* container, sbyte* name, aca_item_tag* result)
        {
            lock (s_lock)
            {
                Value c = Find (container);
                if (c == null || Find (result) == null) return aca_bool_t_tag.ACA_FALSE;
                if (c.Kind != Kind.Container) return Fail ("The item is not a container.");
                if (name == null) return Fail ("The name is null.");
                string key = ReadString (name);
                if (!c.Items.TryGetValue (key, out Value v)) return Fail ("No variable named '" + key + "'.");
                Replace (result, v.Copy ());
                return aca_bool_t_tag.ACA_TRUE;
            }
        }

        // ---- scripts

        public static aca_bool_t_tag AcaParseScript (aca_item_tag* engine, aca_item_tag* script, sbyte* path)
        {
            if (path == null) return Fail ("The script path is null.");
            string file = ReadString (path);
            string text;
            try
            {
                text = File.ReadAllText (file);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
            {
                return Fail ("Cannot read script file '" + file + "': " + ex.Message);
            }
            return SetScript (engine, script, text);
        }

        public static aca_bool_t_tag AcaParseCommands (aca_item_tag* engine, aca_item_tag* script, sbyte* text)
        {
            if (text == null) return Fail ("The commands are null.");
            return SetScript (engine, script, ReadString (text));
        }

        private static aca_bool_t_tag SetScript (aca_item_tag* engine, aca_item_tag* script, string text)
        {
            lock (s_lock)
            {
                if (Find (engine) == null || Find (script) == null) return aca_bool_t_tag.ACA_FALSE;
                Replace (script, new Value { Kind = Kind.Script, Text = text });
                return aca_bool_t_tag.ACA_TRUE;
            }
        }

        public static aca_bool_t_tag AcaRunScript (aca_item_tag* engine, aca_item_tag* script, aca_item_tag* vars)
        {
            lock (s_lock)
            {
                if (Find (engine) == null || Find (script) == null || Find (vars) == null) return aca_bool_t_tag.ACA_FALSE;
                if (s_items [script->id].Kind != Kind.Script) return Fail ("The script has not been parsed.");
                if (s_items [vars->id].Kind != Kind.Container) return Fail ("The variables item is not a container.");
            }
            return Fail ("No script engine is present (stand-in): the script cannot be run.");
        }
    }
}
