using Mango.Data;

namespace Norvevik.Data
{
    public partial class FieldVanListEntry
    {
        /// <summary>
        /// An entry with no van yet; a derived entry sets Data itself.
        /// </summary>
        public FieldVanListEntry()
        {
        }

        /// <summary>
        /// An entry wrapping the given van, e.g. the stream van a live view displays.
        /// </summary>
        public FieldVanListEntry(FieldVan data)
        {
            Data = data;
        }
    }
}
