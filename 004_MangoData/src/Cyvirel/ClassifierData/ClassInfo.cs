/*
 * Holds one classifier class as a name, a color and a Guid. Every change goes through validating
 * setters, which raise a change event only when the value really differs. The class can be saved
 * to XML elements and read back with FromXmlElement, or written through a Serializer under a
 * version number. The private constructor lets Deserialize fill in the fields afterwards.
 */
using System;
using System.Drawing;
using System.Xml;
using System.Linq;
using Mango.Serialization;
using FenteRia;

namespace Cyvirel.ClassifierData
{
    public class ClassInfo : IMangoSerializable
    {
        /// <summary>
        /// Subscribers receive the instance that changed and the kind of change.
        /// </summary>
        public delegate void ClassInfoChangeHandler(ClassInfo info, EventType et);

        /// <summary>
        /// Of these kinds, this class raises only et_Changed, et_ColorChanged and et_Removed
        /// itself.
        /// </summary>
        public enum EventType
        {
            et_Added,
            et_Removed,
            et_Changed,
            et_ColorChanged,
            et_Selected,
            et_Resegment,
            et_DisableButton,
            et_ResegmentAll
        };

        //  Constructors

        public ClassInfo(string className, Color classColor)
        {
            // Both checks run before any field is set, so bad input throws before anything is
            // stored. The constructor raises no event.
            CheckClassName(className);
            CheckClassColor(classColor);

            this.m_Name = className;
            this.m_Color = classColor;
        }

        // this construction is used in de-serialization, to create an object when we don't
        // know the class name and color -- after serialization the values of these properties
        // will be set when the object is de-serialized
        private ClassInfo() { }

        // Static Fields/Constants

        internal static readonly string EraseClassName = d.ju(-1230558495);

        /// <summary>
        /// Writes the name, color and id as three sibling elements into an element the caller has
        /// already opened. FromXmlElement reads them back by the same element names.
        /// </summary>
        public void AppendXml(XmlWriter writer)
        {
            // Write properties

            writer.WriteElementString(d.ju(-1230558475), this.Name);

            Color c = this.Color;

            // The color is written as A, R, G and B in that order, because FromXmlElement splits
            // it on commas and passes the four parts to Color.FromArgb.
            writer.WriteElementString(
                d.ju(-1230558472),
                string.Format(
                    d.ju(-1230558708), 
                    c.A, c.R, c.G, c.B));

            writer.WriteElementString(
                d.ju(-1230558694),
                this.Id.ToString());
        }

        /// <summary>
        /// A missing child element makes its indexer return null, which throws here. A color with
        /// fewer than four parts or a non-numeric part also throws.
        /// </summary>
        public static ClassInfo FromXmlElement(XmlElement itemElement)
        {
            string name = itemElement[d.ju(-1230558475)].InnerText;

            var colors = itemElement[d.ju(-1230558472)].InnerText.Split(',').Select(a => int.Parse(a)).ToList();
            Color newColor = Color.FromArgb(colors[0], colors[1], colors[2], colors[3]);

            // a color that has a name is replaced by its named color
            string colorName = ColorUtils.GetColorName(newColor);
            // Color equality in System.Drawing also compares whether a color is named, so
            // FromArgb(255,255,0,0) is not equal to Color.Red. Restoring the named form keeps
            // color comparisons against named colors working.
            if (!string.IsNullOrEmpty(colorName))
                newColor = Color.FromName(colorName);

            ClassInfo ci = new ClassInfo(name, newColor);

            string guid = itemElement[d.ju(-1230558694)].InnerText;
            // Replaces the Guid the field initializer generated, so the class keeps its saved
            // identity.
            ci.m_Id = Guid.Parse(guid);

            return ci;
        }

        // Properties

        public string Name
        {
            get { return this.m_Name; }
            set
            {
                CheckClassName(value);

                // Assigning the current name raises no event.
                if (value != this.m_Name)
                {
                    this.m_Name = value;
                    SendClassInfoChange(EventType.et_Changed);
                }
            }
        }

        public Color Color
        {
            get { return this.m_Color; }
            set
            {
                // Color.Empty is rejected here and in the constructor.
                CheckClassColor(value);

                if (this.m_Color != value)
                {
                    this.m_Color = value;
                    SendClassInfoChange(EventType.et_ColorChanged);
                }
            }
        }

        public Guid Id
        {
            get { return this.m_Id; }
        }

        // Methods

        public ClassInfo DeepCopy()
        {
            // MemberwiseClone copies field values, so the copy has the same Id and the same event
            // subscribers as the source.
            return (ClassInfo)MemberwiseClone();
        }

        public static ClassInfo CreateEraseClassInfo()
        {
            return new ClassInfo(EraseClassName, Color.Gray);
        }

        public bool IsEraseClass
        {
            get
            {
                // Both parts must match. A class with the erase name but a different color does
                // not count as the erase class.
                if (this.Name.Equals(EraseClassName) &&
                    (this.Color == ClassColors.EraseColor))
                {
                    return true;
                }
                return false;
            }
        }
        public override string ToString()
        {
            return d.ju(-1230558685) + this.Name;
        }

        // Private Methods

        private void CheckClassName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw (new ArgumentException(d.ju(-1230558659), d.ju(-1230558632)));
            }
        }

        private void CheckClassColor(Color color)
        {
            if (color == Color.Empty)
            {
                throw (new ArgumentException(d.ju(-1230558621), d.ju(-1230558323)));
            }
        }

        // Fields

        public event ClassInfoChangeHandler m_ClassInfoChangeEvent;

        private string m_Name;   // material name for member m_Name.
        private Color m_Color;    // material color for member m_Color.
        /// <summary>
        /// Each new instance starts with a fresh Guid. Deserialize and FromXmlElement overwrite it.
        /// </summary>
        private Guid m_Id = Guid.NewGuid();

        // Private Methods

        private void SendClassInfoChange(EventType et)
        {
            if (this.m_ClassInfoChangeEvent != null) this.m_ClassInfoChangeEvent(this, et);
        }

        /// <summary>
        /// Only raises et_Removed. A ClassInfoList subscribed to this object reacts by dropping the
        /// item from its list.
        /// </summary>
        public void Remove()
        {
            if (this.m_ClassInfoChangeEvent != null) this.m_ClassInfoChangeEvent(this, EventType.et_Removed);
        }

        /// <summary>
        /// Serialize the object using the provided serializer
        /// </summary>
        /// <param name="ser">the serializer that contains location, data and format information</param>
        public virtual void Serialize(Serializer ser)
        {
            // The version is written first because Deserialize reads it before any other value.
            ser.Serialize(1, d.ju(-1230558320));
            ser.Serialize(this.m_Color, d.ju(-1230558472));
            ser.Serialize(this.m_Id, d.ju(-1230558312));
            ser.Serialize(this.m_Name, d.ju(-1230558475));
        }

        /// <summary>
        /// De-serialize an object using the provided serializer
        /// </summary>
        /// <param name="ser">the serializer that contains location, data and format information</param>
        public virtual void Deserialize(Serializer ser)
        {
            // Only version 1 is accepted. Fields are assigned directly, skipping the setters, so
            // no validation or events happen while loading.
            int version = ser.Deserialize<int>(d.ju(-1230558320));
            if (version == 1)
            {
                this.m_Color = ser.Deserialize<Color>(d.ju(-1230558472));
                this.m_Id = ser.Deserialize<Guid>(d.ju(-1230558312));
                this.m_Name = ser.Deserialize<string>(d.ju(-1230558475));
            }
            else
                throw new ArgumentOutOfRangeException(d.ju(-1230558303), string.Format(d.ju(-1230558281), version));
        }

    }

}
