// Stand-in for the native types of the in-process image-analysis script engine's C API
// (aca_item_t, aca_bool_t, aca_elemtype_t). That engine is not available; see AcapellaWrapper.cs.
// These files compile into the Acapella assembly, as the native half of the mixed-mode wrapper did.

public enum aca_bool_t_tag
{
    ACA_FALSE = 0,
    ACA_TRUE = 1
}

public enum aca_elemtype_t_tag
{
    ACA_TYPE_INT32,
    ACA_TYPE_UINT32,
    ACA_TYPE_INT16,
    ACA_TYPE_UINT16,
    ACA_TYPE_CHAR,
    ACA_TYPE_UCHAR,
    ACA_TYPE_FLOAT32,
    ACA_TYPE_FLOAT64
}

/// <summary>An item: scalar, array, string, list, container or script. The stand-in keeps the
/// contents in its own store under this id (0 = not initialized).</summary>
public struct aca_item_tag
{
    internal int id;
}
