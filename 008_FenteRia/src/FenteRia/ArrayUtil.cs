using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;

namespace FenteRia
{
    /// <summary>
    /// Nearly every member is an extension method, so calls read as array.Width() or
    /// matrix.ToJagged(); ValFromObject and the private CombineArrays overloads are called as plain
    /// static methods.
    /// </summary>
    public static class ArrayUtil
    {
        //////////////////////////////////////////////////////////////
        //  Dimension Query
        //////////////////////////////////////////////////////////////
        public static int Width(this Array array)
        {
            // Width is the length of dimension 1, the column count, so for a [rows, cols] array it
            // is the second index. A rank-3 array also passes, and its third dimension is ignored.
            // Rank-1 arrays are rejected up front, because GetLength(1) would otherwise throw
            // IndexOutOfRangeException instead of this ArgumentException.
            if (array.Rank < 2)
            {
                throw new ArgumentException("Array must be rank 2 or higher");
            }

            return array.GetLength(1);
        }

        /// <summary>
        /// Height is the length of dimension 0, the row count, matching the first index of
        /// value[row, column] used elsewhere in this class. It carries the same rank check even
        /// though dimension 0 exists for every array, so Height and Width both fail on vectors.
        /// </summary>
        public static int Height(this Array array)
        {

            if (array.Rank < 2)
            {
                throw new ArgumentException("Array must be rank 2 or higher");
            }

            return array.GetLength(0);
        }

        /// <summary>
        /// The Size takes the width first, so its order is the reverse of the array's index order:
        /// a new int[3, 5] gives Size(5, 3), five columns wide and three rows high.
        /// </summary>
        public static Size Size(this Array array)
        {
            if (array.Rank < 2)
            {
                throw new ArgumentException("Array must be rank 2 or higher");
            }

            return new Size(array.GetLength(1), array.GetLength(0));
        }

        /// <summary>
        /// The rectangle always starts at the origin and takes its extent from Size. For new int[3,
        /// 5] it is X=0, Y=0, Width=5, Height=3. The rank check comes from Size, so rank-1 arrays
        /// throw ArgumentException here too.
        /// </summary>
        public static Rectangle Rectangle(this Array a)
        {
            return new Rectangle(new Point(0, 0), a.Size());
        }

        /// <summary>
        /// Layers is the length of the third dimension, the number of values stacked at each row
        /// and column of a [rows, cols, layers] array, which is how LayerValues indexes it.
        /// </summary>
        public static int Layers (this Array array)
        {
            if (array.Rank < 3)
            {
                throw new ArgumentException("Array must be rank 3 or higher");
            }

            return array.GetLength(2);
        }

        /// <summary>
        /// Collects every layer value at one position. location.Y picks the row (dimension 0),
        /// location.X picks the column (dimension 1), and the layer index runs from 0 upward. For a
        /// [4, 5, 3] array and Point(2, 1) the result is { array[1, 2, 0], array[1, 2, 1], array[1,
        /// 2, 2] }.
        /// </summary>
        public static T[] LayerValues<T>(this T[,,] array, Point location)
        {
            T[] values = new T[array.Layers()];

            try
            {
                // Layers() is evaluated again on each pass. It returns the same length that sized
                // values, so the loop fills the result exactly with no spare slots.
                for (int index = 0; index < array.Layers(); index++)
                {
                    values[index] = array[location.Y, location.X, index];
                }
            }
            catch (IndexOutOfRangeException)
            {
                // An out-of-bounds point, including a negative coordinate, raises
                // IndexOutOfRangeException on the first read. It is rethrown as an
                // ArgumentException that names the point, without the original as InnerException,
                // and the partly filled values array is dropped.
                throw new ArgumentException(String.Format("The point {0} is outside the bounds of the array.", location));
            }

            return values;
        }

        //////////////////////////////////////////////////////////////
        //  Regular Array Type Conversions
        //////////////////////////////////////////////////////////////
        public static decimal[,] ToDecimal(this byte[,] b)
        {
            // A null matrix gives null instead of throwing. Each byte converts to decimal exactly,
            // and the result is a new array with the same [rows, cols] shape.
            if (null == b) return null;
            decimal[,] dec = new decimal[b.GetLength(0), b.GetLength(1)];
            // The loops run over rows, then columns. An empty [0, n] or [n, 0] input yields an
            // empty decimal matrix of the same shape.
            for (int i1 = 0; i1 < b.GetLength(0); i1++)
            {
                for (int i2 = 0; i2 < b.GetLength(1); i2++)
                {
                    dec[i1, i2] = b[i1, i2];
                }
            }
            return dec;
        }

        public static decimal[,] ToDecimal(this ushort[,] w)
        {
            // Same shape-keeping copy as the byte overload. Every ushort value from 0 to 65535
            // fits decimal exactly, so no element can fail to convert.
            if (null == w) return null;
            decimal[,] dec = new decimal[w.GetLength(0), w.GetLength(1)];
            for (int i1 = 0; i1 < w.GetLength(0); i1++)
            {
                for (int i2 = 0; i2 < w.GetLength(1); i2++)
                {
                    dec[i1, i2] = w[i1, i2];
                }
            }
            return dec;
        }

        public static decimal[,] ToDecimal(this float[,] f)
        {
            // Each float goes through SafeToDecimal rather than a plain (decimal) cast. A plain
            // cast throws OverflowException for NaN, either infinity, or a magnitude beyond
            // decimal's range, and a float matrix can hold any of these. Null input again yields
            // null.
            if (null == f) return null;
            decimal[,] dec = new decimal[f.GetLength(0), f.GetLength(1)];
            for (int i1 = 0; i1 < f.GetLength(0); i1++)
            {
                for (int i2 = 0; i2 < f.GetLength(1); i2++)
                {
                    dec[i1, i2] = f[i1, i2].SafeToDecimal();
                }
            }
            return dec;
        }

        //////////////////////////////////////////////////////////////
        //  Jagged Array Initialization
        //////////////////////////////////////////////////////////////
        public static void InitializeJaggedSize(this Array a, int len)
        {
            // Gives every row of the jagged array the same length. It builds a per-row length
            // table with a.GetLength(0) entries, all equal to len, and hands it to the
            // table-driven overload. For a new double[3][] and len 4 the table is { 4, 4, 4 }, and
            // each row becomes a new double[4]. The explicit null check gives a named message
            // instead of a bare exception from GetLength.
            if (null == a) throw new NullReferenceException("InitializeJagged called on null array");
            int[] oneD = new int[a.GetLength(0)];
            // The arguments are exactly int[] and int, so overload resolution binds this to the
            // typed AssignAll(int[], int), not the Array/object version. Every table entry becomes
            // len.
            AssignAll(oneD, len);
            InitializeJaggedSize(a, oneD);
        }

        /// <summary>
        /// Allocates one new row per outer slot, row i getting len[i] elements and replacing
        /// whatever the slot held. len needs at least a.GetLength(0) entries, or reading it throws
        /// IndexOutOfRangeException; extra entries are ignored. A negative entry makes that row's
        /// allocation throw OverflowException, after earlier rows have already been replaced. Only
        /// byte, ushort, int, float and double leaves are handled.
        /// </summary>
        public static void InitializeJaggedSize(this Array a, int[] len)
        {

            // The element type is taken twice: for a float[][] the first call gives float[] and
            // the second gives float. For an array that is not jagged, such as double[,], the
            // second call returns null. Type.GetTypeCode(null) is TypeCode.Empty, so that array
            // reaches the default branch and throws ArgumentException.
            TypeCode tc = Type.GetTypeCode(a.GetType().GetElementType().GetElementType());
            switch (tc)
            {
                case (TypeCode.Byte):
                    {
                        // a.GetLength(0) is the outer length of the jagged array, the number of
                        // rows to allocate.
                        for (int i = 0; i < a.GetLength(0); i++)
                        {
                            // Each branch allocates rows of exactly the leaf type it matched,
                            // which is what lets the untyped SetValue store them into the outer
                            // array.
                            a.SetValue(new byte[len[i]], i);
                        }
                        break;
                    }
                case (TypeCode.UInt16):
                    {
                        for (int i = 0; i < a.GetLength(0); i++)
                        {
                            a.SetValue(new ushort[len[i]], i);
                        }
                        break;
                    }
                case (TypeCode.Int32):
                    {
                        for (int i = 0; i < a.GetLength(0); i++)
                        {
                            a.SetValue(new int[len[i]], i);
                        }
                        break;
                    }
                case (TypeCode.Single):
                    {
                        for (int i = 0; i < a.GetLength(0); i++)
                        {
                            a.SetValue(new float[len[i]], i);
                        }
                        break;
                    }
                case (TypeCode.Double):
                    {
                        for (int i = 0; i < a.GetLength(0); i++)
                        {
                            a.SetValue(new double[len[i]], i);
                        }
                        break;
                    }
                default:
                    // Jagged arrays with any other leaf type, such as long, decimal, bool or
                    // string, land here. The outer array is unchanged, because no allocation loop
                    // has run.
                    throw new ArgumentException("InitializeJagged called on unrecognized type");
            }
        }

        //////////////////////////////////////////////////////////////
        //  Jagged Array Type Conversions
        //////////////////////////////////////////////////////////////
        public static double[,] ToRegular(this double[][] a)
        {
            // Copies a jagged double array into a new rectangular [rows, cols] array. The column
            // count comes from the first row, so an empty outer array throws
            // IndexOutOfRangeException here, and a null first row throws NullReferenceException.
            // Every row, the first included, is checked against that width as the loop reaches it.
            int rows = a.Length;
            int cols = a[0].Length;
            int j = 0;
            double[,] ret = new double[rows, cols];
            // j counts rows in foreach order, which for an array is index order, so row j of the
            // jagged input lands in row j of ret.
            foreach (double[] line in a)
            {
                // A ragged input such as { {1, 2}, {3, 4, 5} } passes the first row and throws
                // ArgumentException at the second. Nothing is returned, so the caller never sees
                // the partly filled ret.
                if (line.Length != cols)
                {
                    throw new ArgumentException("Jagged Array lemgths cannot be made regular");
                }
                // Only cols elements are copied per row, and the check above makes every row
                // exactly that long, so whole rows are taken.
                for (int k = 0; k < cols; k++)
                {
                    ret[j, k] = line[k];
                }
                j++;
            }
            return ret;
        }

        public static float[,] ToRegular(this float[][] a)
        {
            // Float version of the same conversion: the width comes from row 0, each row is
            // checked against it, and values are copied one by one into a new [rows, cols] array.
            int rows = a.Length;
            int cols = a[0].Length;
            int j = 0;
            float[,] ret = new float[rows, cols];
            foreach (float[] line in a)
            {
                if (line.Length != cols)
                {
                    throw new ArgumentException("Jagged Array lemgths cannot be made regular");
                }
                for (int k = 0; k < cols; k++)
                {
                    ret[j, k] = line[k];
                }
                j++;
            }
            return ret;
        }

        public static int[,] ToRegular(this int[][] a)
        {
            // Int version of the jagged-to-rectangular copy; { {1, 2}, {3, 4} } becomes a [2, 2]
            // array in which ret[1, 0] is 3.
            int rows = a.Length;
            int cols = a[0].Length;
            int j = 0;
            int[,] ret = new int[rows, cols];
            foreach (int[] line in a)
            {
                if (line.Length != cols)
                {
                    throw new ArgumentException("Jagged Array lemgths cannot be made regular");
                }
                for (int k = 0; k < cols; k++)
                {
                    ret[j, k] = line[k];
                }
                j++;
            }
            return ret;
        }

        public static byte[,] ToRegular(this byte[][] a)
        {
            // Byte version. Like the others it needs at least one row, because a[0] supplies the
            // column count.
            int rows = a.Length;
            int cols = a[0].Length;
            int j = 0;
            byte[,] ret = new byte[rows, cols];
            foreach (byte[] line in a)
            {
                if (line.Length != cols)
                {
                    throw new ArgumentException("Jagged Array lemgths cannot be made regular");
                }
                for (int k = 0; k < cols; k++)
                {
                    ret[j, k] = line[k];
                }
                j++;
            }
            return ret;
        }

        public static double[][] ToJagged(this double[,] a)
        {
            // Turns a rectangular double array into a jagged one holding the same values, with
            // rows from dimension 0 and columns from dimension 1.
            int rows = a.GetLength(0);
            int cols = a.GetLength(1);
            double[][] ret = new double[rows][];
            // The outer array starts with null rows. InitializeJaggedSize(Array, int) allocates
            // each one as a new double[cols] before the copy loop writes into it, so this call
            // must come first. A [0, n] input gives an empty outer array, and the loops do
            // nothing.
            ret.InitializeJaggedSize(cols);
            for (int j = 0; j < rows; j++)
            {
                for (int k = 0; k < cols; k++)
                {
                    ret[j][k] = a[j, k];
                }
            }
            return ret;
        }

        public static float[][] ToJagged(this float[,] a)
        {
            // Float version: rows are allocated through InitializeJaggedSize, then filled, so
            // ret[j][k] equals a[j, k] for every j and k.
            int rows = a.GetLength(0);
            int cols = a.GetLength(1);
            float[][] ret = new float[rows][];
            ret.InitializeJaggedSize(cols);
            for (int j = 0; j < rows; j++)
            {
                for (int k = 0; k < cols; k++)
                {
                    ret[j][k] = a[j, k];
                }
            }
            return ret;
        }

        public static int[][] ToJagged(this int[,] a)
        {
            // Int version. InitializeJaggedSize recognises an int[][] by its Int32 leaf type, so
            // every row comes out as an int[] of length cols.
            int rows = a.GetLength(0);
            int cols = a.GetLength(1);
            int[][] ret = new int[rows][];
            ret.InitializeJaggedSize(cols);
            for (int j = 0; j < rows; j++)
            {
                for (int k = 0; k < cols; k++)
                {
                    ret[j][k] = a[j, k];
                }
            }
            return ret;
        }

        public static byte[][] ToJagged(this byte[,] a)
        {
            // Byte version; a [2, 3] byte array becomes two byte[3] rows.
            int rows = a.GetLength(0);
            int cols = a.GetLength(1);
            byte[][] ret = new byte[rows][];
            ret.InitializeJaggedSize(cols);
            for (int j = 0; j < rows; j++)
            {
                for (int k = 0; k < cols; k++)
                {
                    ret[j][k] = a[j, k];
                }
            }
            return ret;
        }

        //////////////////////////////////////////////////////////////
        //  Arrays as Vectors
        //////////////////////////////////////////////////////////////
        public static int[] AddPrefix(this int[] a, int p)
        {
            // Wraps the single value in a one-element array and defers to the array overload. { 2,
            // 3 }.AddPrefix(1) returns a new { 1, 2, 3 } and leaves the input unchanged.
            return a.AddPrefix(new int[] { p });
        }
        /// <summary>
        /// Float single-value prefix, using the same one-element wrapping.
        /// </summary>
        public static float[] AddPrefix(this float[] a, float p)
        {
            return a.AddPrefix(new float[] { p });
        }
        /// <summary>
        /// The prefix parameter here is a float, widened to double when it is placed in the
        /// one-element array. The stored value is the float's exact value, so 0.1f becomes
        /// 0.100000001490116… rather than 0.1.
        /// </summary>
        public static double[] AddPrefix(this double[] a, float p)
        {
            return a.AddPrefix(new double[] { p });
        }

        /// <summary>
        /// Prefixing is CombineArrays with the arguments swapped, so p is copied first and a after
        /// it: { 3, 4 }.AddPrefix(new[] { 1, 2 }) gives { 1, 2, 3, 4 }.
        /// </summary>
        public static int[] AddPrefix(this int[] a, int[] p)
        {
            return CombineArrays(p, a);
        }
        /// <summary>
        /// Float array prefix: p followed by a, in a new array.
        /// </summary>
        public static float[] AddPrefix(this float[] a, float[] p)
        {
            return CombineArrays(p, a);
        }
        /// <summary>
        /// Double array prefix: p followed by a, in a new array.
        /// </summary>
        public static double[] AddPrefix(this double[] a, double[] p)
        {
            return CombineArrays(p, a);
        }

        /// <summary>
        /// Appends one value by wrapping it and calling the array overload; { 1, 2 }.AddSuffix(3)
        /// gives a new { 1, 2, 3 }.
        /// </summary>
        public static int[] AddSuffix(this int[] a, int s)
        {
            return a.AddSuffix(new int[] { s });
        }
        /// <summary>
        /// Float single-value suffix, using the same one-element wrapping.
        /// </summary>
        public static float[] AddSuffix(this float[] a, float s)
        {
            return a.AddSuffix(new float[] { s });
        }
        /// <summary>
        /// Double single-value suffix; the value is already a double, so it is stored unchanged.
        /// </summary>
        public static double[] AddSuffix(this double[] a, double s)
        {
            return a.AddSuffix(new double[] { s });
        }

        /// <summary>
        /// Suffixing keeps the receiver first: CombineArrays(a, s) places s after a.
        /// </summary>
        public static int[] AddSuffix(this int[] a, int[] s)
        {
            return CombineArrays(a, s);
        }
        /// <summary>
        /// Float array suffix: a followed by s, in a new array.
        /// </summary>
        public static float[] AddSuffix(this float[] a, float[] s)
        {
            return CombineArrays(a, s);
        }
        /// <summary>
        /// Double array suffix: a followed by s, in a new array.
        /// </summary>
        public static double[] AddSuffix(this double[] a, double[] s)
        {
            return CombineArrays(a, s);
        }

        /// <summary>
        /// Allocates a.Length + b.Length slots, copies a to the start and b right after it at
        /// offset a.Length. For { 1, 2 } and { 3 } the copies go to offsets 0 and 2, giving { 1, 2,
        /// 3 }. Either input being null throws NullReferenceException at the length read, and two
        /// empty inputs give an empty array.
        /// </summary>
        private static int[] CombineArrays(int[] a, int[] b)
        {
            int[] c = new int[a.Length + b.Length];
            a.CopyTo(c, 0);
            b.CopyTo(c, a.Length);
            return c;
        }
        /// <summary>
        /// Float version of the same two-copy join; neither input is modified.
        /// </summary>
        private static float[] CombineArrays(float[] a, float[] b)
        {
            float[] c = new float[a.Length + b.Length];
            a.CopyTo(c, 0);
            b.CopyTo(c, a.Length);
            return c;
        }
        /// <summary>
        /// Double version; b's first element always lands at index a.Length.
        /// </summary>
        private static double[] CombineArrays(double[] a, double[] b)
        {
            double[] c = new double[a.Length + b.Length];
            a.CopyTo(c, 0);
            b.CopyTo(c, a.Length);
            return c;
        }

        //////////////////////////////////////////////////////////////
        //  Initializing
        //////////////////////////////////////////////////////////////
        public static X[] CreateSameSizeInitializedArray<T,X>(this T[] a, X initVal)
        {
            // Builds an array of another element type X with the same length as a, every slot set
            // to initVal. Only a's length is used, never its contents. A null source yields null.
            if (null == a) return null;

            X[] x = new X[a.Length];
            // x is typed X[], so this binds to AssignAll(Array, object) with initVal boxed as X.
            // That boxed value passes the unboxing in whichever typed branch AssignAll picks,
            // because its runtime type is exactly the element type. A zero-length source skips the
            // fill and returns an empty array.
            if (0 != a.Length) x.AssignAll(initVal);
            return x;
        }

        /// <summary>
        /// Sets every element of a rank 1, 2 or 3 array to val. Byte, ushort, int, float and double
        /// arrays are cast to their concrete type and filled in a typed loop; other element types
        /// fall back to Array.SetValue. The typed branches unbox val, and unboxing needs the exact
        /// type, so filling a double array with a boxed int 0 throws InvalidCastException. Pass
        /// (double)0, as MakeDiagonal does. int[], float[] and bool[] receivers with matching value
        /// types bind instead to the typed overloads further down.
        /// </summary>
        public static void AssignAll(this Array a, object val)
        {
            if (null == a) throw new NullReferenceException("Array is null in AssignAll");
            Type t = a.GetType().GetElementType();
            if (a.Rank < 1) throw new ArgumentException("Array has rank zero in AssignAll");
            // Ranks above 3 are refused because each branch below has loops written out only for
            // ranks 1, 2 and 3.
            if (a.Rank > 3) throw new ArgumentException("AssignAll not available for rank > 3");

            switch (Type.GetTypeCode(t))
            {
                case TypeCode.Int32:
                    {
                        // The unboxing happens once, before any element is written, so a wrongly
                        // typed val throws while the array still holds its old values.
                        int v = (int)val;
                        switch (a.Rank)
                        {
                            case 1:
                                {
                                    // x is the caller's array viewed as int[], so the writes below
                                    // change it directly. Rank 1 uses a.Length as its bound.
                                    int[] x = a as int[];
                                    for (int i1 = 0; i1 < a.Length; i1++) { x[i1] = v; }
                                    break;
                                }
                            case 2:
                                {
                                    int[,] x = a as int[,];
                                    // For higher ranks the loops walk GetLength(0), then
                                    // GetLength(1), then GetLength(2), so every index combination
                                    // is visited exactly once.
                                    for (int i1 = 0; i1 < a.GetLength(0); i1++)
                                    {
                                        for (int i2 = 0; i2 < a.GetLength(1); i2++)
                                        { x[i1, i2] = v; }
                                    }
                                    break;
                                }
                            case 3:
                                {
                                    // For a [2, 3, 4] int array the innermost assignment runs 2 ×
                                    // 3 × 4 = 24 times, once per element.
                                    int[,,] x = a as int[,,];
                                    for (int i1 = 0; i1 < a.GetLength(0); i1++)
                                    {
                                        for (int i2 = 0; i2 < a.GetLength(1); i2++)
                                        {
                                            for (int i3 = 0; i3 < a.GetLength(2); i3++)
                                            { x[i1, i2, i3] = v; }
                                        }
                                    }
                                    break;
                                }
                            default:
                                throw new ArgumentException("Unsupported rank in AssignAll");
                        }
                        break;
                    }
                case TypeCode.Double:
                    {
                        // Double branch: val must be a boxed double, so a float or int argument,
                        // even the literal 1, fails the unbox.
                        double v = (double)val;
                        switch (a.Rank)
                        {
                            case 1:
                                {
                                    double[] x = a as double[];
                                    for (int i1 = 0; i1 < a.Length; i1++) { x[i1] = v; }
                                    break;
                                }
                            case 2:
                                {
                                    double[,] x = a as double[,];
                                    for (int i1 = 0; i1 < a.GetLength(0); i1++)
                                    {
                                        for (int i2 = 0; i2 < a.GetLength(1); i2++)
                                        { x[i1, i2] = v; }
                                    }
                                    break;
                                }
                            case 3:
                                {
                                    double[,,] x = a as double[,,];
                                    for (int i1 = 0; i1 < a.GetLength(0); i1++)
                                    {
                                        for (int i2 = 0; i2 < a.GetLength(1); i2++)
                                        {
                                            for (int i3 = 0; i3 < a.GetLength(2); i3++)
                                            { x[i1, i2, i3] = v; }
                                        }
                                    }
                                    break;
                                }
                            default:
                                throw new ArgumentException("Unsupported rank in AssignAll");
                        }
                        break;
                    }
                case TypeCode.Byte:
                    {
                        // Byte branch: val must be a boxed byte. A call such as AssignAll(bytes,
                        // 255) with an int literal throws InvalidCastException; it needs
                        // (byte)255.
                        byte v = (byte)val;
                        switch (a.Rank)
                        {
                            case 1:
                                {
                                    byte[] x = a as byte[];
                                    for (int i1 = 0; i1 < a.Length; i1++) { x[i1] = v; }
                                    break;
                                }
                            case 2:
                                {
                                    byte[,] x = a as byte[,];
                                    for (int i1 = 0; i1 < a.GetLength(0); i1++)
                                    {
                                        for (int i2 = 0; i2 < a.GetLength(1); i2++)
                                        { x[i1, i2] = v; }
                                    }
                                    break;
                                }
                            case 3:
                                {
                                    byte[,,] x = a as byte[,,];
                                    for (int i1 = 0; i1 < a.GetLength(0); i1++)
                                    {
                                        for (int i2 = 0; i2 < a.GetLength(1); i2++)
                                        {
                                            for (int i3 = 0; i3 < a.GetLength(2); i3++)
                                            { x[i1, i2, i3] = v; }
                                        }
                                    }
                                    break;
                                }
                            default:
                                throw new ArgumentException("Unsupported rank in AssignAll");
                        }
                        break;
                    }
                case TypeCode.Single:
                    {
                        // Float branch: a boxed float is required, so a boxed double such as 0.5
                        // fails the unbox even though the value would fit.
                        float v = (float)val;
                        switch (a.Rank)
                        {
                            case 1:
                                {
                                    float[] x = a as float[];
                                    for (int i1 = 0; i1 < a.Length; i1++) { x[i1] = v; }
                                    break;
                                }
                            case 2:
                                {
                                    float[,] x = a as float[,];
                                    for (int i1 = 0; i1 < a.GetLength(0); i1++)
                                    {
                                        for (int i2 = 0; i2 < a.GetLength(1); i2++)
                                        { x[i1, i2] = v; }
                                    }
                                    break;
                                }
                            case 3:
                                {
                                    float[,,] x = a as float[,,];
                                    for (int i1 = 0; i1 < a.GetLength(0); i1++)
                                    {
                                        for (int i2 = 0; i2 < a.GetLength(1); i2++)
                                        {
                                            for (int i3 = 0; i3 < a.GetLength(2); i3++)
                                            { x[i1, i2, i3] = v; }
                                        }
                                    }
                                    break;
                                }
                            default:
                                throw new ArgumentException("Unsupported rank in AssignAll");
                        }
                        break;
                    }
                case TypeCode.UInt16:
                    {
                        // Ushort branch: val must already be a boxed ushort, for example
                        // (ushort)1000.
                        ushort v = (ushort)val;
                        switch (a.Rank)
                        {
                            case 1:
                                {
                                    ushort[] x = a as ushort[];
                                    for (int i1 = 0; i1 < a.Length; i1++) { x[i1] = v; }
                                    break;
                                }
                            case 2:
                                {
                                    ushort[,] x = a as ushort[,];
                                    for (int i1 = 0; i1 < a.GetLength(0); i1++)
                                    {
                                        for (int i2 = 0; i2 < a.GetLength(1); i2++)
                                        { x[i1, i2] = v; }
                                    }
                                    break;
                                }
                            case 3:
                                {
                                    ushort[,,] x = a as ushort[,,];
                                    for (int i1 = 0; i1 < a.GetLength(0); i1++)
                                    {
                                        for (int i2 = 0; i2 < a.GetLength(1); i2++)
                                        {
                                            for (int i3 = 0; i3 < a.GetLength(2); i3++)
                                            { x[i1, i2, i3] = v; }
                                        }
                                    }
                                    break;
                                }
                            default:
                                throw new ArgumentException("Unsupported rank in AssignAll");
                        }
                        break;
                    }
                // Any other element type, such as bool, long, decimal, string or a class, is
                // filled through Array.SetValue. SetValue throws InvalidCastException when val
                // cannot be stored as that element type.
                default:
                    {
                        switch (a.Rank)
                        {
                            case 1:
                                {
                                    // The same val object goes into every slot. For a class
                                    // element type all slots then share one instance, so a change
                                    // made through one slot shows through all of them.
                                    for (int i1 = 0; i1 < a.Length; i1++) { a.SetValue(val, i1); }
                                    break;
                                }
                            case 2:
                                {
                                    for (int i1 = 0; i1 < a.GetLength(0); i1++)
                                    {
                                        for (int i2 = 0; i2 < a.GetLength(1); i2++)
                                        { a.SetValue(val,i1, i2); }
                                    }
                                    break;
                                }
                            case 3:
                                {
                                    for (int i1 = 0; i1 < a.GetLength(0); i1++)
                                    {
                                        for (int i2 = 0; i2 < a.GetLength(1); i2++)
                                        {
                                            for (int i3 = 0; i3 < a.GetLength(2); i3++)
                                            { a.SetValue(val, i1, i2, i3); }
                                        }
                                    }
                                    break;
                                }
                            default:
                                throw new ArgumentException("Unsupported rank in AssignAll");
                        }
                        break;
                    }

            }

        }

        /// <summary>
        /// Combines a with b element by element, writing func(a[i], b[i]) back into a; b is only
        /// read. It dispatches on both element types (any pair of byte, ushort, int, float, double:
        /// 25 pairs), then on the shared rank 1 to 3. The 'as' cast yields null unless T1 and T2
        /// equal a's and b's element types, and the first call then throws NullReferenceException;
        /// empty arrays never call it. Only ranks are compared, not lengths, and loops follow a, so
        /// a shorter b throws IndexOutOfRangeException midway, leaving a partly transformed.
        /// </summary>
        public static void TransformWith<T1,T2>(this Array a, Array b, Func<T1, T2, T1> func)
        {
            // Only b gets a null check with a message. A null a throws a plain
            // NullReferenceException from a.Rank on the next line.
            if (null == b) throw new NullReferenceException("Array is null in TransformWith");
            // Equal ranks are required because each branch casts both arrays to the same shape. A
            // rank-2 a paired with a rank-1 b would otherwise leave the cast of b null.
            if (a.Rank != b.Rank) throw new ArgumentException("Arguments of different rank in TransformWith");

            // st is the element type of the array being updated and ct that of the companion. The
            // outer switch branches on st, each inner switch on ct.
            Type st = a.GetType().GetElementType();
            Type ct = b.GetType().GetElementType();

            if (a.Rank < 1) throw new ArgumentException("Array has rank zero in TransformWith");
            if (a.Rank > 3) throw new ArgumentException("TransformWith not available for rank > 3");

            switch (Type.GetTypeCode(st))
            {
                // Int32 source: each f has the form Func<int, X, int>, so func must return an int
                // that goes straight back into a.
                case TypeCode.Int32:
                    {
                        switch (Type.GetTypeCode(ct))
                        {
                            case TypeCode.Int32:
                                {
                                    // Example: a = { 1, 2, 3 }, b = { 10, 20, 30 }, func (x, y) =>
                                    // x + y with T1 and T2 both int turns a into { 11, 22, 33 }.
                                    var f = func as Func<int, int, int>;
                                    switch (a.Rank)
                                    {
                                        case 1:
                                            {
                                                int[] s = a as int[];
                                                int[] c = b as int[];
                                                // Rank-1 loops are bounded by a.Length, so b needs
                                                // at least that many elements; any extra elements of
                                                // b are ignored.
                                                for (int i1 = 0; i1 < a.Length; i1++)
                                                {
                                                    s[i1] = f(s[i1], c[i1]);
                                                }
                                                break;
                                            }
                                        case 2:
                                            {
                                                int[,] s = a as int[,];
                                                int[,] c = b as int[,];
                                                // Rank-2 loops run over a's row and column counts,
                                                // and b is indexed with the same pair, so a [2, 3] a
                                                // needs a b with at least 2 rows and 3 columns.
                                                for (int i1 = 0; i1 < a.GetLength(0); i1++)
                                                {
                                                    for (int i2 = 0; i2 < a.GetLength(1); i2++)
                                                    {
                                                        s[i1, i2] = f(s[i1, i2], c[i1, i2]);
                                                    }
                                                }
                                                break;
                                            }
                                        case 3:
                                            {
                                                int[,,] s = a as int[,,];
                                                int[,,] c = b as int[,,];
                                                // Rank-3 loops nest dimensions 0, 1 and 2 in that
                                                // order, and both arrays are indexed with the same
                                                // triple.
                                                for (int i1 = 0; i1 < a.GetLength(0); i1++)
                                                {
                                                    for (int i2 = 0; i2 < a.GetLength(1); i2++)
                                                    {
                                                        for (int i3 = 0; i3 < a.GetLength(2); i3++)
                                                        {
                                                            // Each call receives only the current pair of
                                                            // values, never the indices, so func cannot depend
                                                            // on position or on neighbouring elements.
                                                            s[i1, i2, i3] = f(s[i1, i2, i3], c[i1, i2, i3]);
                                                        }
                                                    }
                                                }
                                                break;
                                            }
                                        default:
                                            throw new ArgumentException("Unsupported rank in TransformWith");
                                    }
                                    break;
                                }
                            case TypeCode.Double:
                                {
                                    // Int source, double companion: a = { 1, 2 }, b = { 0.5, 1.5 }
                                    // and func (x, y) => (int)(x * y) give 1 × 0.5 = 0.5,
                                    // truncated to 0, and 2 × 1.5 = 3, giving 3, so a becomes { 0,
                                    // 3 }. Any rounding is func's own choice.
                                    var f = func as Func<int, double, int>;
                                    switch (a.Rank)
                                    {
                                        case 1:
                                            {
                                                // s and c are the caller's arrays seen through their
                                                // concrete types, so each assignment to s changes a
                                                // directly.
                                                int[] s = a as int[];
                                                double[] c = b as double[];
                                                for (int i1 = 0; i1 < a.Length; i1++)
                                                {
                                                    s[i1] = f(s[i1], c[i1]);
                                                }
                                                break;
                                            }
                                        case 2:
                                            {
                                                int[,] s = a as int[,];
                                                double[,] c = b as double[,];
                                                for (int i1 = 0; i1 < a.GetLength(0); i1++)
                                                {
                                                    for (int i2 = 0; i2 < a.GetLength(1); i2++)
                                                    {
                                                        s[i1, i2] = f(s[i1, i2], c[i1, i2]);
                                                    }
                                                }
                                                break;
                                            }
                                        case 3:
                                            {
                                                int[,,] s = a as int[,,];
                                                double[,,] c = b as double[,,];
                                                for (int i1 = 0; i1 < a.GetLength(0); i1++)
                                                {
                                                    for (int i2 = 0; i2 < a.GetLength(1); i2++)
                                                    {
                                                        for (int i3 = 0; i3 < a.GetLength(2); i3++)
                                                        {
                                                            s[i1, i2, i3] = f(s[i1, i2, i3], c[i1, i2, i3]);
                                                        }
                                                    }
                                                }
                                                break;
                                            }
                                        default:
                                            throw new ArgumentException("Unsupported rank in TransformWith");
                                    }
                                    break;
                                }
                            case TypeCode.Single:
                                {
                                    // Int source, float companion: f must be Func<int, float,
                                    // int>, so calling with T2 = double on this pair leaves f
                                    // null.
                                    var f = func as Func<int, float, int>;
                                    switch (a.Rank)
                                    {
                                        case 1:
                                            {
                                                int[] s = a as int[];
                                                float[] c = b as float[];
                                                for (int i1 = 0; i1 < a.Length; i1++)
                                                {
                                                    s[i1] = f(s[i1], c[i1]);
                                                }
                                                break;
                                            }
                                        case 2:
                                            {
                                                // For a [2, 2] int a and a [2, 2] float b, element
                                                // [1, 0] receives f(a[1, 0], b[1, 0]); positions
                                                // never mix.
                                                int[,] s = a as int[,];
                                                float[,] c = b as float[,];
                                                for (int i1 = 0; i1 < a.GetLength(0); i1++)
                                                {
                                                    for (int i2 = 0; i2 < a.GetLength(1); i2++)
                                                    {
                                                        s[i1, i2] = f(s[i1, i2], c[i1, i2]);
                                                    }
                                                }
                                                break;
                                            }
                                        case 3:
                                            {
                                                int[,,] s = a as int[,,];
                                                float[,,] c = b as float[,,];
                                                for (int i1 = 0; i1 < a.GetLength(0); i1++)
                                                {
                                                    for (int i2 = 0; i2 < a.GetLength(1); i2++)
                                                    {
                                                        for (int i3 = 0; i3 < a.GetLength(2); i3++)
                                                        {
                                                            s[i1, i2, i3] = f(s[i1, i2, i3], c[i1, i2, i3]);
                                                        }
                                                    }
                                                }
                                                break;
                                            }
                                        default:
                                            throw new ArgumentException("Unsupported rank in TransformWith");
                                    }
                                    break;
                                }
                            case TypeCode.UInt16:
                                {
                                    // Int source, ushort companion: values from 0 to 65535 arrive
                                    // unchanged as func's second argument.
                                    var f = func as Func<int, ushort, int>;
                                    switch (a.Rank)
                                    {
                                        case 1:
                                            {
                                                int[] s = a as int[];
                                                ushort[] c = b as ushort[];
                                                for (int i1 = 0; i1 < a.Length; i1++)
                                                {
                                                    s[i1] = f(s[i1], c[i1]);
                                                }
                                                break;
                                            }
                                        case 2:
                                            {
                                                int[,] s = a as int[,];
                                                ushort[,] c = b as ushort[,];
                                                for (int i1 = 0; i1 < a.GetLength(0); i1++)
                                                {
                                                    for (int i2 = 0; i2 < a.GetLength(1); i2++)
                                                    {
                                                        s[i1, i2] = f(s[i1, i2], c[i1, i2]);
                                                    }
                                                }
                                                break;
                                            }
                                        case 3:
                                            {
                                                int[,,] s = a as int[,,];
                                                ushort[,,] c = b as ushort[,,];
                                                for (int i1 = 0; i1 < a.GetLength(0); i1++)
                                                {
                                                    for (int i2 = 0; i2 < a.GetLength(1); i2++)
                                                    {
                                                        for (int i3 = 0; i3 < a.GetLength(2); i3++)
                                                        {
                                                            s[i1, i2, i3] = f(s[i1, i2, i3], c[i1, i2, i3]);
                                                        }
                                                    }
                                                }
                                                break;
                                            }
                                        default:
                                            throw new ArgumentException("Unsupported rank in TransformWith");
                                    }
                                    break;
                                }
                            case TypeCode.Byte:
                                {
                                    // Int source, byte companion. With a byte mask in b, func (x,
                                    // y) => y == 0 ? 0 : x zeroes a wherever b is 0.
                                    var f = func as Func<int, byte, int>;
                                    switch (a.Rank)
                                    {
                                        case 1:
                                            {
                                                int[] s = a as int[];
                                                byte[] c = b as byte[];
                                                for (int i1 = 0; i1 < a.Length; i1++)
                                                {
                                                    s[i1] = f(s[i1], c[i1]);
                                                }
                                                break;
                                            }
                                        case 2:
                                            {
                                                int[,] s = a as int[,];
                                                byte[,] c = b as byte[,];
                                                for (int i1 = 0; i1 < a.GetLength(0); i1++)
                                                {
                                                    for (int i2 = 0; i2 < a.GetLength(1); i2++)
                                                    {
                                                        s[i1, i2] = f(s[i1, i2], c[i1, i2]);
                                                    }
                                                }
                                                break;
                                            }
                                        case 3:
                                            {
                                                int[,,] s = a as int[,,];
                                                byte[,,] c = b as byte[,,];
                                                for (int i1 = 0; i1 < a.GetLength(0); i1++)
                                                {
                                                    for (int i2 = 0; i2 < a.GetLength(1); i2++)
                                                    {
                                                        for (int i3 = 0; i3 < a.GetLength(2); i3++)
                                                        {
                                                            s[i1, i2, i3] = f(s[i1, i2, i3], c[i1, i2, i3]);
                                                        }
                                                    }
                                                }
                                                break;
                                            }
                                        default:
                                            throw new ArgumentException("Unsupported rank in TransformWith");
                                    }
                                    break;
                                }
                            // A companion of any other element type, such as long or bool, throws
                            // NotImplementedException before a is touched.
                            default:
                                throw new NotImplementedException("Unrecognized 2nd arg type in TransformWith");
                        }
                        break;
                    }
                // Double source: the same five companion types as the int branch, with every
                // result stored as a double.
                case TypeCode.Double:
                    {
                        switch (Type.GetTypeCode(ct))
                        {
                            case TypeCode.Int32:
                                {
                                    // Double source with int companion, for example func (x, y) =>
                                    // x * y scaling each double by the matching int.
                                    var f = func as Func<double, int, double>;
                                    switch (a.Rank)
                                    {
                                        case 1:
                                            {
                                                double[] s = a as double[];
                                                int[] c = b as int[];
                                                for (int i1 = 0; i1 < a.Length; i1++)
                                                {
                                                    s[i1] = f(s[i1], c[i1]);
                                                }
                                                break;
                                            }
                                        case 2:
                                            {
                                                double[,] s = a as double[,];
                                                int[,] c = b as int[,];
                                                for (int i1 = 0; i1 < a.GetLength(0); i1++)
                                                {
                                                    for (int i2 = 0; i2 < a.GetLength(1); i2++)
                                                    {
                                                        s[i1, i2] = f(s[i1, i2], c[i1, i2]);
                                                    }
                                                }
                                                break;
                                            }
                                        case 3:
                                            {
                                                double[,,] s = a as double[,,];
                                                int[,,] c = b as int[,,];
                                                for (int i1 = 0; i1 < a.GetLength(0); i1++)
                                                {
                                                    for (int i2 = 0; i2 < a.GetLength(1); i2++)
                                                    {
                                                        for (int i3 = 0; i3 < a.GetLength(2); i3++)
                                                        {
                                                            s[i1, i2, i3] = f(s[i1, i2, i3], c[i1, i2, i3]);
                                                        }
                                                    }
                                                }
                                                break;
                                            }
                                        default:
                                            throw new ArgumentException("Unsupported rank in TransformWith");
                                    }
                                    break;
                                }
                            case TypeCode.Double:
                                {
                                    // Double with double: func (x, y) => x - y on a = { 5.0, 1.0 }
                                    // and b = { 2.0, 4.0 } leaves a = { 3.0, -3.0 }.
                                    var f = func as Func<double, double, double>;
                                    switch (a.Rank)
                                    {
                                        case 1:
                                            {
                                                double[] s = a as double[];
                                                double[] c = b as double[];
                                                for (int i1 = 0; i1 < a.Length; i1++)
                                                {
                                                    s[i1] = f(s[i1], c[i1]);
                                                }
                                                break;
                                            }
                                        case 2:
                                            {
                                                double[,] s = a as double[,];
                                                double[,] c = b as double[,];
                                                for (int i1 = 0; i1 < a.GetLength(0); i1++)
                                                {
                                                    for (int i2 = 0; i2 < a.GetLength(1); i2++)
                                                    {
                                                        s[i1, i2] = f(s[i1, i2], c[i1, i2]);
                                                    }
                                                }
                                                break;
                                            }
                                        case 3:
                                            {
                                                double[,,] s = a as double[,,];
                                                double[,,] c = b as double[,,];
                                                for (int i1 = 0; i1 < a.GetLength(0); i1++)
                                                {
                                                    for (int i2 = 0; i2 < a.GetLength(1); i2++)
                                                    {
                                                        for (int i3 = 0; i3 < a.GetLength(2); i3++)
                                                        {
                                                            s[i1, i2, i3] = f(s[i1, i2, i3], c[i1, i2, i3]);
                                                        }
                                                    }
                                                }
                                                break;
                                            }
                                        default:
                                            throw new ArgumentException("Unsupported rank in TransformWith");
                                    }
                                    break;
                                }
                            case TypeCode.Single:
                                {
                                    // Double source, float companion; the float arrives as func's
                                    // second argument and the double result replaces a's element.
                                    var f = func as Func<double, float, double>;
                                    switch (a.Rank)
                                    {
                                        case 1:
                                            {
                                                double[] s = a as double[];
                                                float[] c = b as float[];
                                                for (int i1 = 0; i1 < a.Length; i1++)
                                                {
                                                    s[i1] = f(s[i1], c[i1]);
                                                }
                                                break;
                                            }
                                        case 2:
                                            {
                                                double[,] s = a as double[,];
                                                float[,] c = b as float[,];
                                                for (int i1 = 0; i1 < a.GetLength(0); i1++)
                                                {
                                                    for (int i2 = 0; i2 < a.GetLength(1); i2++)
                                                    {
                                                        s[i1, i2] = f(s[i1, i2], c[i1, i2]);
                                                    }
                                                }
                                                break;
                                            }
                                        case 3:
                                            {
                                                double[,,] s = a as double[,,];
                                                float[,,] c = b as float[,,];
                                                for (int i1 = 0; i1 < a.GetLength(0); i1++)
                                                {
                                                    for (int i2 = 0; i2 < a.GetLength(1); i2++)
                                                    {
                                                        for (int i3 = 0; i3 < a.GetLength(2); i3++)
                                                        {
                                                            s[i1, i2, i3] = f(s[i1, i2, i3], c[i1, i2, i3]);
                                                        }
                                                    }
                                                }
                                                break;
                                            }
                                        default:
                                            throw new ArgumentException("Unsupported rank in TransformWith");
                                    }
                                    break;
                                }
                            case TypeCode.UInt16:
                                {
                                    // Double with ushort, for example (x, y) => x / y. A 0 in b
                                    // produces infinity or NaN, which is stored as produced.
                                    var f = func as Func<double, ushort, double>;
                                    switch (a.Rank)
                                    {
                                        case 1:
                                            {
                                                double[] s = a as double[];
                                                ushort[] c = b as ushort[];
                                                for (int i1 = 0; i1 < a.Length; i1++)
                                                {
                                                    s[i1] = f(s[i1], c[i1]);
                                                }
                                                break;
                                            }
                                        case 2:
                                            {
                                                double[,] s = a as double[,];
                                                ushort[,] c = b as ushort[,];
                                                for (int i1 = 0; i1 < a.GetLength(0); i1++)
                                                {
                                                    for (int i2 = 0; i2 < a.GetLength(1); i2++)
                                                    {
                                                        s[i1, i2] = f(s[i1, i2], c[i1, i2]);
                                                    }
                                                }
                                                break;
                                            }
                                        case 3:
                                            {
                                                double[,,] s = a as double[,,];
                                                ushort[,,] c = b as ushort[,,];
                                                for (int i1 = 0; i1 < a.GetLength(0); i1++)
                                                {
                                                    for (int i2 = 0; i2 < a.GetLength(1); i2++)
                                                    {
                                                        for (int i3 = 0; i3 < a.GetLength(2); i3++)
                                                        {
                                                            s[i1, i2, i3] = f(s[i1, i2, i3], c[i1, i2, i3]);
                                                        }
                                                    }
                                                }
                                                break;
                                            }
                                        default:
                                            throw new ArgumentException("Unsupported rank in TransformWith");
                                    }
                                    break;
                                }
                            case TypeCode.Byte:
                                {
                                    // Double with byte; f must be Func<double, byte, double>, so
                                    // func receives the byte as it is, without any scaling.
                                    var f = func as Func<double, byte, double>;
                                    switch (a.Rank)
                                    {
                                        case 1:
                                            {
                                                double[] s = a as double[];
                                                byte[] c = b as byte[];
                                                for (int i1 = 0; i1 < a.Length; i1++)
                                                {
                                                    s[i1] = f(s[i1], c[i1]);
                                                }
                                                break;
                                            }
                                        case 2:
                                            {
                                                double[,] s = a as double[,];
                                                byte[,] c = b as byte[,];
                                                for (int i1 = 0; i1 < a.GetLength(0); i1++)
                                                {
                                                    for (int i2 = 0; i2 < a.GetLength(1); i2++)
                                                    {
                                                        s[i1, i2] = f(s[i1, i2], c[i1, i2]);
                                                    }
                                                }
                                                break;
                                            }
                                        case 3:
                                            {
                                                double[,,] s = a as double[,,];
                                                byte[,,] c = b as byte[,,];
                                                for (int i1 = 0; i1 < a.GetLength(0); i1++)
                                                {
                                                    for (int i2 = 0; i2 < a.GetLength(1); i2++)
                                                    {
                                                        for (int i3 = 0; i3 < a.GetLength(2); i3++)
                                                        {
                                                            s[i1, i2, i3] = f(s[i1, i2, i3], c[i1, i2, i3]);
                                                        }
                                                    }
                                                }
                                                break;
                                            }
                                        default:
                                            throw new ArgumentException("Unsupported rank in TransformWith");
                                    }
                                    break;
                                }
                            default:
                                throw new NotImplementedException("Unrecognized 2nd arg type in TransformWith");
                        }
                        break;
                    }
                // Byte source: func returns a byte, so any int arithmetic inside func has to be
                // cast back, for example (x, y) => (byte)Math.Min(255, x + y), which caps 200 +
                // 100 at 255.
                case TypeCode.Byte:
                    {
                        switch (Type.GetTypeCode(ct))
                        {
                            case TypeCode.Int32:
                                {
                                    // Byte with int companion: (x, y) => y > 0 ? x : (byte)0 keeps
                                    // a byte only where the int is positive, so { 7, 8 } with { 1,
                                    // 0 } becomes { 7, 0 }.
                                    var f = func as Func<byte, int, byte>;
                                    switch (a.Rank)
                                    {
                                        case 1:
                                            {
                                                byte[] s = a as byte[];
                                                int[] c = b as int[];
                                                for (int i1 = 0; i1 < a.Length; i1++)
                                                {
                                                    s[i1] = f(s[i1], c[i1]);
                                                }
                                                break;
                                            }
                                        case 2:
                                            {
                                                byte[,] s = a as byte[,];
                                                int[,] c = b as int[,];
                                                for (int i1 = 0; i1 < a.GetLength(0); i1++)
                                                {
                                                    for (int i2 = 0; i2 < a.GetLength(1); i2++)
                                                    {
                                                        s[i1, i2] = f(s[i1, i2], c[i1, i2]);
                                                    }
                                                }
                                                break;
                                            }
                                        case 3:
                                            {
                                                byte[,,] s = a as byte[,,];
                                                int[,,] c = b as int[,,];
                                                for (int i1 = 0; i1 < a.GetLength(0); i1++)
                                                {
                                                    for (int i2 = 0; i2 < a.GetLength(1); i2++)
                                                    {
                                                        for (int i3 = 0; i3 < a.GetLength(2); i3++)
                                                        {
                                                            s[i1, i2, i3] = f(s[i1, i2, i3], c[i1, i2, i3]);
                                                        }
                                                    }
                                                }
                                                break;
                                            }
                                        default:
                                            throw new ArgumentException("Unsupported rank in TransformWith");
                                    }
                                    break;
                                }
                            case TypeCode.Single:
                                {
                                    // Byte with float: a float result needs an explicit cast
                                    // inside func, such as (x, y) => (byte)(x * y).
                                    var f = func as Func<byte, float, byte>;
                                    switch (a.Rank)
                                    {
                                        case 1:
                                            {
                                                byte[] s = a as byte[];
                                                float[] c = b as float[];
                                                for (int i1 = 0; i1 < a.Length; i1++)
                                                {
                                                    s[i1] = f(s[i1], c[i1]);
                                                }
                                                break;
                                            }
                                        case 2:
                                            {
                                                byte[,] s = a as byte[,];
                                                float[,] c = b as float[,];
                                                for (int i1 = 0; i1 < a.GetLength(0); i1++)
                                                {
                                                    for (int i2 = 0; i2 < a.GetLength(1); i2++)
                                                    {
                                                        s[i1, i2] = f(s[i1, i2], c[i1, i2]);
                                                    }
                                                }
                                                break;
                                            }
                                        case 3:
                                            {
                                                byte[,,] s = a as byte[,,];
                                                float[,,] c = b as float[,,];
                                                for (int i1 = 0; i1 < a.GetLength(0); i1++)
                                                {
                                                    for (int i2 = 0; i2 < a.GetLength(1); i2++)
                                                    {
                                                        for (int i3 = 0; i3 < a.GetLength(2); i3++)
                                                        {
                                                            s[i1, i2, i3] = f(s[i1, i2, i3], c[i1, i2, i3]);
                                                        }
                                                    }
                                                }
                                                break;
                                            }
                                        default:
                                            throw new ArgumentException("Unsupported rank in TransformWith");
                                    }
                                    break;
                                }
                            case TypeCode.UInt16:
                                {
                                    // Byte with ushort; the loops have the same form as every
                                    // other pair, only the concrete types in the casts change.
                                    var f = func as Func<byte, ushort, byte>;
                                    switch (a.Rank)
                                    {
                                        case 1:
                                            {
                                                byte[] s = a as byte[];
                                                ushort[] c = b as ushort[];
                                                for (int i1 = 0; i1 < a.Length; i1++)
                                                {
                                                    s[i1] = f(s[i1], c[i1]);
                                                }
                                                break;
                                            }
                                        case 2:
                                            {
                                                byte[,] s = a as byte[,];
                                                ushort[,] c = b as ushort[,];
                                                for (int i1 = 0; i1 < a.GetLength(0); i1++)
                                                {
                                                    for (int i2 = 0; i2 < a.GetLength(1); i2++)
                                                    {
                                                        s[i1, i2] = f(s[i1, i2], c[i1, i2]);
                                                    }
                                                }
                                                break;
                                            }
                                        case 3:
                                            {
                                                byte[,,] s = a as byte[,,];
                                                ushort[,,] c = b as ushort[,,];
                                                for (int i1 = 0; i1 < a.GetLength(0); i1++)
                                                {
                                                    for (int i2 = 0; i2 < a.GetLength(1); i2++)
                                                    {
                                                        for (int i3 = 0; i3 < a.GetLength(2); i3++)
                                                        {
                                                            s[i1, i2, i3] = f(s[i1, i2, i3], c[i1, i2, i3]);
                                                        }
                                                    }
                                                }
                                                break;
                                            }
                                        default:
                                            throw new ArgumentException("Unsupported rank in TransformWith");
                                    }
                                    break;
                                }
                            case TypeCode.Double:
                                {
                                    // Byte with double: f is Func<byte, double, byte>, so calling
                                    // TransformWith<byte, float> on this pair leaves f null.
                                    var f = func as Func<byte, double, byte>;
                                    switch (a.Rank)
                                    {
                                        case 1:
                                            {
                                                byte[] s = a as byte[];
                                                double[] c = b as double[];
                                                for (int i1 = 0; i1 < a.Length; i1++)
                                                {
                                                    s[i1] = f(s[i1], c[i1]);
                                                }
                                                break;
                                            }
                                        case 2:
                                            {
                                                byte[,] s = a as byte[,];
                                                double[,] c = b as double[,];
                                                for (int i1 = 0; i1 < a.GetLength(0); i1++)
                                                {
                                                    for (int i2 = 0; i2 < a.GetLength(1); i2++)
                                                    {
                                                        s[i1, i2] = f(s[i1, i2], c[i1, i2]);
                                                    }
                                                }
                                                break;
                                            }
                                        case 3:
                                            {
                                                byte[,,] s = a as byte[,,];
                                                double[,,] c = b as double[,,];
                                                for (int i1 = 0; i1 < a.GetLength(0); i1++)
                                                {
                                                    for (int i2 = 0; i2 < a.GetLength(1); i2++)
                                                    {
                                                        for (int i3 = 0; i3 < a.GetLength(2); i3++)
                                                        {
                                                            s[i1, i2, i3] = f(s[i1, i2, i3], c[i1, i2, i3]);
                                                        }
                                                    }
                                                }
                                                break;
                                            }
                                        default:
                                            throw new ArgumentException("Unsupported rank in TransformWith");
                                    }
                                    break;
                                }
                            case TypeCode.Byte:
                                {
                                    // Byte with byte: func (x, y) => (byte)Math.Min(255, x + y) on
                                    // { 200, 10 } and { 100, 5 } yields { 255, 15 }.
                                    var f = func as Func<byte, byte, byte>;
                                    switch (a.Rank)
                                    {
                                        case 1:
                                            {
                                                byte[] s = a as byte[];
                                                byte[] c = b as byte[];
                                                for (int i1 = 0; i1 < a.Length; i1++)
                                                {
                                                    s[i1] = f(s[i1], c[i1]);
                                                }
                                                break;
                                            }
                                        case 2:
                                            {
                                                byte[,] s = a as byte[,];
                                                byte[,] c = b as byte[,];
                                                for (int i1 = 0; i1 < a.GetLength(0); i1++)
                                                {
                                                    for (int i2 = 0; i2 < a.GetLength(1); i2++)
                                                    {
                                                        s[i1, i2] = f(s[i1, i2], c[i1, i2]);
                                                    }
                                                }
                                                break;
                                            }
                                        case 3:
                                            {
                                                byte[,,] s = a as byte[,,];
                                                byte[,,] c = b as byte[,,];
                                                for (int i1 = 0; i1 < a.GetLength(0); i1++)
                                                {
                                                    for (int i2 = 0; i2 < a.GetLength(1); i2++)
                                                    {
                                                        for (int i3 = 0; i3 < a.GetLength(2); i3++)
                                                        {
                                                            s[i1, i2, i3] = f(s[i1, i2, i3], c[i1, i2, i3]);
                                                        }
                                                    }
                                                }
                                                break;
                                            }
                                        default:
                                            throw new ArgumentException("Unsupported rank in TransformWith");
                                    }
                                    break;
                                }
                            default:
                                throw new NotImplementedException("Unrecognized 2nd arg type in TransformWith");
                        }
                        break;
                    }
                // Single source: all five companion types are handled, in the order Int32, Byte,
                // UInt16, Double, Single.
                case TypeCode.Single:
                    {
                        switch (Type.GetTypeCode(ct))
                        {
                            case TypeCode.Int32:
                                {
                                    // Float with int, for example (x, y) => x + y adding an int
                                    // offset. The int converts to float inside func, so integers
                                    // beyond 2^24 may round.
                                    var f = func as Func<float, int, float>;
                                    switch (a.Rank)
                                    {
                                        case 1:
                                            {
                                                float[] s = a as float[];
                                                int[] c = b as int[];
                                                for (int i1 = 0; i1 < a.Length; i1++)
                                                {
                                                    s[i1] = f(s[i1], c[i1]);
                                                }
                                                break;
                                            }
                                        case 2:
                                            {
                                                float[,] s = a as float[,];
                                                int[,] c = b as int[,];
                                                for (int i1 = 0; i1 < a.GetLength(0); i1++)
                                                {
                                                    for (int i2 = 0; i2 < a.GetLength(1); i2++)
                                                    {
                                                        s[i1, i2] = f(s[i1, i2], c[i1, i2]);
                                                    }
                                                }
                                                break;
                                            }
                                        case 3:
                                            {
                                                float[,,] s = a as float[,,];
                                                int[,,] c = b as int[,,];
                                                for (int i1 = 0; i1 < a.GetLength(0); i1++)
                                                {
                                                    for (int i2 = 0; i2 < a.GetLength(1); i2++)
                                                    {
                                                        for (int i3 = 0; i3 < a.GetLength(2); i3++)
                                                        {
                                                            s[i1, i2, i3] = f(s[i1, i2, i3], c[i1, i2, i3]);
                                                        }
                                                    }
                                                }
                                                break;
                                            }
                                        default:
                                            throw new ArgumentException("Unsupported rank in AssignAll");
                                    }
                                    break;
                                }
                            case TypeCode.Byte:
                                {
                                    // Float with byte: (x, y) => y > 127 ? x : 0f keeps a float
                                    // only where the matching byte exceeds 127.
                                    var f = func as Func<float, byte, float>;
                                    switch (a.Rank)
                                    {
                                        case 1:
                                            {
                                                float[] s = a as float[];
                                                byte[] c = b as byte[];
                                                for (int i1 = 0; i1 < a.Length; i1++)
                                                {
                                                    s[i1] = f(s[i1], c[i1]);
                                                }
                                                break;
                                            }
                                        case 2:
                                            {
                                                float[,] s = a as float[,];
                                                byte[,] c = b as byte[,];
                                                for (int i1 = 0; i1 < a.GetLength(0); i1++)
                                                {
                                                    for (int i2 = 0; i2 < a.GetLength(1); i2++)
                                                    {
                                                        s[i1, i2] = f(s[i1, i2], c[i1, i2]);
                                                    }
                                                }
                                                break;
                                            }
                                        case 3:
                                            {
                                                float[,,] s = a as float[,,];
                                                byte[,,] c = b as byte[,,];
                                                for (int i1 = 0; i1 < a.GetLength(0); i1++)
                                                {
                                                    for (int i2 = 0; i2 < a.GetLength(1); i2++)
                                                    {
                                                        for (int i3 = 0; i3 < a.GetLength(2); i3++)
                                                        {
                                                            s[i1, i2, i3] = f(s[i1, i2, i3], c[i1, i2, i3]);
                                                        }
                                                    }
                                                }
                                                break;
                                            }
                                        default:
                                            throw new ArgumentException("Unsupported rank in AssignAll");
                                    }
                                    break;
                                }
                            case TypeCode.UInt16:
                                {
                                    // Float source, ushort companion; func receives the ushort
                                    // unchanged and must return a float.
                                    var f = func as Func<float, ushort, float>;
                                    switch (a.Rank)
                                    {
                                        case 1:
                                            {
                                                float[] s = a as float[];
                                                ushort[] c = b as ushort[];
                                                for (int i1 = 0; i1 < a.Length; i1++)
                                                {
                                                    s[i1] = f(s[i1], c[i1]);
                                                }
                                                break;
                                            }
                                        case 2:
                                            {
                                                float[,] s = a as float[,];
                                                ushort[,] c = b as ushort[,];
                                                for (int i1 = 0; i1 < a.GetLength(0); i1++)
                                                {
                                                    for (int i2 = 0; i2 < a.GetLength(1); i2++)
                                                    {
                                                        s[i1, i2] = f(s[i1, i2], c[i1, i2]);
                                                    }
                                                }
                                                break;
                                            }
                                        case 3:
                                            {
                                                float[,,] s = a as float[,,];
                                                ushort[,,] c = b as ushort[,,];
                                                for (int i1 = 0; i1 < a.GetLength(0); i1++)
                                                {
                                                    for (int i2 = 0; i2 < a.GetLength(1); i2++)
                                                    {
                                                        for (int i3 = 0; i3 < a.GetLength(2); i3++)
                                                        {
                                                            s[i1, i2, i3] = f(s[i1, i2, i3], c[i1, i2, i3]);
                                                        }
                                                    }
                                                }
                                                break;
                                            }
                                        default:
                                            throw new ArgumentException("Unsupported rank in AssignAll");
                                    }
                                    break;
                                }
                            case TypeCode.Double:
                                {
                                    // Float with double: func returns a float, so a double result
                                    // must be narrowed inside func, for example (x, y) =>
                                    // (float)(x * y).
                                    var f = func as Func<float, double, float>;
                                    switch (a.Rank)
                                    {
                                        case 1:
                                            {
                                                float[] s = a as float[];
                                                double[] c = b as double[];
                                                for (int i1 = 0; i1 < a.Length; i1++)
                                                {
                                                    s[i1] = f(s[i1], c[i1]);
                                                }
                                                break;
                                            }
                                        case 2:
                                            {
                                                float[,] s = a as float[,];
                                                double[,] c = b as double[,];
                                                for (int i1 = 0; i1 < a.GetLength(0); i1++)
                                                {
                                                    for (int i2 = 0; i2 < a.GetLength(1); i2++)
                                                    {
                                                        s[i1, i2] = f(s[i1, i2], c[i1, i2]);
                                                    }
                                                }
                                                break;
                                            }
                                        case 3:
                                            {
                                                float[,,] s = a as float[,,];
                                                double[,,] c = b as double[,,];
                                                for (int i1 = 0; i1 < a.GetLength(0); i1++)
                                                {
                                                    for (int i2 = 0; i2 < a.GetLength(1); i2++)
                                                    {
                                                        for (int i3 = 0; i3 < a.GetLength(2); i3++)
                                                        {
                                                            s[i1, i2, i3] = f(s[i1, i2, i3], c[i1, i2, i3]);
                                                        }
                                                    }
                                                }
                                                break;
                                            }
                                        default:
                                            throw new ArgumentException("Unsupported rank in AssignAll");
                                    }
                                    break;
                                }
                            case TypeCode.Single:
                                {
                                    // Float with float: (x, y) => Math.Max(x, y) on { 1f, 5f } and
                                    // { 3f, 2f } gives { 3f, 5f }.
                                    var f = func as Func<float, float, float>;
                                    switch (a.Rank)
                                    {
                                        case 1:
                                            {
                                                float[] s = a as float[];
                                                float[] c = b as float[];
                                                for (int i1 = 0; i1 < a.Length; i1++)
                                                {
                                                    s[i1] = f(s[i1], c[i1]);
                                                }
                                                break;
                                            }
                                        case 2:
                                            {
                                                float[,] s = a as float[,];
                                                float[,] c = b as float[,];
                                                for (int i1 = 0; i1 < a.GetLength(0); i1++)
                                                {
                                                    for (int i2 = 0; i2 < a.GetLength(1); i2++)
                                                    {
                                                        s[i1, i2] = f(s[i1, i2], c[i1, i2]);
                                                    }
                                                }
                                                break;
                                            }
                                        case 3:
                                            {
                                                float[,,] s = a as float[,,];
                                                float[,,] c = b as float[,,];
                                                for (int i1 = 0; i1 < a.GetLength(0); i1++)
                                                {
                                                    for (int i2 = 0; i2 < a.GetLength(1); i2++)
                                                    {
                                                        for (int i3 = 0; i3 < a.GetLength(2); i3++)
                                                        {
                                                            s[i1, i2, i3] = f(s[i1, i2, i3], c[i1, i2, i3]);
                                                        }
                                                    }
                                                }
                                                break;
                                            }
                                        default:
                                            throw new ArgumentException("Unsupported rank in AssignAll");
                                    }
                                    break;
                                }
                            default:
                                throw new NotImplementedException("Unrecognized 2nd arg type in TransformWith");
                        }
                        break;
                    }
                // UInt16 source: func returns a ushort, which the loop stores unchanged.
                case TypeCode.UInt16:
                    {
                        switch (Type.GetTypeCode(ct))
                        {
                            case TypeCode.Int32:
                                {
                                    // Ushort with int: (x, y) => (ushort)Math.Max(0, x + y) adds a
                                    // signed offset and clamps below at 0.
                                    var f = func as Func<ushort, int, ushort>;
                                    switch (a.Rank)
                                    {
                                        case 1:
                                            {
                                                ushort[] s = a as ushort[];
                                                int[] c = b as int[];
                                                for (int i1 = 0; i1 < a.Length; i1++)
                                                {
                                                    s[i1] = f(s[i1], c[i1]);
                                                }
                                                break;
                                            }
                                        case 2:
                                            {
                                                ushort[,] s = a as ushort[,];
                                                int[,] c = b as int[,];
                                                for (int i1 = 0; i1 < a.GetLength(0); i1++)
                                                {
                                                    for (int i2 = 0; i2 < a.GetLength(1); i2++)
                                                    {
                                                        s[i1, i2] = f(s[i1, i2], c[i1, i2]);
                                                    }
                                                }
                                                break;
                                            }
                                        case 3:
                                            {
                                                ushort[,,] s = a as ushort[,,];
                                                int[,,] c = b as int[,,];
                                                for (int i1 = 0; i1 < a.GetLength(0); i1++)
                                                {
                                                    for (int i2 = 0; i2 < a.GetLength(1); i2++)
                                                    {
                                                        for (int i3 = 0; i3 < a.GetLength(2); i3++)
                                                        {
                                                            s[i1, i2, i3] = f(s[i1, i2, i3], c[i1, i2, i3]);
                                                        }
                                                    }
                                                }
                                                break;
                                            }
                                        default:
                                            throw new ArgumentException("Unsupported rank in TransformWith");
                                    }
                                    break;
                                }
                            case TypeCode.Byte:
                                {
                                    // Ushort source, byte companion; f is Func<ushort, byte,
                                    // ushort>.
                                    var f = func as Func<ushort, byte, ushort>;
                                    switch (a.Rank)
                                    {
                                        case 1:
                                            {
                                                ushort[] s = a as ushort[];
                                                byte[] c = b as byte[];
                                                for (int i1 = 0; i1 < a.Length; i1++)
                                                {
                                                    s[i1] = f(s[i1], c[i1]);
                                                }
                                                break;
                                            }
                                        case 2:
                                            {
                                                ushort[,] s = a as ushort[,];
                                                byte[,] c = b as byte[,];
                                                for (int i1 = 0; i1 < a.GetLength(0); i1++)
                                                {
                                                    for (int i2 = 0; i2 < a.GetLength(1); i2++)
                                                    {
                                                        s[i1, i2] = f(s[i1, i2], c[i1, i2]);
                                                    }
                                                }
                                                break;
                                            }
                                        case 3:
                                            {
                                                ushort[,,] s = a as ushort[,,];
                                                byte[,,] c = b as byte[,,];
                                                for (int i1 = 0; i1 < a.GetLength(0); i1++)
                                                {
                                                    for (int i2 = 0; i2 < a.GetLength(1); i2++)
                                                    {
                                                        for (int i3 = 0; i3 < a.GetLength(2); i3++)
                                                        {
                                                            s[i1, i2, i3] = f(s[i1, i2, i3], c[i1, i2, i3]);
                                                        }
                                                    }
                                                }
                                                break;
                                            }
                                        default:
                                            throw new ArgumentException("Unsupported rank in TransformWith");
                                    }
                                    break;
                                }
                            case TypeCode.Single:
                                {
                                    // Ushort with float, for example (x, y) => (ushort)(x * y)
                                    // applying a per-element gain.
                                    var f = func as Func<ushort, float, ushort>;
                                    switch (a.Rank)
                                    {
                                        case 1:
                                            {
                                                ushort[] s = a as ushort[];
                                                float[] c = b as float[];
                                                for (int i1 = 0; i1 < a.Length; i1++)
                                                {
                                                    s[i1] = f(s[i1], c[i1]);
                                                }
                                                break;
                                            }
                                        case 2:
                                            {
                                                ushort[,] s = a as ushort[,];
                                                float[,] c = b as float[,];
                                                for (int i1 = 0; i1 < a.GetLength(0); i1++)
                                                {
                                                    for (int i2 = 0; i2 < a.GetLength(1); i2++)
                                                    {
                                                        s[i1, i2] = f(s[i1, i2], c[i1, i2]);
                                                    }
                                                }
                                                break;
                                            }
                                        case 3:
                                            {
                                                ushort[,,] s = a as ushort[,,];
                                                float[,,] c = b as float[,,];
                                                for (int i1 = 0; i1 < a.GetLength(0); i1++)
                                                {
                                                    for (int i2 = 0; i2 < a.GetLength(1); i2++)
                                                    {
                                                        for (int i3 = 0; i3 < a.GetLength(2); i3++)
                                                        {
                                                            s[i1, i2, i3] = f(s[i1, i2, i3], c[i1, i2, i3]);
                                                        }
                                                    }
                                                }
                                                break;
                                            }
                                        default:
                                            throw new ArgumentException("Unsupported rank in TransformWith");
                                    }
                                    break;
                                }
                            case TypeCode.Double:
                                {
                                    // Ushort source, double companion; f is Func<ushort, double,
                                    // ushort>, so any double arithmetic must be cast back to
                                    // ushort inside func.
                                    var f = func as Func<ushort, double, ushort>;
                                    switch (a.Rank)
                                    {
                                        case 1:
                                            {
                                                ushort[] s = a as ushort[];
                                                double[] c = b as double[];
                                                for (int i1 = 0; i1 < a.Length; i1++)
                                                {
                                                    s[i1] = f(s[i1], c[i1]);
                                                }
                                                break;
                                            }
                                        case 2:
                                            {
                                                ushort[,] s = a as ushort[,];
                                                double[,] c = b as double[,];
                                                for (int i1 = 0; i1 < a.GetLength(0); i1++)
                                                {
                                                    for (int i2 = 0; i2 < a.GetLength(1); i2++)
                                                    {
                                                        s[i1, i2] = f(s[i1, i2], c[i1, i2]);
                                                    }
                                                }
                                                break;
                                            }
                                        case 3:
                                            {
                                                ushort[,,] s = a as ushort[,,];
                                                double[,,] c = b as double[,,];
                                                for (int i1 = 0; i1 < a.GetLength(0); i1++)
                                                {
                                                    for (int i2 = 0; i2 < a.GetLength(1); i2++)
                                                    {
                                                        for (int i3 = 0; i3 < a.GetLength(2); i3++)
                                                        {
                                                            s[i1, i2, i3] = f(s[i1, i2, i3], c[i1, i2, i3]);
                                                        }
                                                    }
                                                }
                                                break;
                                            }
                                        default:
                                            throw new ArgumentException("Unsupported rank in TransformWith");
                                    }
                                    break;
                                }
                            case TypeCode.UInt16:
                                {
                                    // Ushort with ushort: (x, y) => (ushort)(x > y ? x - y : 0)
                                    // applied to { 100, 5 } and { 30, 9 } gives { 70, 0 }.
                                    var f = func as Func<ushort, ushort, ushort>;
                                    switch (a.Rank)
                                    {
                                        case 1:
                                            {
                                                ushort[] s = a as ushort[];
                                                ushort[] c = b as ushort[];
                                                for (int i1 = 0; i1 < a.Length; i1++)
                                                {
                                                    s[i1] = f(s[i1], c[i1]);
                                                }
                                                break;
                                            }
                                        case 2:
                                            {
                                                ushort[,] s = a as ushort[,];
                                                ushort[,] c = b as ushort[,];
                                                for (int i1 = 0; i1 < a.GetLength(0); i1++)
                                                {
                                                    for (int i2 = 0; i2 < a.GetLength(1); i2++)
                                                    {
                                                        s[i1, i2] = f(s[i1, i2], c[i1, i2]);
                                                    }
                                                }
                                                break;
                                            }
                                        case 3:
                                            {
                                                ushort[,,] s = a as ushort[,,];
                                                ushort[,,] c = b as ushort[,,];
                                                for (int i1 = 0; i1 < a.GetLength(0); i1++)
                                                {
                                                    for (int i2 = 0; i2 < a.GetLength(1); i2++)
                                                    {
                                                        for (int i3 = 0; i3 < a.GetLength(2); i3++)
                                                        {
                                                            s[i1, i2, i3] = f(s[i1, i2, i3], c[i1, i2, i3]);
                                                        }
                                                    }
                                                }
                                                break;
                                            }
                                        default:
                                            throw new ArgumentException("Unsupported rank in TransformWith");
                                    }
                                    break;
                                }
                            default:
                                throw new NotImplementedException("Unrecognized 2nd arg type in TransformWith");
                        }
                        break;
                    }
                // A source element type outside the five recognised ones throws ArgumentException
                // before b's type is examined.
                default:
                    throw new ArgumentException("Unrecognized type in TransformWith");
            }
        }

        /// <summary>
        /// Applies func to every element of a rank 1, 2 or 3 array and stores the result in place.
        /// As in TransformWith, dispatch is on the element type and the delegate is cast with 'as',
        /// so T must equal the element type. Transform&lt;double&gt; on a float array leaves f
        /// null, and the first call throws NullReferenceException. Example: an int[] { 1, 2, 3 }
        /// with x =&gt; x * x becomes { 1, 4, 9 }.
        /// </summary>
        public static void Transform<T>(this Array a, Func<T,T> func)
        {
            // Nothing checks a for null before this line, so a null array throws
            // NullReferenceException from GetType.
            Type t = a.GetType().GetElementType();

            if (a.Rank < 1) throw new ArgumentException("Array has rank zero in Transform");
            // Ranks above 3 are rejected because the loops below are written only for ranks 1 to
            // 3.
            if (a.Rank > 3) throw new ArgumentException("Transform not available for rank > 3");

            switch (Type.GetTypeCode(t))
            {
                case TypeCode.Int32:
                    {
                        // When T is not int the cast gives null, which only shows at the first
                        // element call. An empty array therefore completes without error for any
                        // T.
                        var f = func as Func<int, int>;
                        switch (a.Rank)
                        {
                            case 1:
                                {
                                    int[] s = a as int[];
                                    // s is the same object as a, so writing through s is the
                                    // in-place update; rank 1 is bounded by a.Length.
                                    for (int i1 = 0; i1 < a.Length; i1++)
                                    {
                                        s[i1] = f(s[i1]);
                                    }
                                    break;
                                }
                            case 2:
                                {
                                    int[,] s = a as int[,];
                                    // Row-major walk that calls func once per element, so x => x +
                                    // 1 adds exactly 1 to each element.
                                    for (int i1 = 0; i1 < a.GetLength(0); i1++)
                                    {
                                        for (int i2 = 0; i2 < a.GetLength(1); i2++)
                                        {
                                            s[i1, i2] = f(s[i1, i2]);
                                        }
                                    }
                                    break;
                                }
                            case 3:
                                {
                                    // Rank-3 loops nest dimensions 0, 1 and 2; a [2, 2, 2] array
                                    // gets eight calls.
                                    int[,,] s = a as int[,,];
                                    for (int i1 = 0; i1 < a.GetLength(0); i1++)
                                    {
                                        for (int i2 = 0; i2 < a.GetLength(1); i2++)
                                        {
                                            for (int i3 = 0; i3 < a.GetLength(2); i3++)
                                            {
                                                s[i1, i2, i3] = f(s[i1, i2, i3]);
                                            }
                                        }
                                    }
                                    break;
                                }
                            default:
                                throw new ArgumentException("Unsupported rank in Transform");
                        }
                        break;
                    }
                case TypeCode.Double:
                    {
                        // Double branch: for example x => Math.Sqrt(x) turns { 4.0, 9.0 } into {
                        // 2.0, 3.0 }, and any NaN result is stored as it comes.
                        var f = func as Func<double, double>;
                        switch (a.Rank)
                        {
                            case 1:
                                {
                                    double[] s = a as double[];
                                    for (int i1 = 0; i1 < a.Length; i1++)
                                    {
                                        s[i1] = f(s[i1]);
                                    }
                                    break;
                                }
                            case 2:
                                {
                                    double[,] s = a as double[,];
                                    for (int i1 = 0; i1 < a.GetLength(0); i1++)
                                    {
                                        for (int i2 = 0; i2 < a.GetLength(1); i2++)
                                        {
                                            s[i1, i2] = f(s[i1, i2]);
                                        }
                                    }
                                    break;
                                }
                            case 3:
                                {
                                    double[,,] s = a as double[,,];
                                    for (int i1 = 0; i1 < a.GetLength(0); i1++)
                                    {
                                        for (int i2 = 0; i2 < a.GetLength(1); i2++)
                                        {
                                            for (int i3 = 0; i3 < a.GetLength(2); i3++)
                                            {
                                                s[i1, i2, i3] = f(s[i1, i2, i3]);
                                            }
                                        }
                                    }
                                    break;
                                }
                            default:
                                throw new ArgumentException("Unsupported rank in Transform");
                        }
                        break;
                    }
                case TypeCode.Byte:
                    {
                        // Byte branch: func must return a byte, for example x => (byte)(255 - x),
                        // which turns { 0, 200 } into { 255, 55 }.
                        var f = func as Func<byte, byte>;
                        switch (a.Rank)
                        {
                            case 1:
                                {
                                    byte[] s = a as byte[];
                                    for (int i1 = 0; i1 < a.Length; i1++)
                                    {
                                        s[i1] = f(s[i1]);
                                    }
                                    break;
                                }
                            case 2:
                                {
                                    byte[,] s = a as byte[,];
                                    for (int i1 = 0; i1 < a.GetLength(0); i1++)
                                    {
                                        for (int i2 = 0; i2 < a.GetLength(1); i2++)
                                        {
                                            s[i1, i2] = f(s[i1, i2]);
                                        }
                                    }
                                    break;
                                }
                            case 3:
                                {
                                    byte[,,] s = a as byte[,,];
                                    for (int i1 = 0; i1 < a.GetLength(0); i1++)
                                    {
                                        for (int i2 = 0; i2 < a.GetLength(1); i2++)
                                        {
                                            for (int i3 = 0; i3 < a.GetLength(2); i3++)
                                            {
                                                s[i1, i2, i3] = f(s[i1, i2, i3]);
                                            }
                                        }
                                    }
                                    break;
                                }
                            default:
                                throw new ArgumentException("Unsupported rank in Transform");
                        }
                        break;
                    }
                case TypeCode.Single:
                    {
                        // Float branch, for example x => x * 0.5f halving every element.
                        var f = func as Func<float, float>;
                        switch (a.Rank)
                        {
                            case 1:
                                {
                                    float[] s = a as float[];
                                    for (int i1 = 0; i1 < a.Length; i1++)
                                    {
                                        s[i1] = f(s[i1]);
                                    }
                                    break;
                                }
                            case 2:
                                {
                                    float[,] s = a as float[,];
                                    for (int i1 = 0; i1 < a.GetLength(0); i1++)
                                    {
                                        for (int i2 = 0; i2 < a.GetLength(1); i2++)
                                        {
                                            s[i1, i2] = f(s[i1, i2]);
                                        }
                                    }
                                    break;
                                }
                            case 3:
                                {
                                    float[,,] s = a as float[,,];
                                    for (int i1 = 0; i1 < a.GetLength(0); i1++)
                                    {
                                        for (int i2 = 0; i2 < a.GetLength(1); i2++)
                                        {
                                            for (int i3 = 0; i3 < a.GetLength(2); i3++)
                                            {
                                                s[i1, i2, i3] = f(s[i1, i2, i3]);
                                            }
                                        }
                                    }
                                    break;
                                }
                            default:
                                throw new ArgumentException("Unsupported rank in Transform");
                        }
                        break;
                    }
                case TypeCode.UInt16:
                    {
                        // Ushort branch, for example x => (ushort)(x >> 4), which maps 4096 to
                        // 256.
                        var f = func as Func<ushort, ushort>;
                        switch (a.Rank)
                        {
                            case 1:
                                {
                                    ushort[] s = a as ushort[];
                                    for (int i1 = 0; i1 < a.Length; i1++)
                                    {
                                        s[i1] = f(s[i1]);
                                    }
                                    break;
                                }
                            case 2:
                                {
                                    ushort[,] s = a as ushort[,];
                                    for (int i1 = 0; i1 < a.GetLength(0); i1++)
                                    {
                                        for (int i2 = 0; i2 < a.GetLength(1); i2++)
                                        {
                                            s[i1, i2] = f(s[i1, i2]);
                                        }
                                    }
                                    break;
                                }
                            case 3:
                                {
                                    ushort[,,] s = a as ushort[,,];
                                    for (int i1 = 0; i1 < a.GetLength(0); i1++)
                                    {
                                        for (int i2 = 0; i2 < a.GetLength(1); i2++)
                                        {
                                            for (int i3 = 0; i3 < a.GetLength(2); i3++)
                                            {
                                                s[i1, i2, i3] = f(s[i1, i2, i3]);
                                            }
                                        }
                                    }
                                    break;
                                }
                            default:
                                throw new ArgumentException("Unsupported rank in Transform");
                        }
                        break;
                    }
                default:
                    // Element types other than int, double, byte, float and ushort throw
                    // ArgumentException without changing the array.
                    throw new ArgumentException("Unrecognized type in Transform");
            }
        }

        /// <summary>
        /// Unboxes val by its exact runtime type and widens it to double, so a boxed (ushort)7
        /// gives 7.0 and a boxed 2.5f gives 2.5. Only byte, ushort, float, double and int are
        /// accepted; a boxed long, decimal or short throws ArgumentException, and a null val throws
        /// NullReferenceException from GetType. Each accepted type converts to double without loss.
        /// </summary>
        public static double ValFromObject(object val)
        {
            switch (Type.GetTypeCode(val.GetType()))
            {
                case TypeCode.Byte:
                    {
                        return (byte)val;
                    }
                case TypeCode.UInt16:
                    {
                        return (ushort)val;
                    }
                case TypeCode.Single:
                    {
                        return (float)val;
                    }
                case TypeCode.Double:
                    {
                        return (double)val;
                    }
                case TypeCode.Int32:
                    {
                        return (int)val;
                    }
                default:
                    throw new ArgumentException("Unexpected argument type ValFromObject");
            }
        }

        /// <summary>
        /// Turns a square rank-2 array into a diagonal matrix in place. Every element is zeroed
        /// through AssignAll, then [i, i] is set to val for each i. val can be any type
        /// ValFromObject accepts; it passes through double and is then converted to the element
        /// type. A float[3, 3] with val 2 gets 2 on the diagonal and 0 elsewhere.
        /// </summary>
        public static void MakeDiagonal(this Array a, object val)
        {
            if (null == a) throw new NullReferenceException("Array null in MakeDiagonal");
            if (2 != a.Rank) throw new ArgumentException("Array not rank 2 in MakeDiagonal");
            // A non-square array is refused before any element changes. For a [3, 2] array the
            // diagonal loop would reach x[2, 2], outside the second dimension.
            if (a.GetLength(0) != a.GetLength(1)) throw new ArgumentException
                    ("MakeDiagonal method called on non-square array");
            // The conversion happens before the array is touched, so an unsupported val type
            // throws while the array still holds its old values.
            double v = ValFromObject(val);

            switch (Type.GetTypeCode(a.GetType().GetElementType()))
            {
                case TypeCode.Double:
                    {
                        // The zero is cast to double so that AssignAll's double branch can unbox
                        // it; a bare 0 would be a boxed int and throw InvalidCastException.
                        AssignAll(a, (double)0);
                        var x = a as double[,];
                        for (int i1 = 0; i1 < a.GetLength(0); i1++)
                        { x[i1, i1] = v; }
                        break;
                    }
                case TypeCode.Single:
                    {
                        // (float)0 for the same reason: AssignAll's float branch unboxes to float
                        // exactly.
                        AssignAll(a, (float)0);
                        var x = a as float[,];
                        var vf = (float)v;
                        for (int i1 = 0; i1 < a.GetLength(0); i1++)
                        { x[i1, i1] = vf; }
                        break;
                    }
                case TypeCode.Byte:
                    {
                        // (byte)0 matches AssignAll's byte branch; vb below is the double value
                        // narrowed to byte.
                        AssignAll(a, (byte)0);
                        var x = a as byte[,];
                        var vb = (byte)v;
                        for (int i1 = 0; i1 < x.GetLength(0); i1++)
                        { x[i1, i1] = vb; }
                        break;
                    }
                case TypeCode.UInt16:
                    {
                        // (ushort)0 keeps the unboxing in AssignAll's ushort branch valid.
                        AssignAll(a, (ushort)0);
                        var x = a as ushort[,];
                        var vu = (ushort)v;
                        for (int i1 = 0; i1 < a.GetLength(0); i1++)
                        { x[i1, i1] = vu; }
                        break;
                    }
                case TypeCode.Int32:
                    {
                        // A plain 0 literal is already a boxed int, which is exactly what
                        // AssignAll's Int32 branch unboxes.
                        AssignAll(a, 0);
                        var x = a as int[,];
                        // The double-to-int cast truncates toward zero, so 2.7 becomes 2 and -2.7
                        // becomes -2.
                        var vi = (int)v;
                        for (int i1 = 0; i1 < a.GetLength(0); i1++)
                        { x[i1, i1] = vi; }
                        break;
                    }
                default:
                    // Other element types, including long and decimal matrices, throw
                    // ArgumentException; val has been converted by then, but the array has not
                    // changed.
                    throw new ArgumentException("Unrecognized type in MakeDiagonal");
            }
        }

        public static T[,] SafeClone<T>(this T[,] value)
        {
            // Array.Clone makes a shallow copy: value-type elements are duplicated, while
            // reference-type elements are shared by the original and the copy. A null matrix
            // returns null instead of throwing.
            return value == null ? null : value.Clone() as T[,];
        }

        public static T[,] ExtractColumns<T>(this T[,] value, bool[] select)
        {
            // select holds one flag per column, so its length must equal the width (dimension 1).
            if (Width(value) != select.Length)
            {
                throw new ArgumentException("Selection length must match array width.");
            }

            // The output width is the number of true flags, so { true, false, true } on a [2, 3]
            // array gives a [2, 2] result; all-false flags give a [rows, 0] array.
            int selectedIndices = select.Count(x => x);
            var extracted = new T[Height(value), selectedIndices];

            // index is the next free output column. It advances only when a column is copied, so
            // selected columns keep their left-to-right order with no gaps.
            int index = 0;
            for (int j = 0; j < Width(value); j++)
            {
                if (!select[j])
                {
                    continue;
                }

                // Every row of input column j goes into output column index. In the example above,
                // input columns 0 and 2 become output columns 0 and 1.
                for (int i = 0; i < Height(value); i++)
                {
                    extracted[i, index] = value[i, j];
                }
                index++;
            }

            return extracted;
        }

        /// <summary>
        /// Typed fill for int vectors, chosen over AssignAll(Array, object) whenever the arguments
        /// are int[] and int. It skips the boxing and element-type switch of the general version. A
        /// null array throws NullReferenceException at a.Length.
        /// </summary>
        public static void AssignAll(this int[] a, int val)
        {
            for (int i = 0; i < a.Length; i++) a[i] = val;
        }

        /// <summary>
        /// Float vector fill. An int argument such as 0 converts implicitly to float, so overload
        /// resolution picks this version and the general version's strict unboxing is never
        /// reached.
        /// </summary>
        public static void AssignAll(this float[] a, float val)
        {
            for (int i = 0; i < a.Length; i++) a[i] = val;
        }

        /// <summary>
        /// Bool vector fill. A bool[] with a bool value binds here instead of reaching the SetValue
        /// path of AssignAll(Array, object).
        /// </summary>
        public static void AssignAll(this bool[] a, bool val)
        {
            for (int i = 0; i < a.Length; i++) a[i] = val;
        }

        /// <summary>
        /// Adds b into a element by element, in place; a changes and b does not. Both must be
        /// non-null and the same length: { 1, 2 } summed with { 10, 20 } leaves a = { 11, 22 }.
        /// </summary>
        public static void SumWith(this int[] a, int[] b)
        {
            if (null == a || null == b) throw new NullReferenceException
                ("One or more arrays to be summed is null");
            if (a.Length != b.Length) throw new ArgumentException
                ("Arrays to be summed are different lengths");
            for (int i = 0; i < b.Length; i++) a[i] += b[i];
        }

        /// <summary>
        /// Float version of the in-place sum, with the same null and length checks done before any
        /// element changes.
        /// </summary>
        public static void SumWith(this float[] a, float[] b)
        {
            if (null == a || null == b) throw new NullReferenceException
                ("One or more arrays to be summed is null");
            if (a.Length != b.Length) throw new ArgumentException
                ("Arrays to be summed are different lengths");
            for (int i = 0; i < b.Length; i++) a[i] += b[i];
        }

        /// <summary>
        /// Returns the index of the smallest element, keeping the first one on ties because the
        /// comparison is strict, so { 4, 1, 1 } gives 1. An empty array gives 0, which is not a
        /// valid index there. An array whose values are all int.MaxValue also gives 0, since no
        /// element beats the starting minimum.
        /// </summary>
        public static int MinIndex(this int[] a)
        {
            int min = int.MaxValue;
            int iMin = 0;
            for (int i = 0; i < a.GetLength(0); i++)
            {
                if (a[i] < min) { min = a[i]; iMin = i; }
            }
            return iMin;
        }

        /// <summary>
        /// Index of the largest element, first one on ties, so { 3, 9, 9 } gives 1. Because the
        /// scan starts from int.MinValue, an empty array yields 0, and so does an array filled with
        /// int.MinValue.
        /// </summary>
        public static int MaxIndex(this int[] a)
        {
            int max = int.MinValue;
            int iMax = 0;
            for (int i = 0; i < a.GetLength(0); i++)
            {
                if (a[i] > max) { max = a[i]; iMax = i; }
            }
            return iMax;
        }

        /// <summary>
        /// Walks the sequence once, counting positions itself, and returns the position of the
        /// first smallest float. The running minimum is a double starting at float.MaxValue. NaN
        /// compares false with everything, so NaN entries are never chosen, and an all-NaN or empty
        /// sequence yields 0.
        /// </summary>
        public static int MinIndex(this IEnumerable<float> a)
        {
            double min = float.MaxValue;
            int index = 0;
            int iMin = 0;
            foreach (float x in a)
            {
                if (x < min) { min = x; iMin = index; }
                index++;
            }

            return iMin;
        }

        /// <summary>
        /// Double version of the same scan: { 2.5, -1.0, -1.0 } gives 1, and a sequence holding
        /// only positive infinities or NaN gives 0.
        /// </summary>
        public static int MinIndex(this IEnumerable<double> a)
        {
            double min = double.MaxValue;
            int index = 0;
            int iMin = 0;
            foreach (double dx in a)
            {
                var x = dx;
                if (x < min) { min = x; iMin = index; }
                index++;
            }

            return iMin;
        }

        /// <summary>
        /// Position of the first largest float. The running maximum starts at float.MinValue, the
        /// most negative finite float, widened to double. { -1f, 7f, 7f } gives 1, and an empty or
        /// all-NaN sequence gives 0.
        /// </summary>
        public static int MaxIndex(this IEnumerable<float> a)
        {
            double max = float.MinValue;
            int index = 0;
            int iMax = 0;
            foreach (float x in a)
            {
                if (x > max) { max = x; iMax = index; }
                index++;
            }

            return iMax;
        }

        /// <summary>
        /// Double version: { 0.1, 0.3, 0.2 } gives 1, and a sequence of only negative infinities or
        /// NaN gives 0.
        /// </summary>
        public static int MaxIndex(this IEnumerable<double> a)
        {
            double max = double.MinValue;
            int index = 0;
            int iMax = 0;
            foreach (double x in a)
            {
                if (x > max) { max = x; iMax = index; }
                index++;
            }

            return iMax;
        }

        /// <summary>
        /// Finds the first slot holding the very same object as target. T is constrained only to
        /// class, so == compares references and ignores any Equals or operator overload on T; an
        /// equal but distinct string is not found. A null target matches the first null slot, and
        /// no match gives -1.
        /// </summary>
        public static int IndexOf<T>(this T[] a, T target)
            where T : class
        {
            for (int i = 0; i < a.Length; i++)
            {
                if (target == a[i])
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Returns the first index where predicate is true, or -1. The predicate is called in index
        /// order and no more after the first match, so { 5, 8, 12 } with x =&gt; x &gt; 6 gives 1.
        /// </summary>
        public static int FindIndex<T>(this T[] a, Func<T,bool> predicate)
        {
            for (int i = 0; i < a.Length; i++)
            {
                if (predicate(a[i]))
                {
                    return i;
                }
            }

            return -1;
        }
        //////////////////////////////////////////////////////////////
        //  Generics
        //  Slices
        //////////////////////////////////////////////////////////////
        public static T[] Slice<T>(this T[] source, int start, int end)
        {
            // Returns a new array with the elements from start up to, but not including, end. A
            // negative end counts back from the length: for a 10-element array, Slice(2, -2) turns
            // end into 8 and copies indexes 2 to 7. start must be below the length, so an empty
            // source always throws, and Slice(3, 3) gives an empty array.
            if (start >= source.Length)
            {
                throw new ArgumentOutOfRangeException("Slice must start before end of array.");
            }

            if (end < 0) // Keep this for negative end support
            {
                // Only one offset is applied: end = -10 on a 10-element array becomes 0, so a
                // slice starting at 0 is then empty.
                end = source.Length + end;
            }

            if (end < start)
            {
                // An end past the array's length is not checked here; it fails later inside
                // Array.Copy with an ArgumentException.
                throw new ArgumentOutOfRangeException("Slice end must be >= start.");
            }

            int length = end - start;
            return source.SubArray(start, length);
        }

        /// <summary>
        /// Create a sub array from the original given a start index.
        /// </summary>
        /// <typeparam name="T">Any Type</typeparam>
        /// <param name="data">The source array.</param>
        /// <param name="index">The start index from which to copy data.</param>
        /// <param name="length">The length of the sub array to create.</param>
        /// <returns>The sub array.</returns>
        public static T[] SubArray<T>(this T[] data, int index, int length)
        {
            // A negative length throws OverflowException at the allocation, and index plus length
            // beyond data.Length makes Array.Copy throw. The copy is shallow, so reference
            // elements are shared with data.
            T[] result = new T[length];
            Array.Copy(data, index, result, 0, length);
            return result;
        }

        /// <summary>
        /// Keeps the elements whose select flag is true, in their original order, in a new array
        /// sized by the number of true flags: { 'a', 'b', 'c' } with { false, true, true } gives {
        /// 'b', 'c' }. The two arrays must have the same length.
        /// </summary>
        public static T[] Extract<T>(this T[] value, bool[] select)
        {
            if (value.Length != select.Length)
            {
                throw new ArgumentException("Selection length must match array length.");
            }

            // Counting first lets the result be allocated at its final size, with no list or
            // resizing.
            int selectedIndices = select.Count(x => x);
            var extracted = new T[selectedIndices];

            int index = 0;
            for (int i = 0; i < value.Length; i++)
            {
                if (select[i])
                {
                    // index is the next free output slot; it moves on after each store and ends
                    // equal to selectedIndices.
                    extracted[index++] = value[i];
                }
            }

            return extracted;
        }

        //////////////////////////////////////////////////////////////
        // Generics, Random Helpful Array Methods
        //////////////////////////////////////////////////////////////
        public static string ToValueString<T>(this T[] source)
        {
            // Formats the array as its runtime type name followed by each element's ToString
            // inside braces: new[] { 1, 2 } gives "System.Int32[] {1, 2}", and an empty int array
            // gives "System.Int32[] {}".
            List<string> values = new List<string>();
            Array.ForEach(source, t => values.Add(t.ToString()));
            return source.GetType().ToString() + " {" + String.Join(", ", values.ToArray()) + "}";
        }

        public static int SafeHash<T>(this T[] a)
        {
            // Adds up the elements' hash codes, counting null elements as 0, and gives 0 for a
            // null array. The sum ignores order, so { a, b } and { b, a } hash alike.
            // Enumerable.Sum over int uses checked arithmetic, so a total beyond int's range
            // throws OverflowException.
            return null == a ? 0 : a.Sum(entry => entry == null ? 0 : entry.GetHashCode());
        }

        public static bool LengthsEqual<T, X>(this T[] lhs, X[] rhs)
            where T : IEquatable<T>
            where X : IEquatable<X>
        {
            // The IEquatable constraints are not used in the body; only lengths are compared. The
            // same reference, two nulls included, counts as equal, one null does not, and
            // otherwise equal Length decides. A three-element int array and a three-element string
            // array pass.
            if (ReferenceEquals(lhs, rhs)) return true;
            if (null == lhs || null == rhs) return false;
            if (lhs.Length != rhs.Length) return false;
            return true;
        }

        public static bool ElementsEqual<T>(this T[] lhs, T[] rhs)
            where T : IEquatable<T>
        {
            // LengthsEqual has already returned false for one null or for unequal lengths, so a
            // null here means both arrays are null, which counts as equal.
            if (!lhs.LengthsEqual(rhs)) return false;
            if (null == lhs || null == rhs) return true;
            // Elements are compared in pairs through T's own Equals, stopping at the first
            // mismatch: { 1, 2, 3 } against { 1, 5, 3 } returns false after two comparisons.
            for (int i = 0; i < lhs.Length; i++)
            {
                if (!lhs[i].Equals(rhs[i])) return false;
            }
            return true;
        }

        public static bool ElementsEqual<T>(this T[] lhs, T[] rhs, IEqualityComparer<T> comparer)
            where T : IEquatable<T>
        {
            // Same null and length rules as the overload above, but each pair is judged by
            // comparer. With StringComparer.OrdinalIgnoreCase, { "A" } equals { "a" }.
            if (!lhs.LengthsEqual(rhs)) return false;
            if (null == lhs || null == rhs) return true;
            for (int i = 0; i < lhs.Length; i++)
            {
                if (!comparer.Equals(lhs[i], rhs[i])) return false;
            }
            return true;
        }

        public static bool IsSupersetOf<T>(this T[] super, T[] sub)
        {
            // True when every element of sub appears somewhere in super under Contains's default
            // equality. Duplicates and order in sub do not matter, so { 1, 2 } is a superset of {
            // 2, 2, 1 }, and any non-null array is a superset of an empty sub. Two nulls count as
            // true, a null super with a non-null sub as false, and a non-null super with a null
            // sub as true.
            if (null == super && null == sub) return true;
            if (null == super) return false;
            if (null == sub) return true;
            // Each element of sub scans super from the start, so the cost grows as sub.Length ×
            // super.Length.
            return sub.All(elem => super.Contains(elem));
        }

        public static T[] SafeClone<T>(this T[] value)
        {
            // Shallow clone of a vector, or null for null; as with the matrix version, reference
            // elements are shared with the original.
            return value == null ? null : value.Clone() as T[];
        }
    }
}
