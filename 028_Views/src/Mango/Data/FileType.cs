namespace Mango.Data.FileTypes
{
    /// <summary>
    /// File kinds offered by the views' open and save dialogs.
    /// </summary>
    public enum FileType
    {
        IM3,
        TIFF,
        RGB,
        CROPHI,
        CQF,
        CQE,
        QPTIFF,
        QPEXPORT,
        ImageJpg
    }
}
