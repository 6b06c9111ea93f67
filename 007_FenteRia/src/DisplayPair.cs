/*
 * Pairs any value with its display text; the constructor sets both and the properties only read
 * them.
 */
namespace FenteRia
{
    public struct DisplayPair
    {
        private object m_value;
        private string m_display;

        public DisplayPair(object value, string display)
            : this()
        {
            SetValue(value);
            SetDisplay(display);
        }

        public object Value
        {
            get { return m_value; }
        }

        private void SetValue(object s)
        {
            m_value = s;
        }

        public string Display
        {
            get { return m_display; }
        }

        private void SetDisplay(string s)
        {
            m_display = s;
        }
    } //end struct
}
