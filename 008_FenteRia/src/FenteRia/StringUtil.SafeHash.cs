namespace FenteRia
{
    public static partial class StringUtil
    {
        /// <summary>Hash code of a string that may be null (null gives 0).</summary>
        public static int SafeHash(string s)
        {
            return s == null ? 0 : s.GetHashCode();
        }
    }
}
