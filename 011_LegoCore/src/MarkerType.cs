namespace Lego.Core
{
    public enum MarkerType
    {
        // Cycle 1 is a blank.
        Blank = 0,
        // All cycles with actual label incorporation. (Normal)
        Normal = 1,
        // Any cycle without a tube or reservoirs from position 1-96(ish)
        Empty = 2
    }

}
