/*
 * Converts a compartment choice for cell segmentation to and from a small XML document holding a
 * version and a localized compartment name. The nucleus name marks an object description, and any
 * other name is resolved through CellCompartment.FromPublicName and marks a non-object. ToXml
 * picks the name from IsObject, so a description built with IsObject true reads back as Nucleus
 * whatever type it was given.
 */
namespace Mango.Data
{
    using FenteRia;
    using Mango.Resources;
    using System;
    using System.IO;
    using System.Text;
    using System.Xml;

    public class CellSegImageDescription
    {
        private CellCompartment.CompartmentType m_type;
        private bool m_isObject;

        public CellSegImageDescription(CellCompartment.CompartmentType type, bool isObject)
        {
            this.CompartmentType = type;
            this.IsObject = isObject;
        }

        public CellSegImageDescription(string xmlDescription)
        {
            XmlDocument document = new XmlDocument();
            // With no resolver, the parser does not fetch external DTDs or entities referenced by
            // the input.
            document.XmlResolver = null;
            document.LoadXml(xmlDescription);
            XmlElement element = document["CellSegImageDescription"];
            // The version is parsed, so a missing or non-integer value throws, but its value does
            // not affect the result.
            int.Parse(element["Version"].InnerText);
            string name = element["CompartmentName"].InnerText;
            if (NameHelpers.NamesMatch(name, Strings.Get("CellCompartment_Nucleus")))
            {
                this.IsObject = true;
                this.CompartmentType = CellCompartment.CompartmentType.Nucleus;
            }
            else
            {
                this.IsObject = false;
                // Throws ArgumentException when the name matches no compartment type.
                this.CompartmentType = CellCompartment.FromPublicName(name);
            }
        }

        public CellCompartment.CompartmentType CompartmentType
        {
            get
            {
                return this.m_type;
            }
            private set
            {
                this.m_type = value;
            }
        }

        public bool IsObject
        {
            get
            {
                return this.m_isObject;
            }
            private set
            {
                this.m_isObject = value;
            }
        }

        public string ToXml()
        {
            StringBuilder output = new StringBuilder();
            XmlWriterSettings settings = new XmlWriterSettings
            {
                Indent = true,
                IndentChars = "\t",
                OmitXmlDeclaration = false,
                Encoding = new UTF8Encoding()
            };
            using (XmlWriter writer = XmlWriter.Create(output, settings))
            {
                writer.WriteStartElement("CellSegImageDescription");
                // Writes version 2, while the reader accepts any integer.
                writer.WriteElementString("Version", "2");
                writer.WriteElementString("CompartmentName", this.IsObject ? Strings.Get("CellCompartment_Nucleus") : StringUtil.ToPresentationString(this.CompartmentType));
                writer.WriteEndElement();
            }
            return output.ToString();
        }
    }
}
