/*
 * Wraps one FieldVan in a list entry that tracks a selected flag. It notifies listeners when the
 * selection changes or when the entry asks to be removed. Listeners attach through two events
 * backed by private delegate fields, and Remove detaches them all after notifying.
 */
using Mango.Data;

namespace Norvevik.Data
{
    public partial class FieldVanListEntry
    {
        public delegate void FieldVanListEntryChangedHandler(FieldVanListEntry entry);
        private FieldVan data;
        private bool selected;

        private FieldVanListEntryChangedHandler FieldVanListEntrySelectionChanged;
        private FieldVanListEntryChangedHandler FieldVanListEntryRemove;


        public virtual FieldVan Data { get { return data;  }
            protected set { data = value;  }
        }

        public bool Selected
        {
            get { return selected; }
            set
            {
                // Handlers run only when the value actually changes, and only after the field is
                // updated, so they read the new state through Selected.
                if (selected != value)
                {
                    selected = value;
                    if (FieldVanListEntrySelectionChanged != null)
                        FieldVanListEntrySelectionChanged(this);
                }
            }
        }


        public event FieldVanListEntryChangedHandler FieldVanListEntrySelectionChangedEvent{ add {FieldVanListEntrySelectionChanged += value; } remove {FieldVanListEntrySelectionChanged -= value;} }

        public event FieldVanListEntryChangedHandler FieldVanListEntryRemoveEvent{ add {FieldVanListEntryRemove += value; } remove {FieldVanListEntryRemove -= value;} }

        public void Remove()
        {

            // The remove handlers fire before both delegate fields are cleared. Afterwards,
            // selection changes notify no one and a second Remove does nothing.
            if (FieldVanListEntryRemove != null)
                FieldVanListEntryRemove(this);

            FieldVanListEntrySelectionChanged = null;
            FieldVanListEntryRemove = null;


        }


        /// <summary>
        /// Clears the flag without raising the selection event, so no selection handler runs.
        /// </summary>
        internal void DeselectQuiet()
        {
            this.selected = false;
        }
    }
}
