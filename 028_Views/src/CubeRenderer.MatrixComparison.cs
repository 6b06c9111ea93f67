sealed partial class CubeRenderer
{
    /// <summary>
    /// True when both weight matrices are null, or have the same shape and equal elements.
    /// </summary>
    private static bool ElementsEqual(double[,] lhs, double[,] rhs)
    {
        if (lhs == null || rhs == null)
            return lhs == rhs;
        if (lhs.GetLength(0) != rhs.GetLength(0) || lhs.GetLength(1) != rhs.GetLength(1))
            return false;
        for (int i = 0; i < lhs.GetLength(0); i++)
            for (int j = 0; j < lhs.GetLength(1); j++)
                if (!lhs[i, j].Equals(rhs[i, j]))
                    return false;
        return true;
    }
}
