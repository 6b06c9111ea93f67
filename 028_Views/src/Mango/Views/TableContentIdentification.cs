/*
 * Describes one table column: a heading and a serialization name fixed when it is built, plus
 * optional index label, compartment and component names that factory code sets afterwards.
 */
namespace Mango.Views
{
    /// <summary> 
    /// Representation of what a column is
    /// </summary>    
    public class TableContentIdentification
    {
        private string m_HeadingName;
        private string m_SerializationName;
        /// <summary>
        /// The index label is read and written through GetIndexLabel and SetIndexLabel.
        /// </summary>
        private string m_FieldName;             // Field name within the van
        private string m_CompartmentName;       // Cell Analysis compartment name (in case it's a cell)
        private string m_HeadingClassName;
        private string m_ComponentName;         // Stains/Channels

        /// <summary>
        /// The heading and serialization name have private setters, so they cannot change after
        /// construction. The other fields stay null until their setters are called.
        /// </summary>
        public TableContentIdentification(string columnTitle, string serializationName)
        {
            this.SetColumnTitle(columnTitle);
            this.SetSerializationName(serializationName);
        }

        internal string GetColumnTitle()
        {
            return m_HeadingName;
        }
        
        private void SetColumnTitle(string value)
        {
            m_HeadingName = value;
        }

        internal string GetSerializationName()
        {
            return m_SerializationName;
        }

        private void SetSerializationName(string value)
        {
            m_SerializationName = value;
        }

        internal string GetTag()
        {
            return m_HeadingClassName;
        }

        private void SetTag(string value)
        {
            m_HeadingClassName = value;
        }

        internal string GetIndexLabel()
        {
            return m_FieldName;
        }

        internal void SetIndexLabel(string value)
        {
            m_FieldName = value;
        }

        internal string GetCompartmentName()
        {
            return m_CompartmentName;
        }

        internal void SetCompartmentName(string value)
        {
            m_CompartmentName = value;
        }

        internal string GetComponentName()
        {
            return m_ComponentName;
        }
        internal void SetComponentName(string value)
        {
            m_ComponentName = value;
        }
    }
}
