namespace Scanner.Data
{
    /// <summary>
    /// Kind of shading/reference acquisition; names the shading images and assessment files.
    /// </summary>
    public enum AcquisitionType
    {
        Ffc,
        FlMsi,
        SpatialFlatField,
        SpectralFlatField,
        Takt,
        SHADING_ASSESSMENT
    }
}
