namespace Scanner.Data
{
    /// <summary>Whether a list of site arrays holds rows or columns of the grid.</summary>
    public enum GroupDirection
    {
        Rows,
        Columns
    }
}
