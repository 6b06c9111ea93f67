namespace FenteRia
{
    /// <summary>
    /// A small utility struct that allows the user to make it
    /// so that string A = some object X.
    /// 
    /// An example of when this is useful is in the UI where we
    /// could put up a string but we want it to correspond to (say) a 
    /// filter float value.  We would set Value to be the filter value
    /// and pass the string to the display to show on the screen.
    /// 
    /// Value can be any type but must be immutable (i.e. a C# primitive
    /// or a struct).
    /// </summary>
    public struct DisplayPair
    {
        /// <summary>
        /// Equality and hashing use the default struct comparison, which reflects over Value and
        /// Display.
        /// </summary>
        public object Value { get; private set; }
        public string Display { get; private set; }

        public DisplayPair(object value, string display) : this()
        {
            Value = value;
            Display = display;
        }
    }
}
