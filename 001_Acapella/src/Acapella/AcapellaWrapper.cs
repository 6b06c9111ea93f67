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
        public AcapellaException (string message) 
            : base (message)
        {
        }
        /// <summary>
        /// The message comes from the engine's last error, so throw this directly after the native
        /// call that returned ACA_FALSE.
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
        private bool m_initialized;
        private aca_item_tag* m_acaItemPtr;

        /// <summary>
        /// Releases the native contents only while initialized, then deletes the tag storage.
        /// Clearing the flag and the pointer makes later calls do nothing, so Dispose may run more
        /// than once.
        /// </summary>
        private void ReleaseAcaItem ()
        {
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
            // Keeps this object reachable until the native calls above have finished with its
            // pointer.
            GC.KeepAlive (this);
        }

        private void DisposeAcaItem ()
        {
            ReleaseAcaItem ();
        }

        public aca_item_tag* Data { get { return m_acaItemPtr; } }

        /// <summary>
        /// Both branches end in ReleaseAcaItem, so native memory is freed whether or not disposing
        /// is true.
        /// </summary>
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
            // Native memory is already freed here, so the finalizer is not needed.
            GC.SuppressFinalize (this);
        }
    }

    // ------------------- AcapellaList ---------------

    public unsafe class AcapellaList : IDisposable
    {
        private aca_item_tag* m_acaItemPtr;

        public virtual aca_item_tag* Data { get { return m_acaItemPtr; } }

        public AcapellaItem this [int idx] {
            set {
                // On ACA_FALSE the engine's own error text becomes the exception message.
                if (AcapellaWrapper.AcaSetListElem (Data, idx, aca_bool_t_tag.ACA_FALSE, value.Data) == aca_bool_t_tag.ACA_FALSE)
                {
                    throw new AcapellaException ();
                }
                GC.KeepAlive (this);
            }
        }


        private void ClearAcaItemData ()
        {
            if (m_acaItemPtr != null)
            {
                AcapellaWrapper.delete (m_acaItemPtr);
            }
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
        public unsafe AcapellaContainer ()
        {
            bool exceptional = true;

            // If AcaSetContainer fails, the finally block frees the native item before the
            // exception leaves the constructor, because the caller never receives an object to
            // dispose.
            try
            {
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
                    base.Dispose (true);
                }                 
            }
        }

     
        /// <summary>
        /// Output goes into builder, indented by one space per level and without an XML
        /// declaration.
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
        /// Maps a native element type to the matching .NET TypeCode. ACA_TYPE_CHAR has no mapping
        /// and ends in the same exception as an unknown type.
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
   
    }
    
    // ------------------- AcapellaScript ---------------

    public class AcapellaScript : AcapellaItem
    {
        public AcapellaScript () { }
    }

    // ------------------- AcapellaEngine ---------------

    public class AcapellaEngine : AcapellaItem
    {
        public static bool IsReal
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                // Always true for this wrapper.
                return true;
            }
        }

        public unsafe void RunScript (AcapellaScript script, AcapellaContainer variables)
        {
            if (AcapellaWrapper.AcaRunScript (Data, script.Data, variables.Data) == aca_bool_t_tag.ACA_FALSE)
            {
                throw new AcapellaException ();
            }
            GC.KeepAlive (this);
        }
    
    }

    // ------------------- AcapellaTasks ---------------

    public class AcapellaTasks
    {
        private AcapellaTasks () { }

        /// <summary>
        /// Each command gets its own temporary script. It is disposed even if parsing or running
        /// throws, and the null check covers a failing AcapellaScript constructor.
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
                if (script != null)
                {
                    ((IDisposable)script).Dispose ();
                }
            }
        }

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
                // Resets name to an empty vector, so an empty images list leaves an empty vector.
                RunCommand (engine, vars, string.Format ("{0}=vec();", name));
                
                for (int count = 0; count != images.Count; ++count)
                {
                    // For example, with name "imgs" and three images, imgs0, imgs1 and imgs2 are
                    // set in vars and pushed in order. They stay in vars afterwards.
                    string tempname = string.Format("{0}{1}", name, count);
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
            // Writes the vector length into a variable called arrayLength in vars, replacing any
            // earlier value of that name.
            RunCommand (engine, vars,
                        string.Format ("{0} = {1}.@length;",
                                       arrayLengthVarName, vectorName));

            // The check runs before any tag is written, so a count mismatch leaves every element
            // untagged.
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
