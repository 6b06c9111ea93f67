using System;
using System.Text;
using System.Xml;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using Mango.Serialization;
using System.Drawing;

namespace Cyvirel.ClassifierData
{
    public class ClassInfoList: IMangoSerializable, IEnumerable<ClassInfo>
    {
        //construction
        public ClassInfoList()
        {
        }

        //deep copy is needed for view setting
        public ClassInfoList(ClassInfoList classes)
        {
            // Each class is copied, so renaming or recolouring a copy does not touch the source
            // list.
            foreach (var cl in classes)
                this.Add(cl.DeepCopy());
        }

        public ClassInfo this[int index]
        {
            get
            {
                return m_Classes[index];
            }
        }

        public int Count
        {
            get
            {
                return m_Classes.Count;
            }
        }

        public event ClassInfo.ClassInfoChangeHandler m_classInfoChangeEvent;

        public void Add(ClassInfo info)
        {
            // A null entry is still stored but gets no handler and raises no et_Added.
            m_Classes.Add(info);
            if (info != null)
            {
                // The list subscribes before et_Added is sent, so listeners already see the class
                // wired up.
                info.m_ClassInfoChangeEvent += new ClassInfo.ClassInfoChangeHandler(InfoChange);

                // call after we added the object and attached it
                SendClassInfoChange(info, ClassInfo.EventType.et_Added);
            }
        }

        public bool Remove(ClassInfo info)
        {
            if (info != null)
                info.m_ClassInfoChangeEvent -= new ClassInfo.ClassInfoChangeHandler(InfoChange);
            
            return m_Classes.Remove(info);
        }

        public int IndexOf(Guid guid)
        {
            // Returns -1 when no class has this id.
            return m_Classes.FindIndex(a=> a.Id == guid);
        }

        public string ToXML()
        {
            StringBuilder sb = new StringBuilder();

            XmlWriterSettings settings = new XmlWriterSettings { Indent = true, IndentChars = d.ju(-1230558233), 
                OmitXmlDeclaration=false, Encoding=new System.Text.UTF8Encoding() };
            using (XmlWriter writer = XmlWriter.Create(sb, settings))
            {
                writer.WriteStartElement(d.ju(-1230558225));
                writer.WriteElementString(d.ju(-1230558303), d.ju(-1230558460));

                // The erase class is never written, so a list read back from this XML holds no
                // erase class.
                foreach (ClassInfo ci in this.Where(a => !a.IsEraseClass))
                {
                    writer.WriteStartElement(d.ju(-1230558452));
                    ci.AppendXml(writer);
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
            }

            return sb.ToString();
        }

        public static ClassInfoList FromXml(string xmlDescrip)
        {
            XmlDocument doc = new XmlDocument();
            // A null resolver keeps the document from loading external entities or DTDs.
            doc.XmlResolver = null;
            doc.LoadXml(xmlDescrip);
            XmlElement element = doc[d.ju(-1230558225)];

            // The version is read only when present, else it is 0; it is not used further here.
            int version = element.HasAttribute(d.ju(-1230558303)) ? int.Parse(element[d.ju(-1230558303)].InnerText) : 0;

            ClassInfoList result = new ClassInfoList();

            // Every item becomes a new class and raises et_Added on the result list.
            foreach (XmlElement itemElement in element.GetElementsByTagName(d.ju(-1230558452)))
                result.Add(ClassInfo.FromXmlElement(itemElement));

            return result;
        }

        public void SendSelection(ClassInfo info)
        {
            SendClassInfoChange(info, ClassInfo.EventType.et_Selected);
        }

        public void SendResegmentAll()
        {
            SendClassInfoChange(null, ClassInfo.EventType.et_ResegmentAll);
        }

        // Private Methods
        void InfoChange(ClassInfo info, ClassInfo.EventType et)
        {
            // On et_Removed the list drops the class and detaches before passing the event on, so
            // listeners no longer find it in the list.
            if (et == ClassInfo.EventType.et_Removed)
            {
                Remove(info);
                if (info != null)
                    info.m_ClassInfoChangeEvent -= new ClassInfo.ClassInfoChangeHandler(InfoChange);
            }
            SendClassInfoChange(info, et);
        }

        void SendClassInfoChange(ClassInfo info, ClassInfo.EventType et)
        {
            if (this.m_classInfoChangeEvent != null) this.m_classInfoChangeEvent(info, et);
        }

        /// <summary>
        /// Creates a new valid class.
        /// </summary>
        /// <returns>The new class.</returns>
        public ClassInfo NewClassInfo()
        {
            string name = GetNewName();
            Color color = GetNewColor();
            return new ClassInfo(
                name, color
            );
        }

        // Private Methods

        /// <summary>
        /// Gets an unused name for a new class.
        /// </summary>
        /// <returns>The new name.</returns>
        private string GetNewName()
        {
            int i = 1;
            string name;
            do
            {
                // Counts up from 1 until the formatted name is unused; duplicate names already in
                // the list are simply skipped past.
                name = string.Format(d.ju(-1230558448), i++);
            }
            while (m_Classes.Find(a => a.Name == name) != null);

            return name;
        }

        /// <summary>
        /// Gets an unused color from the available class colors.
        /// </summary>
        /// <returns>The new color.</returns>
        private Color GetNewColor()
        {
            foreach (ClassColors.ColorInfo ci in ClassColors.Colors)
            {
                // Takes the first palette colour that no class uses and that is not the erase
                // colour.
                if (!(m_Classes.Find(a => a.Color == ci.Color) != null || ci.Color == ClassColors.EraseColor))
                    // No class uses this color yet so this one is free
                    return ci.Color;
            }
            return GetRandomColor();            
        }
        
        /// <summary>
        /// Gets a random color from the set of all known colors.
        /// </summary>
        /// <returns>A random color.</returns>
        private Color GetRandomColor()
        {
            // The fixed seed makes the sequence of tried colours the same on every call.
            Random rand=new Random(2012);
            KnownColor[] names = (KnownColor[])Enum.GetValues(typeof(KnownColor));
            //no need to have the first few transparent colors
            int initial_inedx=27;
            // try at most as many times as there are colors;
            // this avoids an infinite loop if there are too many classes
            // and no color can be used
            for (int i=0; i <= names.Length; ++i)
            {
                int indx=rand.Next(initial_inedx, names.Length);
                Color random_color=Color.FromKnownColor(names[indx]);
                // A candidate must be unused by any class, absent from the palette and not a
                // special colour.
                if (m_Classes.Find(a => a.Color == random_color) == null && ClassColors.Colors.Find(a => a.Color == random_color) == null && !ClassColors.SpecialColors.Contains(random_color) )
                {
                    // adding, so that we can create more random ones
                    ClassColors.Colors.Add(new ClassColors.ColorInfo (random_color.Name, random_color));
                    return random_color;
                }
            }
            // Return the first one if nothing else is available.
            // This result is not totally correct since it will
            // point to the same Color object as the first class,
            // but we'll just accept this and use it anyway.
            return ClassColors.Colors[0].Color;
        }

        //  Serialization

        public virtual void Serialize(Serializer ser)
        {
            ser.Serialize(1, d.ju(-1230558320));
            ser.Serialize(this.m_Classes, d.ju(-1230558430));
        }

        public virtual void Deserialize(Serializer ser)
        {
            int version = ser.Deserialize<int>(d.ju(-1230558320));
            if (version == 1)
            {
                // The whole list is replaced; previous classes keep any handler they had.
                this.m_Classes= ser.Deserialize<List<ClassInfo>>(d.ju(-1230558430));
            }
            else
                throw new ArgumentOutOfRangeException(d.ju(-1230558303), string.Format(d.ju(-1230558415), version));

            // set the event handler after deserialization to avoid unnecessary calls
            foreach (ClassInfo ci in m_Classes)
                ci.m_ClassInfoChangeEvent += new ClassInfo.ClassInfoChangeHandler(InfoChange);
        }
        
        //IEnumerable implementation
    // Implements IEnumerable<ClassInfo>
        public IEnumerator<ClassInfo> GetEnumerator()
        {
            return m_Classes.GetEnumerator();
        }

        // Implements IEnumerable.GetEnumerator method
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
        
        //fields
        private List<ClassInfo> m_Classes = new List<ClassInfo>();
    }
}
