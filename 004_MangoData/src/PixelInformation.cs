/*
 * Stores a pixel's integer x and y sizes and three well-depth values, one each for the 1x1, 2x2
 * and 4x4 cases as passed to the constructor, and gives the struct value equality. Because the
 * depths sit in an array, copying the struct shares that array, so DeepCopy builds a fresh one.
 */
using System;
using FenteRia;

namespace Mango.Data
{
    public struct PixelInformation : IEquatable<PixelInformation>
    {
        #region private fields
        // Variable types are ints for compatability with MSI format.  
        // No actual measurement is this imprecise
        int m_xSizeNm;
        int m_ySizeNm;
        /// <summary>
        /// Index 0, 1 and 2 hold the 1x1, 2x2 and 4x4 depths, in that order.
        /// </summary>
        int[] m_wellDepth;

        #endregion
        #region Public functions
        public PixelInformation(int xSizeNm, int ySizeNm, int wellDepth1x1, int wellDepth2x2, int wellDepth4x4)
        {
            this.m_xSizeNm = xSizeNm;
            this.m_ySizeNm = ySizeNm;
            this.m_wellDepth = new int[3] { wellDepth1x1, wellDepth2x2, wellDepth4x4 };
        }
        #endregion
        #region Public properties
        public int xSizeNm { get { return this.m_xSizeNm; } }
        public int ySizeNm { get { return this.m_ySizeNm; } }
        public int[] WellDepth { get { return this.m_wellDepth; } }
        #endregion
        #region Public Methods

        /// <summary>
        /// A plain struct copy would keep pointing at the same depth array; this allocates a new
        /// three-element array holding the same values.
        /// </summary>
        public PixelInformation DeepCopy()
        {
            return new PixelInformation(xSizeNm, ySizeNm, WellDepth[0], WellDepth[1], WellDepth[2]);
        }

        public override bool Equals(object obj)
        {
            if (obj is PixelInformation)
            {
                return Equals((PixelInformation)obj);
            }
            return false;
        }

        /// <summary>
        /// Compares the depth arrays element by element rather than by reference, so two copies
        /// made with DeepCopy compare equal.
        /// </summary>
        public bool Equals(PixelInformation arg)
        {
            return xSizeNm.Equals(arg.xSizeNm) &&
                   ySizeNm.Equals(arg.ySizeNm) &&
                   ArrayUtil.ElementsEqual(WellDepth, arg.WellDepth);

        }

        public static bool operator ==(PixelInformation a, PixelInformation b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(PixelInformation a, PixelInformation b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Combines the two sizes and the depth-array hash with XOR.
        /// </summary>
        public override int GetHashCode()
        {
            return xSizeNm.GetHashCode() ^
                   ySizeNm.GetHashCode() ^
                   FenteRia.ArrayUtil.SafeHash(WellDepth);
        }
        #endregion
    }
}
