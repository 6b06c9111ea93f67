namespace Mango.Data
{
    /// <summary>
    /// A region that has a display name to show in place of its id number.
    /// </summary>
    public interface INamedRegionId
    {
        string IdName { get; }
    }
}
