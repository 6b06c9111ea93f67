using System.Collections.Generic;
using System;
using System.Drawing;

namespace Mango.Data
{
    public class TMACoreFieldTable : IHasHighlighted, IHasFields {
        /// <summary>
        /// Each core maps to at most one field; adding the same core twice through Add throws,
        /// while the indexer replaces.
        /// </summary>
        public Dictionary<TMACore, Field> FieldTable = new Dictionary<TMACore, Field>(); 
        /// <summary>
        /// Starting with an empty delegate lets the event be raised without a null check.
        /// </summary>
        public event Action<object, Field> HighlightChangedEvent = delegate { };
        /// <summary>
        /// The event fires on every call, even when the same field is set again, and a null field
        /// is passed through unchanged.
        /// </summary>
        public void SetHighlighted(Field f) {
            m_highlight = f;
            HighlightChangedEvent(this, f);
        }
        public event Action ActiveCoreRectangleChangedEvent = delegate { };
        private Rectangle m_coreRectangle;
        public Rectangle ActiveCoreRectangle {
            get { return m_coreRectangle; }
            set {
                m_coreRectangle = value;
                ActiveCoreRectangleChangedEvent();
            }
        }

        public IEnumerable<Field> Fields { get { return FieldTable.Values; } }
        private Field m_highlight;
        public Field Highlighted { get { return m_highlight; } }
    }
}
