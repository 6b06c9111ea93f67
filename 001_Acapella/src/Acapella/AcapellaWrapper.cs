/*
 * Wraps a native scripting engine's item API in disposable .NET classes that own native
 * aca_item_tag storage. AcapellaItem allocates and initializes that storage and frees it on
 * Dispose or finalization; AcapellaContainer, AcapellaScript and AcapellaEngine derive from it and
 * pass its Data pointer to native calls. A container holds named values: setters fill a temporary
 * item and hand it to the container under a name, while getters copy a named value into a
 * temporary item and convert it to a .NET value. AcapellaTasks parses a command string or script
 * file with an engine and runs it against a container of variables, so data goes in through
 * SetScalar or SetArray, scripts act on it, and results come back through the getters. Where a
 * native call's result is checked, ACA_FALSE becomes an AcapellaException.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Xml;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;
using System.Runtime.CompilerServices;

namespace Acapella
{
    // ------------------- AcapellaException ---------------

    public class AcapellaException : Exception
    {
        /// <summary>
        /// Used for errors detected on the managed side, such as type or dimension mismatches,
        /// where no native error text applies.
        /// </summary>
        public AcapellaException (string message) 
            : base (message)
        {
        }
        /// <summary>
        /// Takes its message from the wrapper's last-error text, so it must be constructed right
        /// after the failing native call, before another call can change that text.
        /// </summary>
        public AcapellaException () 
            : base (AcapellaWrapper.GetLastError ())
        {
            GC.KeepAlive (this);
        }
    }

    // ------------------- AcapellaItem ---------------

    public unsafe class AcapellaItem : IDisposable
    {
        /// <summary>
        /// Tracks whether AcaInitItem has run, so that AcaReleaseItem is only called on an item
        /// that was initialized.
        /// </summary>
        private bool m_initialized;
        /// <summary>
        /// Native storage owned by this object; it is null once released.
        /// </summary>
        private aca_item_tag* m_acaItemPtr;

        /// <summary>
        /// Allocates the native item storage and initializes an empty item in it.
        /// </summary>
        public AcapellaItem ()
        {
            // Storage is sized from the native struct and must later be returned through
            // AcapellaWrapper.delete, which ReleaseAcaItem does.
            m_acaItemPtr = (aca_item_tag*)AcapellaWrapper.@new ((uint)sizeof (aca_item_tag));
            AcapellaWrapper.AcaInitItem (m_acaItemPtr);
            m_initialized = true;
            // Keeps this object reachable until the native calls above have returned, so the
            // finalizer cannot free the storage while it is still in use; the other methods that
            // end with GC.KeepAlive do this for the same reason.
            GC.KeepAlive (this);
        }

        /// <summary>
        /// Frees native storage when Dispose was never called.
        /// </summary>
        ~AcapellaItem ()
        {
            Dispose (false);
        }

        /// <summary>
        /// Can be called repeatedly: after the first call the flag is false and the pointer is
        /// null, so later calls do nothing. This matters because a finalizer can still run after an
        /// explicit Dispose(true) that skipped GC.SuppressFinalize, as in AcapellaContainer's
        /// constructor.
        /// </summary>
        private void ReleaseAcaItem ()
        {
            // The item is released before its storage is deleted, because releasing reads that
            // storage.
            if (m_initialized)
            {
                AcapellaWrapper.AcaReleaseItem (m_acaItemPtr);
            }
            m_initialized = false;
            if (m_acaItemPtr != null)
            {
                AcapellaWrapper.delete (m_acaItemPtr);
            }
            m_acaItemPtr = null;
            GC.KeepAlive (this);
        }

        private void DisposeAcaItem ()
        {
            ReleaseAcaItem ();
        }

        /// <summary>
        /// Raw pointer handed to native calls; it is null after disposal, and it is only valid
        /// while this object is alive.
        /// </summary>
        public aca_item_tag* Data { get { return m_acaItemPtr; } }

        [HandleProcessCorruptedStateExceptions]
        protected virtual unsafe void Dispose ([MarshalAs (UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                DisposeAcaItem ();
            }
            else
            {
                ReleaseAcaItem ();
            }
        }

        public void Dispose ()
        {
            Dispose (true);
            GC.SuppressFinalize (this);
        }
    }

    // ------------------- AcapellaList ---------------

    public unsafe class AcapellaList : IDisposable
    {
        private aca_item_tag* m_acaItemPtr;

        /// <summary>
        /// Virtual so that a derived type can supply its own native list item.
        /// </summary>
        public virtual aca_item_tag* Data { get { return m_acaItemPtr; } }

        /// <summary>
        /// Write-only: it stores value at position idx of the native list and throws if the native
        /// call reports failure.
        /// </summary>
        public AcapellaItem this [int idx] {
            set {
                if (AcapellaWrapper.AcaSetListElem (Data, idx, aca_bool_t_tag.ACA_FALSE, value.Data) == aca_bool_t_tag.ACA_FALSE)
                {
                    throw new AcapellaException ();
                }
                GC.KeepAlive (this);
            }
        }


        /// <summary>
        /// Deletes the storage without calling AcaReleaseItem. Because the class has no finalizer,
        /// this runs only on an explicit Dispose.
        /// </summary>
        private void ClearAcaItemData ()
        {
            if (m_acaItemPtr != null)
            {
                AcapellaWrapper.delete (m_acaItemPtr);
            }
            m_acaItemPtr = null;
            GC.KeepAlive (this);
        }

        protected virtual void Dispose ([MarshalAs (UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                ClearAcaItemData ();
            }
        }

        public void Dispose ()
        {
            Dispose (true);
            GC.SuppressFinalize (this);
        }

    }
    
    // ------------------- AcapellaContainer ---------------

    public class AcapellaContainer : AcapellaItem
    {
        /// <summary>
        /// The base constructor has already allocated and initialized the item before this turns it
        /// into a container.
        /// </summary>
        public unsafe AcapellaContainer ()
        {
            bool exceptional = true;

            try
            {
                // If this fails, the object never reaches the caller, so the finally block below
                // must free the native item itself.
                if (AcapellaWrapper.AcaSetContainer (Data) == aca_bool_t_tag.ACA_FALSE)
                {
                    throw new AcapellaException ();
                }
                GC.KeepAlive (this);
                exceptional = false;
            }
            finally
            {
                // free everything if an exception has been thrown
                if (exceptional)
                {
                    // Releases the native item at once; the finalizer that runs later finds
                    // nothing left to free.
                    base.Dispose (true);
                }                 
            }
        }

     
        /// <summary>
        /// Builds an XmlWriter over the given StringBuilder that indents with one space per level
        /// and writes no XML declaration.
        /// </summary>
        public static XmlWriter MakeAcapellaXmlWriter(StringBuilder builder) {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.IndentChars = " ";
            settings.OmitXmlDeclaration = true;
            settings.Encoding = new UTF8Encoding();
            return XmlWriter.Create(builder, settings);
        }

        /// <summary>
        /// Maps a native element type to the .NET TypeCode that the getters produce; any type not
        /// listed throws.
        /// </summary>
        private unsafe TypeCode GetExpectedType (aca_elemtype_t_tag arrayElementType)
        {
            switch (arrayElementType)
            {
                case aca_elemtype_t_tag.ACA_TYPE_INT32:
                    return TypeCode.Int32;
                case aca_elemtype_t_tag.ACA_TYPE_UINT32:
                    return TypeCode.UInt32;
                case aca_elemtype_t_tag.ACA_TYPE_INT16:
                    return TypeCode.Int16;
                case aca_elemtype_t_tag.ACA_TYPE_UINT16:
                    return TypeCode.UInt16;
                case aca_elemtype_t_tag.ACA_TYPE_CHAR:
                    // Char elements have no .NET mapping here, so they fall through to the
                    // exception, just like unknown types.
                    break;
                case aca_elemtype_t_tag.ACA_TYPE_UCHAR:
                    return TypeCode.Byte;
                case aca_elemtype_t_tag.ACA_TYPE_FLOAT32:
                    return TypeCode.Single;
                case aca_elemtype_t_tag.ACA_TYPE_FLOAT64:
                   return TypeCode.Double;
            }
            throw new AcapellaException ("Unrecognized data type.");
        }

        /// <summary>
        /// The native element type for a .NET TypeCode, the reverse of GetExpectedType.
        /// </summary>
        private static aca_elemtype_t_tag GetElementType (TypeCode typeCode)
        {
            // Only the seven numeric types listed are accepted; Boolean, String, SByte, Int64 and
            // every other code throw, so callers must convert those first.
            switch (typeCode)
            {
                case TypeCode.Int32:
                    return aca_elemtype_t_tag.ACA_TYPE_INT32;
                case TypeCode.UInt32:
                    return aca_elemtype_t_tag.ACA_TYPE_UINT32;
                case TypeCode.Int16:
                    return aca_elemtype_t_tag.ACA_TYPE_INT16;
                case TypeCode.UInt16:
                    return aca_elemtype_t_tag.ACA_TYPE_UINT16;
                case TypeCode.Byte:
                    return aca_elemtype_t_tag.ACA_TYPE_UCHAR;
                case TypeCode.Single:
                    return aca_elemtype_t_tag.ACA_TYPE_FLOAT32;
                case TypeCode.Double:
                    return aca_elemtype_t_tag.ACA_TYPE_FLOAT64;
            }
            throw new AcapellaException ("Unrecognized data type.");
        }

        /// <summary>
        /// Moves item into this container under name, replacing any earlier value of that name.
        /// </summary>
        private unsafe void SetItem (AcapellaItem item, string name)
        {
            sbyte* lpsz = null;
            try
            {
                // The native string is freed in the finally block even when the container call
                // throws.
                lpsz = ManagedUtilities.AcapellaString (name);
                if (AcapellaWrapper.AcaSetContainerElem (Data, lpsz, aca_bool_t_tag.ACA_TRUE, item.Data) == aca_bool_t_tag.ACA_FALSE)
                {
                    throw new AcapellaException ();
                }
            }
            finally
            {
                if (lpsz != null)
                {
                    ManagedUtilities.FreeAcapellaString (lpsz);
                }
            }
            GC.KeepAlive (this);
        }

        /// <summary>
        /// A copy of the value under name; the caller disposes it.
        /// </summary>
        private unsafe AcapellaItem GetItem (string name)
        {
            // The item is allocated before the lookup, so if the name is missing or the call
            // fails, the finally block disposes it before the exception reaches the caller.
            AcapellaItem item = new AcapellaItem ();
            sbyte* lpsz = null;
            bool exceptional = true;
            try
            {
                lpsz = ManagedUtilities.AcapellaString (name);
                if (AcapellaWrapper.AcaGetContainerElem (Data, lpsz, item.Data) == aca_bool_t_tag.ACA_FALSE)
                {
                    throw new AcapellaException ();
                }
                exceptional = false;
            }
            finally
            {
                if (lpsz != null)
                {
                    ManagedUtilities.FreeAcapellaString (lpsz);
                }
                if (exceptional)
                {
                    item.Dispose ();
                }
            }
            GC.KeepAlive (this);
            return item;
        }

        /// <summary>
        /// Sets a number, a bool (stored as a 32-bit integer, 1 or 0) or a string under name.
        /// </summary>
        public unsafe void SetScalar<T> (T value, string name)
        {
            using (AcapellaItem item = new AcapellaItem ())
            {
                object boxed = value;
                // The TypeCode comes from the static type T, not from the runtime value, so T =
                // object throws even when the value is an int.
                TypeCode typeCode = Type.GetTypeCode (typeof (T));
                if (typeCode == TypeCode.String)
                {
                    sbyte* text = ManagedUtilities.AcapellaString ((string)boxed);
                    try
                    {
                        if (AcapellaWrapper.AcaSetString (item.Data, text) == aca_bool_t_tag.ACA_FALSE)
                        {
                            throw new AcapellaException ();
                        }
                    }
                    finally
                    {
                        ManagedUtilities.FreeAcapellaString (text);
                    }
                }
                else
                {
                    // An 8-byte buffer is large enough for a double, the widest type supported,
                    // and zeroing it leaves the bytes a narrower value does not write at zero; for
                    // example a short 5 occupies only the first two bytes.
                    long buffer = 0;
                    byte* p = (byte*)&buffer;
                    aca_elemtype_t_tag elementType;
                    if (typeCode == TypeCode.Boolean)
                    {
                        *(int*)p = (bool)boxed ? 1 : 0;
                        elementType = aca_elemtype_t_tag.ACA_TYPE_INT32;
                    }
                    else
                    {
                        // For an unsupported type this throws before any byte is written or any
                        // native call is made.
                        elementType = GetElementType (typeCode);
                        switch (typeCode)
                        {
                            case TypeCode.Int32: *(int*)p = (int)boxed; break;
                            case TypeCode.UInt32: *(uint*)p = (uint)boxed; break;
                            case TypeCode.Int16: *(short*)p = (short)boxed; break;
                            case TypeCode.UInt16: *(ushort*)p = (ushort)boxed; break;
                            case TypeCode.Byte: *p = (byte)boxed; break;
                            case TypeCode.Single: *(float*)p = (float)boxed; break;
                            case TypeCode.Double: *(double*)p = (double)boxed; break;
                        }
                    }
                    if (AcapellaWrapper.AcaSetScalar (item.Data, elementType, p) == aca_bool_t_tag.ACA_FALSE)
                    {
                        throw new AcapellaException ();
                    }
                }
                // The item is stored only after it has been filled successfully; the using block
                // then disposes the temporary wrapper.
                SetItem (item, name);
            }
        }

        /// <summary>
        /// Shared by both public overloads: dims holds ndims lengths and the array's memory is
        /// passed as the element data.
        /// </summary>
        private unsafe void SetArray (Array array, TypeCode typeCode, int ndims, int* dims, string name)
        {
            aca_elemtype_t_tag elementType = GetElementType (typeCode);
            using (AcapellaItem item = new AcapellaItem ())
            {
                // Pinning keeps the garbage collector from moving the array while the native side
                // reads from its address; the pin is released before SetItem, which does not need
                // the managed array.
                GCHandle pin = GCHandle.Alloc (array, GCHandleType.Pinned);
                try
                {
                    if (AcapellaWrapper.AcaSetArray (item.Data, elementType, ndims, dims, (void*)pin.AddrOfPinnedObject ()) == aca_bool_t_tag.ACA_FALSE)
                    {
                        throw new AcapellaException ();
                    }
                }
                finally
                {
                    pin.Free ();
                }
                SetItem (item, name);
            }
        }

        /// <summary>
        /// Sets a copy of a 2-D array under name; its dimensions are (GetLength(0), GetLength(1)).
        /// </summary>
        public unsafe void SetArray<T> (T [,] array, string name)
        {
            int* dims = stackalloc int [2];
            // .NET stores 2-D arrays row by row, so a float[3,4] gives dims {3, 4} and twelve
            // elements in row order.
            dims [0] = array.GetLength (0);
            dims [1] = array.GetLength (1);
            SetArray (array, Type.GetTypeCode (typeof (T)), 2, dims, name);
        }

        public unsafe void SetArray<T> (T [] array, string name)
        {
            // A 1-D array passes a single dimension through the address of this local variable.
            int dims = array.Length;
            SetArray (array, Type.GetTypeCode (typeof (T)), 1, &dims, name);
        }

        /// <summary>
        /// A copy of the 2-D array under name; T must match the array's element type.
        /// </summary>
        public unsafe T [,] GetArray<T> (string name)
        {
            using (AcapellaItem item = GetItem (name))
            {
                aca_elemtype_t_tag elementType;
                int ndims;
                // Room for two dimensions, passed to the native call as its capacity together with
                // the dims pointer.
                int* dims = stackalloc int [2];
                void* data;
                if (AcapellaWrapper.AcaGetArray (item.Data, &elementType, &ndims, dims, 2, &data) == aca_bool_t_tag.ACA_FALSE)
                {
                    throw new AcapellaException ();
                }
                // The element type is checked before the rank, so a 1-D array of the wrong type
                // reports a type mismatch.
                if (GetExpectedType (elementType) != Type.GetTypeCode (typeof (T)))
                {
                    throw new AcapellaException ("The array's element type does not match the requested type.");
                }
                if (ndims != 2)
                {
                    throw new AcapellaException ("The array is not two-dimensional.");
                }
                T [,] result = new T [dims [0], dims [1]];
                // The byte count comes from the new array, for example double[3,4] gives 12 × 8 =
                // 96 bytes, and it is the length copied from the native data.
                long bytes = Buffer.ByteLength (result);
                GCHandle pin = GCHandle.Alloc (result, GCHandleType.Pinned);
                try
                {
                    // The copy runs inside the using block, before the item that data was read
                    // from is disposed.
                    Buffer.MemoryCopy (data, (void*)pin.AddrOfPinnedObject (), bytes, bytes);
                }
                finally
                {
                    pin.Free ();
                }
                return result;
            }
        }

        /// <summary>
        /// The number under name, boxed as its own .NET type.
        /// </summary>
        private unsafe object GetScalar (string name)
        {
            using (AcapellaItem item = GetItem (name))
            {
                aca_elemtype_t_tag elementType;
                // Zeroed 8-byte buffer for the same reason as in SetScalar; each case below reads
                // only as many bytes as its type uses.
                long buffer = 0;
                byte* p = (byte*)&buffer;
                if (AcapellaWrapper.AcaGetScalar (item.Data, &elementType, p) == aca_bool_t_tag.ACA_FALSE)
                {
                    throw new AcapellaException ();
                }
                // GetExpectedType throws for char and unknown types, so the default case is
                // reached only for doubles.
                switch (GetExpectedType (elementType))
                {
                    case TypeCode.Int32: return *(int*)p;
                    case TypeCode.UInt32: return *(uint*)p;
                    case TypeCode.Int16: return *(short*)p;
                    case TypeCode.UInt16: return *(ushort*)p;
                    case TypeCode.Byte: return *p;
                    case TypeCode.Single: return *(float*)p;
                    default: return *(double*)p;
                }
            }
        }

        public double GetDouble (string name)
        {
            // Every supported type widens to double, so an int 7 comes back as 7.0.
            return Convert.ToDouble (GetScalar (name));
        }

        public int GetInt (string name)
        {
            // Convert.ToInt32 rounds doubles to the nearest even integer, so 2.5 gives 2 and 3.5
            // gives 4, and it throws OverflowException for values outside the int range, such as a
            // uint above int.MaxValue.
            return Convert.ToInt32 (GetScalar (name));
        }

        /// <summary>
        /// True for any non-zero number.
        /// </summary>
        [return: MarshalAs (UnmanagedType.U1)]
        public bool GetBoolean (string name)
        {
            // A value stored with SetScalar(true, name) comes back as the integer 1 and converts
            // to true.
            return Convert.ToBoolean (GetScalar (name));
        }

        public unsafe string GetString (string name)
        {
            using (AcapellaItem item = GetItem (name))
            {
                sbyte* text;
                if (AcapellaWrapper.AcaGetString (item.Data, &text) == aca_bool_t_tag.ACA_FALSE)
                {
                    throw new AcapellaException ();
                }
                // Counts bytes up to the terminating zero, so the length is in UTF-8 bytes rather
                // than characters: "é" is 2 bytes but gives a one-character string.
                int length = 0;
                while (text [length] != 0)
                {
                    ++length;
                }
                // The text is decoded inside the using block, while the item that owns it is still
                // alive.
                return new string (text, 0, length, Encoding.UTF8);
            }
        }
   
    }
    
    // ------------------- AcapellaScript ---------------

    public class AcapellaScript : AcapellaItem
    {
        /// <summary>
        /// Adds nothing to AcapellaItem; it is a native item that ParseScript and ParseCommands
        /// fill and RunScript executes.
        /// </summary>
        public AcapellaScript () { }
    }

    // ------------------- AcapellaEngine ---------------

    public class AcapellaEngine : AcapellaItem
    {
        /// <summary>
        /// Always true for this implementation.
        /// </summary>
        public static bool IsReal
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Executes script with variables as the variable container; both must be live, undisposed
        /// objects.
        /// </summary>
        public unsafe void RunScript (AcapellaScript script, AcapellaContainer variables)
        {
            if (AcapellaWrapper.AcaRunScript (Data, script.Data, variables.Data) == aca_bool_t_tag.ACA_FALSE)
            {
                throw new AcapellaException ();
            }
            GC.KeepAlive (this);
        }

        /// <summary>
        /// Parses the script file at path into script.
        /// </summary>
        public unsafe void ParseScript (AcapellaScript script, string path)
        {
            sbyte* lpsz = null;
            try
            {
                lpsz = ManagedUtilities.AcapellaString (path);
                if (AcapellaWrapper.AcaParseScript (Data, script.Data, lpsz) == aca_bool_t_tag.ACA_FALSE)
                {
                    throw new AcapellaException ();
                }
            }
            finally
            {
                if (lpsz != null)
                {
                    ManagedUtilities.FreeAcapellaString (lpsz);
                }
            }
            GC.KeepAlive (this);
        }

        /// <summary>
        /// Parses script text (commands) into script.
        /// </summary>
        public unsafe void ParseCommands (AcapellaScript script, string commands)
        {
            sbyte* lpsz = null;
            try
            {
                lpsz = ManagedUtilities.AcapellaString (commands);
                if (AcapellaWrapper.AcaParseCommands (Data, script.Data, lpsz) == aca_bool_t_tag.ACA_FALSE)
                {
                    throw new AcapellaException ();
                }
            }
            finally
            {
                if (lpsz != null)
                {
                    ManagedUtilities.FreeAcapellaString (lpsz);
                }
            }
            GC.KeepAlive (this);
        }
    
    }

    // ------------------- AcapellaTasks ---------------

    public class AcapellaTasks
    {
        /// <summary>
        /// Private so that the class is only used through its static methods.
        /// </summary>
        private AcapellaTasks () { }

        /// <summary>
        /// Parses commandString into a temporary script and runs it against vars, so names assigned
        /// by the command can then be read back with the container getters.
        /// </summary>
        public static void RunCommand (AcapellaEngine engine, AcapellaContainer vars, string commandString)
        {
            AcapellaScript script = null;
            try
            {
                script = new AcapellaScript ();
                engine.ParseCommands (script, commandString);
                engine.RunScript (script, vars);
            }
            finally
            {
                // The null check covers a failure in the AcapellaScript constructor; otherwise the
                // script is disposed whether parsing or running succeeded or threw.
                if (script != null)
                {
                    ((IDisposable)script).Dispose ();
                }
            }
        }

        /// <summary>
        /// Same sequence as RunCommand, except that the script is read from a file path.
        /// </summary>
        public static void RunScript (AcapellaEngine engine, AcapellaContainer vars, string pathToScript)
        {            
            AcapellaScript script = null;
            try
            {
                script = new AcapellaScript ();
                engine.ParseScript (script, pathToScript);
                engine.RunScript (script, vars);
            }
            finally
            {
                if (script != null)
                {
                    ((IDisposable)script).Dispose ();
                }
            }
        }

        public static unsafe void PushImages<T> (AcapellaEngine engine, AcapellaContainer vars, List<T [,]> images, string name)
        {
            // images is an array of images.
            // Each image is a two-dimensional array of type <T>. 
            sbyte* lpsz = null;

            try
            {
                lpsz = ManagedUtilities.AcapellaString (name);
                // Starts with an empty vector, so with an empty list the result is an empty vector
                // named name.
                RunCommand (engine, vars, string.Format ("{0}=vec();", name));
                
                for (int count = 0; count != images.Count; ++count)
                {
                    // For name "img" and two images this stores img0 and img1 and runs "push(img,
                    // img0);" and "push(img, img1);". These temporary variables remain in vars
                    // afterwards.
                    string tempname = string.Format("{0}{1}", name, count);
                    // Each image is copied into native memory; T must be one of the numeric types
                    // GetElementType accepts.
                    vars.SetArray (images [count], tempname);
                    RunCommand (engine, vars, string.Format ("push({0}, {1});", name, tempname));
                }
            }
            finally
            {
                if (lpsz != null)
                {
                    ManagedUtilities.FreeAcapellaString (lpsz);
                }
            }
        }

        public static void TagVector (AcapellaEngine engine, AcapellaContainer vars, string vectorName,
                              string tagName, List<string> tagValues)
        {
            // Apply tags to a vector
            

            string arrayLengthVarName = "arrayLength";
            // Writes the vector length into vars under the fixed name arrayLength, replacing any
            // variable of that name.
            RunCommand (engine, vars,
                        string.Format ("{0} = {1}.@length;",
                                       arrayLengthVarName, vectorName));

            // A mismatch throws before any element is tagged, so the vector is left unchanged.
            if (vars.GetInt (arrayLengthVarName) != tagValues.Count)
            {
                throw new AcapellaException (
                    "The number of tags does not match the vector size.");
            }

            // apply tags to each vector element...
            for (int count = 0; count < tagValues.Count; ++count)
            {
                string itemName = string.Format ("{0}[{1}]", vectorName, count);
                string tagValue = tagValues [count];
                RunCommand (engine, vars,
                            string.Format ("{0}.@sticky.{1}=\"{2}\"",
                                           itemName, tagName, tagValue));
            }
        }

        /// <summary>
        /// Runs a single sticky-tag assignment on itemName with the value placed verbatim between
        /// double quotes.
        /// </summary>
        public static void TagItem (AcapellaEngine engine, AcapellaContainer vars, string itemName,
                             string tagName, string tagValue)
        {
            // Apply a tag to an item
            RunCommand (engine, vars,
                        string.Format ("{0}.@sticky.{1}=\"{2}\"",
                                       itemName, tagName, tagValue));
        }
    }
}
