namespace Lego.Core
{
    public enum ReferenceType
    {
        /// <summary>
        /// Explicit numbering is absent, so Brightfield is 0 only because it is the first member;
        /// keep it first.
        /// </summary>
        Brightfield, // NOTE: this is set to 0 to match the Fusion Control Core
        Fluorescence,
        PhenoCycler
    }
}
