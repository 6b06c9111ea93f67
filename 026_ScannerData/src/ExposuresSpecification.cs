namespace Scanner.Data
{
    /// <summary>
    /// Names a set of spectral segments with their exposure times (e.g. a protocol's MSI bands).
    /// </summary>
    public class ExposuresSpecification
    {
        public ExposuresSpecification(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
