/*
 * Extension methods for plain .NET arrays. They read 2D and 3D shapes as width, height, size and
 * layers, convert between rectangular, jagged and decimal forms, join 1D arrays, fill arrays and
 * build diagonal matrices. They also map elements in place, select columns or elements, find
 * minimum and maximum positions, slice, hash and compare arrays. The fill, map and diagonal
 * methods take an untyped Array and branch on its element TypeCode and on Rank (1 to 3), then cast
 * to the concrete typed array so the loops run without per-element boxing. Some methods build on
 * others: ToJagged calls InitializeJaggedSize, which calls AssignAll, and MakeDiagonal calls
 * ValFromObject and then AssignAll. The class holds no state, and every method that returns void
 * changes the array passed to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Drawing;
using System.Drawing.Imaging;
using System.Collections;


namespace FenteRia
{
    /// <summary>
    /// Extension methods for working with arrays
    /// </summary>
    public static class ArrayUtil
    {   

        /// <summary>
        /// Width is the second dimension, GetLength(1), which is the column count when the array is
        /// read as [row, column]. For example, new int[3,5] has width 5. The same two lengths feed
        /// Size and, through it, Rectangle, so all three agree on which axis is horizontal.
        /// </summary>
        public static int Width(this Array array)
        {
            // Rank 1 arrays fail here because they have no second dimension. Arrays of rank 3 or
            // more pass and report their second dimension, so Width of a [rows, columns, layers]
            // array is still its column count.
            if (array.Rank < 2)
            {

                throw new ArgumentException("Not an array with at least 2 dimensions, Width unknown");
            }
            return array.GetLength(1);
        }

        /// <summary>
        /// Height is the first dimension, GetLength(0), so new int[3,5] has height 3. This matches
        /// the [y, x] index order that LayerValues uses, where the row index comes first.
        /// </summary>
        public static int Height(this Array array)
        {
            if (array.Rank < 2)
            {

                throw new ArgumentException("Not an array with at least 2 dimensions,weight unknown");
            }
            return array.GetLength(0);
        }

        /// <summary>
        /// Builds a System.Drawing.Size from the two lengths with width first: new int[3,5] gives
        /// Size(5, 3). The Size constructor takes (width, height), which is the reverse of the
        /// array's index order, so the arguments are swapped on purpose.
        /// </summary>
        public static Size Size(this Array array)
        {
            if (array.Rank < 2)
            {

                throw new ArgumentException("Not an array with at least 2 dimensions, Size unknown");
            }
            return new Size(array.GetLength(1), array.GetLength(0));
        }

        /// <summary>
        /// Returns a rectangle anchored at the origin that covers every valid [y, x] index. For new
        /// int[3,5] that is X=0, Y=0, Width=5, Height=3. There is no rank check here because Size
        /// performs it and throws for arrays below rank 2.
        /// </summary>
        public static Rectangle Rectangle(this Array a)
        {
            Point p = new Point(0, 0);
            return new Rectangle(p, a.Size());
        }
        

        /// <summary>
        /// The third dimension, GetLength(2), counts the values stored per cell, so new byte[4,6,3]
        /// has 3 layers. Rank 2 arrays throw ArgumentException instead of reporting a single layer.
        /// </summary>
        public static int Layers(this Array array)
        {
            if (array.Rank < 3)
            {

                throw new ArgumentException("Not an array with at least 3 dimensions, Layers unknown");
            }
            return array.GetLength(2);
        }

        /// <summary>
        /// Reads the values stored at one cell through every layer, indexing [location.Y,
        /// location.X, layer]. For a byte[4,6,3] and Point(2,1), it returns array[1,2,0],
        /// array[1,2,1] and array[1,2,2]. The T[, ,] parameter type fixes the rank at 3, so Layers
        /// cannot throw here, and the result always has one slot per layer.
        /// </summary>
        public static T[] LayerValues<T>(this T[, ,] array, Point location)
        {
            T[] l = new T[array.Layers()];
            // A point outside the array, including one with negative coordinates, makes the first
            // read throw IndexOutOfRangeException. That exception is caught and rethrown as
            // ArgumentException naming the point, so callers see a bad-argument error rather than
            // an indexing error. The partly built result is discarded.
            try
            {
#pragma warning disable
                for (int i = 0; i < array.Layers(); i++)
#pragma warning restore
                {
                    l[i] = array[location.Y, location.X, i];
                }

            }
            catch (IndexOutOfRangeException)
            {

                throw new ArgumentException(string.Format("Point {0} not in array.", location));
            }
            return l;
        }

        /// <summary>
        /// Copies a byte matrix cell by cell into a new decimal matrix of the same shape, so r[i,
        /// j] equals b[i, j]. Byte converts to decimal implicitly and exactly. A null input returns
        /// null instead of throwing.
        /// </summary>
        public static decimal[,] ToDecimal(this byte[,] b)
        {
            if (b == null)
            {
                return null;
            }
            // The result takes both lengths from the source, so a 0-row or 0-column input gives an
            // equally empty decimal matrix and the loops do nothing.
            decimal[,] r = new decimal[b.GetLength(0), b.GetLength(1)];
            for (int i = 0; i < b.GetLength(0); i++)
            {
                for (int j = 0; j < b.GetLength(1); j++)
                {
                    r[i, j] = b[i, j];
                }
            }
            return r;
        }
        /// <summary>
        /// Same shape-preserving copy for 16-bit unsigned matrices. Every ushort, from 0 to 65535,
        /// fits in a decimal exactly, so no value changes.
        /// </summary>
        public static decimal[,] ToDecimal(this ushort[,] w)
        {
            if (w == null)
            {
                return null;
            }
            decimal[,] r = new decimal[w.GetLength(0), w.GetLength(1)];
            for (int i = 0; i < w.GetLength(0); i++)
            {
                for (int j = 0; j < w.GetLength(1); j++)
                {
                    r[i, j] = w[i, j];
                }
            }
            return r;
        }

        /// <summary>
        /// Same copy for float matrices, but each element goes through SafeToDecimal rather than a
        /// plain assignment. C# has no implicit conversion from float to decimal, only an explicit
        /// one.
        /// </summary>
        public static decimal[,] ToDecimal(this Single[,] f)
        {
            if (f == null)
            {
                return null;
            }
            decimal[,] r = new decimal[f.GetLength(0), f.GetLength(1)];
            for (int i = 0; i < f.GetLength(0); i++)
            {
                for (int j = 0; j < f.GetLength(1); j++)
                {
                    r[i, j] = f[i, j].SafeToDecimal();
                }
            }
            return r;
        }

        /// <summary>
        /// Gives every row of a jagged array the same length. It builds an int array with one entry
        /// per row, fills it with len, and passes it to the per-row overload. For a double[3][] and
        /// len 4, the row lengths become {4, 4, 4}. Only the first dimension of a is read, so a
        /// must be a one-dimensional array of arrays.
        /// </summary>
        public static void InitializeJaggedSize(this Array a, int len)
        {
            if (a == null)
            {
                throw new NullReferenceException("Input array must be initialized");
            }
            int[] ll = new int[a.GetLength(0)];
            // Because ll is statically an int[], this call binds to the typed int[] AssignAll
            // overload, not the untyped Array one, so no boxing or type dispatch takes place.
            ll.AssignAll(len);
            a.InitializeJaggedSize(ll);
        }
        /// <summary>
        /// Allocates a fresh row for each slot of the outer array, giving row i exactly len[i]
        /// elements. Existing rows are replaced, not resized, so their old contents are lost. len
        /// needs at least as many entries as a has rows, or reading len throws
        /// IndexOutOfRangeException. Extra entries are ignored.
        /// </summary>
        public static void InitializeJaggedSize(this Array a, int[] len)
        {


            // The element type is found by stepping down twice: for double[][] the first step
            // gives double[] and the second gives double. For an array that is not jagged, such as
            // double[], the second step returns null, and Type.GetTypeCode(null) is
            // TypeCode.Empty, which falls to the default branch.
            switch (Type.GetTypeCode(a.GetType().GetElementType().GetElementType()))
            {
                case TypeCode.Byte:
                    for (int i = 0; i < a.GetLength(0); i++)
                    {
                        // SetValue stores the new row at outer index i. The row type is taken from
                        // a's own element type, so it matches the declared row type and the store
                        // is accepted.
                        a.SetValue(new byte[len[i]], i);
                    }
                    return;
                case TypeCode.UInt16:
                    for (int i = 0; i < a.GetLength(0); i++)
                    {
                        a.SetValue(new ushort[len[i]], i);
                    }
                    return;
                case TypeCode.Int32:
                    for (int i = 0; i < a.GetLength(0); i++)
                    {
                        a.SetValue(new int[len[i]], i);
                    }
                    return;
                case TypeCode.Single:
                    for (int i = 0; i < a.GetLength(0); i++)
                    {
                        a.SetValue(new Single[len[i]], i);
                    }
                    return;
                case TypeCode.Double:
                    for (int i = 0; i < a.GetLength(0); i++)
                    {
                        a.SetValue(new double[len[i]], i);
                    }
                    return;

                default:
                    // Rows of types other than byte, ushort, int, float and double, for example
                    // long[] or string[], are rejected with ArgumentException before any row is
                    // allocated.
                    throw new ArgumentException("Unsupported data type in jagged array!");
            }
        }

        /// <summary>
        /// Copies a jagged array whose rows all share one length into a rectangular [row, column]
        /// array. For example, {{1,2},{3,4},{5,6}} becomes a 3x2 array with b[2,1] == 6. The first
        /// row sets the column count m, so a must have at least one row; an empty a throws when
        /// a[0] is read.
        /// </summary>
        public static Double[,] ToRegular(this Double[][] a)
        {
            int n = a.Length;
            int m = a[0].Length;
            Double[,] b = new Double[n, m];
            // j counts rows as foreach walks a in order, and it doubles as the output row index. i
            // gets its value afresh in the inner loop for every row.
            int i, j = 0;
            foreach (Double[] x in a)
            {
                // A row shorter or longer than the first stops the copy with ArgumentException.
                // Earlier rows have already been copied into b, but b is dropped because it is
                // never returned. A null row throws NullReferenceException when its Length is
                // read.
                if (x.Length != m)
                {
                    throw new ArgumentException("Jagged array must have same rank!");
                }
                for (i = 0; i < m; i++)
                {
                    b[j, i] = x[i];
                }
                j++;
            }
            return b;
        }

        /// <summary>
        /// Single-precision counterpart of the double overload, with the same rule that every row
        /// must match the first row's length. Values are copied bit for bit with no conversion.
        /// </summary>
        public static Single[,] ToRegular(this Single[][] a)
        {
            int n = a.Length;
            int m = a[0].Length;
            Single[,] b = new Single[n, m];
            int i, j = 0;
            foreach (Single[] x in a)
            {
                if (x.Length != m)
                {
                    throw new ArgumentException("Jagged array must have same rank!");
                }
                for (i = 0; i < m; i++)
                {
                    b[j, i] = x[i];
                }
                j++;
            }
            return b;
        }

        /// <summary>
        /// Integer counterpart. For example, {{1,2,3},{4,5}} fails on the second row because its
        /// length 2 differs from 3.
        /// </summary>
        public static int[,] ToRegular(this int[][] a)
        {
            int n = a.Length;
            int m = a[0].Length;
            int[,] b = new int[n, m];
            int i, j = 0;
            foreach (int[] x in a)
            {
                if (x.Length != m)
                {
                    throw new ArgumentException("Jagged array must have same rank!");
                }
                for (i = 0; i < m; i++)
                {
                    b[j, i] = x[i];
                }
                j++;
            }
            return b;
        }

        /// <summary>
        /// Byte counterpart, used for 8-bit data. The output has a.Length rows and a[0].Length
        /// columns.
        /// </summary>
        public static byte[,] ToRegular(this byte[][] a)
        {
            int n = a.Length;
            int m = a[0].Length;
            byte[,] b = new byte[n, m];
            int i, j = 0;
            foreach (byte[] x in a)
            {
                if (x.Length != m)
                {
                    throw new ArgumentException("Jagged array must have same rank!");
                }
                for (i = 0; i < m; i++)
                {
                    b[j, i] = x[i];
                }
                j++;
            }
            return b;
        }

        /// <summary>
        /// Inverse of ToRegular: an n x m rectangular array becomes n separate rows of m elements
        /// each. For a 2x3 input, r[1][2] receives a[1,2]. The result shares no storage with the
        /// input, so later writes to one do not show in the other.
        /// </summary>
        public static double[][] ToJagged(this Double[,] a)
        {
            var n = a.GetLength(0);
            var m = a.GetLength(1);
            var r = new double[n][];
            // A new double[n][] holds only null rows, so the rows must be allocated before the
            // copy. InitializeJaggedSize resolves double[][] to its Double case and creates n rows
            // of length m; without it, writing r[i][j] would throw NullReferenceException.
            r.InitializeJaggedSize(m);
            for (int i = 0; i < n; i++)
            {
                for (int j = 0; j < m; j++)
                {
                    r[i][j] = a[i, j];
                }

            }
            return r;
        }

        /// <summary>
        /// Float version of ToJagged, with rows allocated the same way through
        /// InitializeJaggedSize's Single case.
        /// </summary>
        public static Single[][] ToJagged(this Single[,] a)
        {
            var n = a.GetLength(0);
            var m = a.GetLength(1);
            var r = new Single[n][];
            r.InitializeJaggedSize(m);
            for (int i = 0; i < n; i++)
            {
                for (int j = 0; j < m; j++)
                {
                    r[i][j] = a[i, j];
                }

            }
            return r;
        }

        /// <summary>
        /// Int version. An input with zero rows returns an empty outer array, since the
        /// row-allocation loop and the copy loop both run zero times.
        /// </summary>
        public static int[][] ToJagged(this int[,] a)
        {
            var n = a.GetLength(0);
            var m = a.GetLength(1);
            var r = new int[n][];
            r.InitializeJaggedSize(m);
            for (int i = 0; i < n; i++)
            {
                for (int j = 0; j < m; j++)
                {
                    r[i][j] = a[i, j];
                }

            }
            return r;
        }

        /// <summary>
        /// Byte version, relying on InitializeJaggedSize's Byte case to allocate each byte[] row.
        /// </summary>
        public static byte[][] ToJagged(this byte[,] a)
        {
            var n = a.GetLength(0);
            var m = a.GetLength(1);
            var r = new byte[n][];
            r.InitializeJaggedSize(m);
            for (int i = 0; i < n; i++)
            {
                for (int j = 0; j < m; j++)
                {
                    r[i][j] = a[i, j];
                }

            }
            return r;
        }

        /// <summary>
        /// Wraps the single value in a one-element array and delegates to the array overload, so
        /// [3,4].AddPrefix(1) gives [1,3,4]. A new array is returned and a is left unchanged.
        /// </summary>
        public static int[] AddPrefix(this int[] a, int p)
        {
            return a.AddPrefix(new int[] { p });
        }

        /// <summary>
        /// Single-precision one-value prefix. For example, [2f].AddPrefix(1f) gives [1f, 2f].
        /// </summary>
        public static Single[] AddPrefix(this Single[] a, Single p)
        {
            return a.AddPrefix(new Single[] { p });
        }

        /// <summary>
        /// Prepends a float value to a double array. The float widens to double when the
        /// one-element array is built, so [2.5].AddPrefix(1f) gives [1.0, 2.5].
        /// </summary>
        public static double[] AddPrefix(this double[] a, Single p)
        {
            return a.AddPrefix(new double[] { p });
        }

        /// <summary>
        /// Prefixing is concatenation with the prefix first, so fe receives p before a:
        /// [3,4].AddPrefix(new[] {1,2}) gives [1,2,3,4].
        /// </summary>
        public static int[] AddPrefix(this int[] a, int[] p)
        {
            return fe(p, a);
        }

        public static Single[] AddPrefix(this Single[] a, Single[] p)
        {


            return fe(p, a);
        }

        public static double[] AddPrefix(this double[] a, double[] p)
        {


            return fe(p, a);
        }


        /// <summary>
        /// Appends one value by wrapping it in a one-element array: [3,4].AddSuffix(5) gives
        /// [3,4,5]. The source array keeps its length; a new one is returned.
        /// </summary>
        public static int[] AddSuffix(this int[] a, int s)
        {


            return a.AddSuffix(new int[] { s });
        }

        public static Single[] AddSuffix(this Single[] a, Single s)
        {
            return a.AddSuffix(new Single[] { s });
        }

        public static double[] AddSuffix(this double[] a, double s)
        {


            return a.AddSuffix(new double[] { s });
        }

        /// <summary>
        /// Suffixing keeps a first, so fe receives a before s. The argument order is the only
        /// difference from AddPrefix.
        /// </summary>
        public static int[] AddSuffix(this int[] a, int[] s)
        {
            return fe(a, s);
        }

        public static Single[] AddSuffix(this Single[] a, Single[] s)
        {


            return fe(a, s);
        }

        public static double[] AddSuffix(this double[] a, double[] s)
        {


            return fe(a, s);
        }


        /// <summary>
        /// Concatenates two arrays into a new one of combined length. a fills the indices from 0 to
        /// a.Length-1, and b starts at a.Length. For a=[1,2] and b=[3], the result is [1,2,3].
        /// Empty inputs are allowed, while a null input throws when its Length is read.
        /// </summary>
        private static int[] fe(int[] a, int[] b)
        {
            int[] c = new int[a.Length + b.Length];
            a.CopyTo(c, 0);
            b.CopyTo(c, a.Length);
            return c;

        }
        /// <summary>
        /// Float version of the concatenation, with the same layout: a first, then b.
        /// </summary>
        private static Single[] fe(Single[] a, Single[] b)
        {
            Single[] c = new Single[a.Length + b.Length];
            a.CopyTo(c, 0);
            b.CopyTo(c, a.Length);
            return c;

        }

        /// <summary>
        /// Double version of the concatenation, shared by the double AddPrefix and AddSuffix
        /// overloads.
        /// </summary>
        private static double[] fe(double[] a, double[] b)
        {
            double[] c = new double[a.Length + b.Length];
            a.CopyTo(c, 0);
            b.CopyTo(c, a.Length);
            return c;

        }

        /// <typeparam name="T">Type parameter of input array</typeparam>
        /// <typeparam name="X">Return type of function</typeparam>
        public static X[] CreateSameSizeInitializedArray<T, X>(this T[] a, X initVal)
        {
            // Creates an X array with one slot per element of a and sets each slot to initVal.
            // Only a's length is read, never its values. For example, new
            // string[3].CreateSameSizeInitializedArray(1.5) gives {1.5, 1.5, 1.5}. A null a
            // returns null instead of throwing.
            if (a == null)
            {
                return null;
            }
            X[] og = new X[a.Length];
            // X is generic, so the fill goes through the untyped AssignAll, which boxes initVal
            // and dispatches on its type code. For X = int, the int branch unboxes it; for types
            // such as string, the SetValue fallback stores it. An empty source skips the fill and
            // returns a zero-length array.
            if (a.Length > 0)
            {
                og.AssignAll(initVal);
            }
            return og;
        }

        /// <summary>
        /// Sets every element of a 1D, 2D or 3D array to val. For int, double, byte, float and
        /// ushort elements, the array is cast to its concrete type and val is unboxed once before
        /// the loop. Any other element type falls back to SetValue per element, which type-checks
        /// each store. For example, new double[2,3].AssignAll(1.0) fills all six cells with 1.0.
        /// </summary>
        public static void AssignAll(this Array a, object val)
        {

            if (a == null)
            {
                throw new NullReferenceException("Array must be initialized noncould be null");
            }
            // The element type picks the outer branch and Rank picks the loop nesting inside it.
            Type t = a.GetType().GetElementType();
            if (a.Rank < 1)
            {
                throw new ArgumentException("Array must be at least one dimensional");
            }
            // Ranks above 3 throw ArgumentException before any element is touched, so the array
            // keeps its contents.
            if (a.Rank > 3)
            {
                throw new ArgumentException("Only arrays up to 3 dimesnions are supported");
            }
            switch (Type.GetTypeCode(t))
            {
                case TypeCode.Int32:
                    // Unboxing requires val to be exactly a boxed int. Passing 0L, 0.0 or a boxed
                    // short throws InvalidCastException, even though the value would fit. The
                    // double, byte, float and ushort branches follow the same rule, which is why
                    // MakeDiagonal passes 0.0, 0.0f, (byte)0 and (ushort)0.
                    int iv = (int)val;
                    switch (a.Rank)
                    {
                        case 1:
                            // The as-cast succeeds because both the element type and the rank have
                            // already been matched.
                            int[] ol = a as int[];
                            for (int i = 0; i < a.Length; i++)
                            {
                                ol[i] = iv;
                            }
                            return;

                        case 2:
                            // Two nested loops cover GetLength(0) by GetLength(1) cells, so a 2x3
                            // int array receives six stores.
                            int[,] om = a as int[,];
                            for (int i = 0; i < a.GetLength(0); i++)
                            {
                                for (int j = 0; j < a.GetLength(1); j++)
                                {
                                    om[i, j] = iv;
                                }
                            }
                            return;
                        case 3:
                            // For rank 3 the innermost index k moves fastest, and every one of the
                            // GetLength(0)*GetLength(1)*GetLength(2) cells is written.
                            int[,,] on = a as int[,,];
                            for (int i = 0; i < a.GetLength(0); i++)
                            {
                                for (int j = 0; j < a.GetLength(1); j++)
                                {
                                    for (int k = 0; k < a.GetLength(2); k++)
                                    {
                                        on[i, j, k] = iv;
                                    }

                                }
                            }
                            return;
                    }
                    break;

                case TypeCode.Double:
                    // A boxed float or int is not accepted here. Callers filling a double array
                    // must pass a double such as 0.0, not 0.
                    double dv = (double)val;
                    switch (a.Rank)
                    {
                        case 1:
                            double[] or = a as double[];
                            for (int i = 0; i < a.Length; i++)
                            {
                                or[i] = dv;
                            }
                            return;

                        case 2:
                            double[,] os = a as double[,];
                            for (int i = 0; i < a.GetLength(0); i++)
                            {
                                for (int j = 0; j < a.GetLength(1); j++)
                                {
                                    os[i, j] = dv;
                                }
                            }
                            return;
                        case 3:
                            double[,,] ot = a as double[,,];
                            for (int i = 0; i < a.GetLength(0); i++)
                            {
                                for (int j = 0; j < a.GetLength(1); j++)
                                {
                                    for (int k = 0; k < a.GetLength(2); k++)
                                    {
                                        ot[i, j, k] = dv;
                                    }

                                }
                            }
                            return;
                    }
                    break;

                case TypeCode.Byte:
                    // Byte values must arrive boxed as byte: AssignAll(255) on a byte array
                    // throws, while AssignAll((byte)255) works.
                    byte bv = (byte)val;
                    switch (a.Rank)
                    {
                        case 1:
                            byte[] ou = a as byte[];
                            for (int i = 0; i < a.Length; i++)
                            {
                                ou[i] = bv;
                            }
                            return;

                        case 2:
                            byte[,] ov = a as byte[,];
                            for (int i = 0; i < a.GetLength(0); i++)
                            {
                                for (int j = 0; j < a.GetLength(1); j++)
                                {
                                    ov[i, j] = bv;
                                }
                            }
                            return;
                        case 3:
                            byte[,,] ow = a as byte[,,];
                            for (int i = 0; i < a.GetLength(0); i++)
                            {
                                for (int j = 0; j < a.GetLength(1); j++)
                                {
                                    for (int k = 0; k < a.GetLength(2); k++)
                                    {
                                        ow[i, j, k] = bv;
                                    }

                                }
                            }
                            return;
                    }
                    break;

                case TypeCode.Single:
                    // The float branch needs a boxed float, such as 0.0f. A boxed double like 0.0
                    // fails to unbox here.
                    Single fv = (Single)val;
                    switch (a.Rank)
                    {
                        case 1:
                            Single[] ox = a as Single[];
                            for (int i = 0; i < a.Length; i++)
                            {
                                ox[i] = fv;
                            }
                            return;

                        case 2:
                            Single[,] oy = a as Single[,];
                            for (int i = 0; i < a.GetLength(0); i++)
                            {
                                for (int j = 0; j < a.GetLength(1); j++)
                                {
                                    oy[i, j] = fv;
                                }
                            }
                            return;
                        case 3:
                            Single[,,] oz = a as Single[,,];
                            for (int i = 0; i < a.GetLength(0); i++)
                            {
                                for (int j = 0; j < a.GetLength(1); j++)
                                {
                                    for (int k = 0; k < a.GetLength(2); k++)
                                    {
                                        oz[i, j, k] = fv;
                                    }

                                }
                            }
                            return;
                    }
                    break;

                case TypeCode.UInt16:
                    // The ushort branch needs a boxed ushort, for example (ushort)0.
                    ushort uv = (ushort)val;
                    switch (a.Rank)
                    {
                        case 1:
                            ushort[] pa = a as ushort[];
                            for (int i = 0; i < a.Length; i++)
                            {
                                pa[i] = uv;
                            }
                            return;

                        case 2:
                            ushort[,] pb = a as ushort[,];
                            for (int i = 0; i < a.GetLength(0); i++)
                            {
                                for (int j = 0; j < a.GetLength(1); j++)
                                {
                                    pb[i, j] = uv;
                                }
                            }
                            return;
                        case 3:
                            ushort[,,] pc = a as ushort[,,];
                            for (int i = 0; i < a.GetLength(0); i++)
                            {
                                for (int j = 0; j < a.GetLength(1); j++)
                                {
                                    for (int k = 0; k < a.GetLength(2); k++)
                                    {
                                        pc[i, j, k] = uv;
                                    }

                                }
                            }
                            return;
                    }
                    break;

                // Fallback for element types without a typed branch, such as long, decimal, string
                // or reference types. SetValue accepts any object the element type can hold and
                // throws InvalidCastException otherwise. Here a boxed int is not converted to
                // long, for example.
                default:
                    switch (a.Rank)
                    {
                        case 1:
                            for (int i = 0; i < a.Length; i++)
                            {
                                a.SetValue(val, i);
                            }
                            return;

                        case 2:
                            for (int i = 0; i < a.GetLength(0); i++)
                            {
                                for (int j = 0; j < a.GetLength(1); j++)
                                {
                                    a.SetValue(val, i, j);
                                }
                            }
                            return;
                        case 3:
                            for (int i = 0; i < a.GetLength(0); i++)
                            {
                                for (int j = 0; j < a.GetLength(1); j++)
                                {
                                    for (int k = 0; k < a.GetLength(2); k++)
                                    {
                                        a.SetValue(val, i, j, k);
                                    }

                                }
                            }
                            return;
                    }
                    return;

            }
        }

        /// <summary>
        /// Updates a in place element by element: a[i] = func(a[i], b[i]) for matching indices,
        /// across ranks 1 to 3. The outer switch reads a's element type and the inner switch reads
        /// b's, and func is cast to the matching Func type. T1 must therefore be a's element type
        /// and T2 b's; otherwise the cast yields null and the first call throws
        /// NullReferenceException. For example, int a {1,2}, double b {0.5,1.5} and (x, y) =&gt; x
        /// + (int)y leave a as {1,3}.
        /// </summary>
        public static void TransformWith<T1, T2>(this Array a, Array b, Func<T1,T2,T1> func)
        {

            // Only b is checked for null explicitly. A null a throws NullReferenceException as
            // soon as its Rank is read.
            if (b == null)
            {
                throw new NullReferenceException("Second array must be initialized noncould be null");
            }
            // Equal rank is required but equal lengths are not. Loop bounds come from a alone, so
            // b must be at least as large as a in every dimension; otherwise an index throws
            // IndexOutOfRangeException partway through, after earlier elements of a have already
            // changed.
            if(a.Rank != b.Rank)
            {
                throw new ArgumentException("Arrays' Rank must match!");
            }
            Type ta = a.GetType().GetElementType();
            Type tb = b.GetType().GetElementType();
            if (a.Rank < 1)
            {
                throw new ArgumentException("Invalid array rank");
            }
            if (a.Rank > 3)
            {
                throw new ArgumentException("Only arrays up to 3 dimesnions are supported");
            }
            // a may hold int, double, byte, float or ushort, and for each of those b may hold any
            // of the same five types, giving 25 supported pairs. Any other element type in a
            // throws ArgumentException; any other element type in b throws
            // NotImplementedException.
            switch (Type.GetTypeCode(ta))
            {
                case TypeCode.Int32:
                    switch (Type.GetTypeCode(tb))
                    {
                        case TypeCode.Int32:
                            // Same-type case: with int a and int b, both T1 and T2 must be int,
                            // for example Func<int, int, int> (x, y) => x * y.
                            Func<int, int, int> fv = func as Func<int, int, int>;
                            switch (a.Rank)
                            {
                                case 1:
                                    int[] oi = a as int[];
                                    int[] pi = b as int[];
                                    for (int i = 0; i < a.Length; i++)
                                    {
                                        // b is only read. Each new value is written back into a,
                                        // so the results live in a after the call, and b keeps its
                                        // contents.
                                        oi[i] = fv(oi[i], pi[i]);
                                    }
                                    return;

                                case 2:
                                    int[,] oj = a as int[,];
                                    int[,] pj = b as int[,];
                                    // The loops run i over GetLength(0) and j over GetLength(1) of
                                    // a, so for a 2x3 pair the delegate runs six times in
                                    // row-major order: [0,0], [0,1], [0,2], [1,0] and so on. The
                                    // order only matters if func has side effects.
                                    for (int i = 0; i < a.GetLength(0); i++)
                                    {
                                        for (int j = 0; j < a.GetLength(1); j++)
                                        {
                                            oj[i, j] = fv(oj[i, j], pj[i, j]);
                                        }
                                    }
                                    return;
                                case 3:
                                    int[,,] ok = a as int[,,];
                                    int[,,] pk = b as int[,,];
                                    // The innermost index k varies fastest, and func runs once for
                                    // every element. Elements whose values would not change are
                                    // still rewritten.
                                    for (int i = 0; i < a.GetLength(0); i++)
                                    {
                                        for (int j = 0; j < a.GetLength(1); j++)
                                        {
                                            for (int k = 0; k < a.GetLength(2); k++)
                                            {
                                                ok[i, j, k] = fv(ok[i, j, k], pk[i, j, k]);
                                            }

                                        }
                                    }
                                    return;
                            }
                            break;

                        case TypeCode.Double:
                            // Mixed-type case: b's double values reach func unconverted, and func
                            // must return int. How the double is narrowed, whether by truncating
                            // or rounding, is up to the delegate.
                            Func<int, double, int> fi = func as Func<int, double, int>;
                            switch (a.Rank)
                            {
                                case 1:
                                    int[] ol = a as int[];
                                    double[] qa = b as double[];
                                    for (int i = 0; i < a.Length; i++)
                                    {
                                        ol[i] = fi(ol[i], qa[i]);
                                    }
                                    return;

                                case 2:
                                    int[,] om = a as int[,];
                                    double[,] qb = b as double[,];
                                    for (int i = 0; i < a.GetLength(0); i++)
                                    {
                                        for (int j = 0; j < a.GetLength(1); j++)
                                        {
                                            om[i, j] = fi(om[i, j], qb[i, j]);
                                        }
                                    }
                                    return;
                                case 3:
                                    int[,,] on = a as int[,,];
                                    double[,,] qc = b as double[,,];
                                    for (int i = 0; i < a.GetLength(0); i++)
                                    {
                                        for (int j = 0; j < a.GetLength(1); j++)
                                        {
                                            for (int k = 0; k < a.GetLength(2); k++)
                                            {
                                                on[i, j, k] = fi(on[i, j, k], qc[i, j, k]);
                                            }

                                        }
                                    }
                                    return;
                            }
                            break;


                        case TypeCode.Single:
                            // int a with float b: T2 must be float, and func returns the new int
                            // for each cell.
                            Func<int, Single, int> fj = func as Func<int, Single, int>;
                            switch (a.Rank)
                            {
                                case 1:
                                    int[] oo = a as int[];
                                    Single[] qd = b as Single[];
                                    for (int i = 0; i < a.Length; i++)
                                    {
                                        oo[i] = fj(oo[i], qd[i]);
                                    }
                                    return;

                                case 2:
                                    int[,] op = a as int[,];
                                    Single[,] qe = b as Single[,];
                                    for (int i = 0; i < a.GetLength(0); i++)
                                    {
                                        for (int j = 0; j < a.GetLength(1); j++)
                                        {
                                            op[i, j] = fj(op[i, j], qe[i, j]);
                                        }
                                    }
                                    return;
                                case 3:
                                    int[,,] oq = a as int[,,];
                                    Single[,,] qf = b as Single[,,];
                                    for (int i = 0; i < a.GetLength(0); i++)
                                    {
                                        for (int j = 0; j < a.GetLength(1); j++)
                                        {
                                            for (int k = 0; k < a.GetLength(2); k++)
                                            {
                                                oq[i, j, k] = fj(oq[i, j, k], qf[i, j, k]);
                                            }

                                        }
                                    }
                                    return;
                            }
                            break;


                        case TypeCode.UInt16:
                            // int a with ushort b: each ushort reaches func as-is, and func
                            // decides the int stored back.
                            Func<int, ushort, int> fk = func as Func<int, ushort, int>;
                            switch (a.Rank)
                            {
                                case 1:
                                    int[] or = a as int[];
                                    ushort[] qg = b as ushort[];
                                    for (int i = 0; i < a.Length; i++)
                                    {
                                        or[i] = fk(or[i], qg[i]);
                                    }
                                    return;

                                case 2:
                                    int[,] os = a as int[,];
                                    ushort[,] qh = b as ushort[,];
                                    for (int i = 0; i < a.GetLength(0); i++)
                                    {
                                        for (int j = 0; j < a.GetLength(1); j++)
                                        {
                                            os[i, j] = fk(os[i, j], qh[i, j]);
                                        }
                                    }
                                    return;
                                case 3:
                                    int[,,] ot = a as int[,,];
                                    ushort[,,] qi = b as ushort[,,];
                                    for (int i = 0; i < a.GetLength(0); i++)
                                    {
                                        for (int j = 0; j < a.GetLength(1); j++)
                                        {
                                            for (int k = 0; k < a.GetLength(2); k++)
                                            {
                                                ot[i, j, k] = fk(ot[i, j, k], qi[i, j, k]);
                                            }

                                        }
                                    }
                                    return;
                            }
                            break;


                        case TypeCode.Byte:
                            // int a with byte b, for example Func<int, byte, int> (x, y) => x + y
                            // to add 8-bit values into an int accumulator.
                            Func<int, byte, int> fl = func as Func<int, byte, int>;
                            switch (a.Rank)
                            {
                                case 1:
                                    int[] ou = a as int[];
                                    byte[] qj = b as byte[];
                                    for (int i = 0; i < a.Length; i++)
                                    {
                                        ou[i] = fl(ou[i], qj[i]);
                                    }
                                    return;

                                case 2:
                                    int[,] ov = a as int[,];
                                    byte[,] qk = b as byte[,];
                                    for (int i = 0; i < a.GetLength(0); i++)
                                    {
                                        for (int j = 0; j < a.GetLength(1); j++)
                                        {
                                            ov[i, j] = fl(ov[i, j], qk[i, j]);
                                        }
                                    }
                                    return;
                                case 3:
                                    int[,,] ow = a as int[,,];
                                    byte[,,] ql = b as byte[,,];
                                    for (int i = 0; i < a.GetLength(0); i++)
                                    {
                                        for (int j = 0; j < a.GetLength(1); j++)
                                        {
                                            for (int k = 0; k < a.GetLength(2); k++)
                                            {
                                                ow[i, j, k] = fl(ow[i, j, k], ql[i, j, k]);
                                            }

                                        }
                                    }
                                    return;
                            }
                            break;

                        default:
                            // A b element type outside the five listed ones, such as long, is
                            // rejected here before a is modified.
                            throw new NotImplementedException("This method does not work with non-matching element types");

                    }
                    break;

                case TypeCode.Double:
                    switch (Type.GetTypeCode(tb))
                    {
                        case TypeCode.Int32:
                            // double a with int b: func receives the int unconverted and returns
                            // the new double.
                            Func<double, int, double> fi = func as Func<double, int, double>;
                            switch (a.Rank)
                            {
                                case 1:
                                    double[] oi = a as double[];
                                    int[] pi = b as int[];
                                    for (int i = 0; i < a.Length; i++)
                                    {
                                        oi[i] = fi(oi[i], pi[i]);
                                    }
                                    return;

                                case 2:
                                    double[,] oj = a as double[,];
                                    int[,] pj = b as int[,];
                                    for (int i = 0; i < a.GetLength(0); i++)
                                    {
                                        for (int j = 0; j < a.GetLength(1); j++)
                                        {
                                            oj[i, j] = fi(oj[i, j], pj[i, j]);
                                        }
                                    }
                                    return;
                                case 3:
                                    double[,,] ok = a as double[,,];
                                    int[,,] pk = b as int[,,];
                                    for (int i = 0; i < a.GetLength(0); i++)
                                    {
                                        for (int j = 0; j < a.GetLength(1); j++)
                                        {
                                            for (int k = 0; k < a.GetLength(2); k++)
                                            {
                                                ok[i, j, k] = fi(ok[i, j, k], pk[i, j, k]);
                                            }

                                        }
                                    }
                                    return;
                            }
                            break;

                        case TypeCode.Double:
                            // double with double, for example (x, y) => x * y for a cell-wise
                            // product that replaces a's values.
                            Func<double, double, double> fv = func as Func<double, double, double>;
                            switch (a.Rank)
                            {
                                case 1:
                                    double[] ol = a as double[];
                                    double[] pa = b as double[];
                                    for (int i = 0; i < a.Length; i++)
                                    {
                                        ol[i] = fv(ol[i], pa[i]);
                                    }
                                    return;

                                case 2:
                                    double[,] om = a as double[,];
                                    double[,] pb = b as double[,];
                                    for (int i = 0; i < a.GetLength(0); i++)
                                    {
                                        for (int j = 0; j < a.GetLength(1); j++)
                                        {
                                            om[i, j] = fv(om[i, j], pb[i, j]);
                                        }
                                    }
                                    return;
                                case 3:
                                    double[,,] on = a as double[,,];
                                    double[,,] pc = b as double[,,];
                                    for (int i = 0; i < a.GetLength(0); i++)
                                    {
                                        for (int j = 0; j < a.GetLength(1); j++)
                                        {
                                            for (int k = 0; k < a.GetLength(2); k++)
                                            {
                                                on[i, j, k] = fv(on[i, j, k], pc[i, j, k]);
                                            }

                                        }
                                    }
                                    return;
                            }
                            break;


                        case TypeCode.Single:
                            // double a with float b. The delegate can widen the float itself,
                            // since T2 is float.
                            Func<double, Single, double> fj = func as Func<double, Single, double>;
                            switch (a.Rank)
                            {
                                case 1:
                                    double[] oo = a as double[];
                                    Single[] pd = b as Single[];
                                    for (int i = 0; i < a.Length; i++)
                                    {
                                        oo[i] = fj(oo[i], pd[i]);
                                    }
                                    return;

                                case 2:
                                    double[,] op = a as double[,];
                                    Single[,] pe = b as Single[,];
                                    for (int i = 0; i < a.GetLength(0); i++)
                                    {
                                        for (int j = 0; j < a.GetLength(1); j++)
                                        {
                                            op[i, j] = fj(op[i, j], pe[i, j]);
                                        }
                                    }
                                    return;
                                case 3:
                                    double[,,] oq = a as double[,,];
                                    Single[,,] pf = b as Single[,,];
                                    for (int i = 0; i < a.GetLength(0); i++)
                                    {
                                        for (int j = 0; j < a.GetLength(1); j++)
                                        {
                                            for (int k = 0; k < a.GetLength(2); k++)
                                            {
                                                oq[i, j, k] = fj(oq[i, j, k], pf[i, j, k]);
                                            }

                                        }
                                    }
                                    return;
                            }
                            break;


                        case TypeCode.UInt16:
                            // double a with ushort b, with each ushort passed to func unchanged.
                            Func<double, ushort, double> fk = func as Func<double, ushort, double>;
                            switch (a.Rank)
                            {
                                case 1:
                                    double[] or = a as double[];
                                    ushort[] pg = b as ushort[];
                                    for (int i = 0; i < a.Length; i++)
                                    {
                                        or[i] = fk(or[i], pg[i]);
                                    }
                                    return;

                                case 2:
                                    double[,] os = a as double[,];
                                    ushort[,] ph = b as ushort[,];
                                    for (int i = 0; i < a.GetLength(0); i++)
                                    {
                                        for (int j = 0; j < a.GetLength(1); j++)
                                        {
                                            os[i, j] = fk(os[i, j], ph[i, j]);
                                        }
                                    }
                                    return;
                                case 3:
                                    double[,,] ot = a as double[,,];
                                    ushort[,,] pi = b as ushort[,,];
                                    for (int i = 0; i < a.GetLength(0); i++)
                                    {
                                        for (int j = 0; j < a.GetLength(1); j++)
                                        {
                                            for (int k = 0; k < a.GetLength(2); k++)
                                            {
                                                ot[i, j, k] = fk(ot[i, j, k], pi[i, j, k]);
                                            }

                                        }
                                    }
                                    return;
                            }
                            break;


                        case TypeCode.Byte:
                            // double a with byte b. For example, (x, y) => x * y / 255.0 scales
                            // each double by an 8-bit weight, so a weight of 255 keeps the value.
                            Func<double, byte, double> fl = func as Func<double, byte, double>;
                            switch (a.Rank)
                            {
                                case 1:
                                    double[] ou = a as double[];
                                    byte[] pj = b as byte[];
                                    for (int i = 0; i < a.Length; i++)
                                    {
                                        ou[i] = fl(ou[i], pj[i]);
                                    }
                                    return;

                                case 2:
                                    double[,] ov = a as double[,];
                                    byte[,] pk = b as byte[,];
                                    for (int i = 0; i < a.GetLength(0); i++)
                                    {
                                        for (int j = 0; j < a.GetLength(1); j++)
                                        {
                                            ov[i, j] = fl(ov[i, j], pk[i, j]);
                                        }
                                    }
                                    return;
                                case 3:
                                    double[,,] ow = a as double[,,];
                                    byte[,,] pl = b as byte[,,];
                                    for (int i = 0; i < a.GetLength(0); i++)
                                    {
                                        for (int j = 0; j < a.GetLength(1); j++)
                                        {
                                            for (int k = 0; k < a.GetLength(2); k++)
                                            {
                                                ow[i, j, k] = fl(ow[i, j, k], pl[i, j, k]);
                                            }

                                        }
                                    }
                                    return;
                            }
                            break;

                        default:
                            throw new NotImplementedException("This method does not work with non-matching element types");

                    }
                    break;

                case TypeCode.Byte:
                    switch (Type.GetTypeCode(tb))
                    {
                        case TypeCode.Int32:
                            // byte a with int b: func must itself produce a byte. For example, (x,
                            // y) => (byte)Math.Min(255, x + y) keeps 200 + 100 at 255 instead of
                            // letting it wrap.
                            Func<byte, int, byte> fi = func as Func<byte, int, byte>;
                            switch (a.Rank)
                            {
                                case 1:
                                    byte[] oi = a as byte[];
                                    int[] pi = b as int[];
                                    for (int i = 0; i < a.Length; i++)
                                    {
                                        oi[i] = fi(oi[i], pi[i]);
                                    }
                                    return;

                                case 2:
                                    byte[,] oj = a as byte[,];
                                    int[,] pj = b as int[,];
                                    for (int i = 0; i < a.GetLength(0); i++)
                                    {
                                        for (int j = 0; j < a.GetLength(1); j++)
                                        {
                                            oj[i, j] = fi(oj[i, j], pj[i, j]);
                                        }
                                    }
                                    return;
                                case 3:
                                    byte[,,] ok = a as byte[,,];
                                    int[,,] pk = b as int[,,];
                                    for (int i = 0; i < a.GetLength(0); i++)
                                    {
                                        for (int j = 0; j < a.GetLength(1); j++)
                                        {
                                            for (int k = 0; k < a.GetLength(2); k++)
                                            {
                                                ok[i, j, k] = fi(ok[i, j, k], pk[i, j, k]);
                                            }

                                        }
                                    }
                                    return;
                            }
                            break;


                        case TypeCode.Single:
                            // byte a with float b; the float-to-byte choice is made inside func.
                            Func<byte, Single, byte> fj = func as Func<byte, Single, byte>;
                            switch (a.Rank)
                            {
                                case 1:
                                    byte[] ol = a as byte[];
                                    Single[] pa = b as Single[];
                                    for (int i = 0; i < a.Length; i++)
                                    {
                                        ol[i] = fj(ol[i], pa[i]);
                                    }
                                    return;

                                case 2:
                                    byte[,] om = a as byte[,];
                                    Single[,] pb = b as Single[,];
                                    for (int i = 0; i < a.GetLength(0); i++)
                                    {
                                        for (int j = 0; j < a.GetLength(1); j++)
                                        {
                                            om[i, j] = fj(om[i, j], pb[i, j]);
                                        }
                                    }
                                    return;
                                case 3:
                                    byte[,,] on = a as byte[,,];
                                    Single[,,] pc = b as Single[,,];
                                    for (int i = 0; i < a.GetLength(0); i++)
                                    {
                                        for (int j = 0; j < a.GetLength(1); j++)
                                        {
                                            for (int k = 0; k < a.GetLength(2); k++)
                                            {
                                                on[i, j, k] = fj(on[i, j, k], pc[i, j, k]);
                                            }

                                        }
                                    }
                                    return;
                            }
                            break;


                        case TypeCode.UInt16:
                            // byte a with ushort b; the delegate returns the byte stored in a.
                            Func<byte, ushort, byte> fk = func as Func<byte, ushort, byte>;
                            switch (a.Rank)
                            {
                                case 1:
                                    byte[] oo = a as byte[];
                                    ushort[] pd = b as ushort[];
                                    for (int i = 0; i < a.Length; i++)
                                    {
                                        oo[i] = fk(oo[i], pd[i]);
                                    }
                                    return;

                                case 2:
                                    byte[,] op = a as byte[,];
                                    ushort[,] pe = b as ushort[,];
                                    for (int i = 0; i < a.GetLength(0); i++)
                                    {
                                        for (int j = 0; j < a.GetLength(1); j++)
                                        {
                                            op[i, j] = fk(op[i, j], pe[i, j]);
                                        }
                                    }
                                    return;
                                case 3:
                                    byte[,,] oq = a as byte[,,];
                                    ushort[,,] pf = b as ushort[,,];
                                    for (int i = 0; i < a.GetLength(0); i++)
                                    {
                                        for (int j = 0; j < a.GetLength(1); j++)
                                        {
                                            for (int k = 0; k < a.GetLength(2); k++)
                                            {
                                                oq[i, j, k] = fk(oq[i, j, k], pf[i, j, k]);
                                            }

                                        }
                                    }
                                    return;
                            }
                            break;


                        case TypeCode.Double:
                            // byte a with double b; func returns a byte, so any rounding or
                            // clamping must happen inside it.
                            Func<byte, double, byte> fl = func as Func<byte, double, byte>;
                            switch (a.Rank)
                            {
                                case 1:
                                    byte[] or = a as byte[];
                                    double[] pg = b as double[];
                                    for (int i = 0; i < a.Length; i++)
                                    {
                                        or[i] = fl(or[i], pg[i]);
                                    }
                                    return;

                                case 2:
                                    byte[,] os = a as byte[,];
                                    double[,] ph = b as double[,];
                                    for (int i = 0; i < a.GetLength(0); i++)
                                    {
                                        for (int j = 0; j < a.GetLength(1); j++)
                                        {
                                            os[i, j] = fl(os[i, j], ph[i, j]);
                                        }
                                    }
                                    return;
                                case 3:
                                    byte[,,] ot = a as byte[,,];
                                    double[,,] pi = b as double[,,];
                                    for (int i = 0; i < a.GetLength(0); i++)
                                    {
                                        for (int j = 0; j < a.GetLength(1); j++)
                                        {
                                            for (int k = 0; k < a.GetLength(2); k++)
                                            {
                                                ot[i, j, k] = fl(ot[i, j, k], pi[i, j, k]);
                                            }

                                        }
                                    }
                                    return;
                            }
                            break;


                        case TypeCode.Byte:
                            // byte with byte. C# arithmetic on byte operands yields int, so a
                            // delegate such as (x, y) => (byte)(x + y) needs the cast; with 200
                            // and 100 it wraps to 44 in an unchecked context.
                            Func<byte, byte, byte> fv = func as Func<byte, byte, byte>;
                            switch (a.Rank)
                            {
                                case 1:
                                    byte[] ou = a as byte[];
                                    byte[] pj = b as byte[];
                                    for (int i = 0; i < a.Length; i++)
                                    {
                                        ou[i] = fv(ou[i], pj[i]);
                                    }
                                    return;

                                case 2:
                                    byte[,] ov = a as byte[,];
                                    byte[,] pk = b as byte[,];
                                    for (int i = 0; i < a.GetLength(0); i++)
                                    {
                                        for (int j = 0; j < a.GetLength(1); j++)
                                        {
                                            ov[i, j] = fv(ov[i, j], pk[i, j]);
                                        }
                                    }
                                    return;
                                case 3:
                                    byte[,,] ow = a as byte[,,];
                                    byte[,,] pl = b as byte[,,];
                                    for (int i = 0; i < a.GetLength(0); i++)
                                    {
                                        for (int j = 0; j < a.GetLength(1); j++)
                                        {
                                            for (int k = 0; k < a.GetLength(2); k++)
                                            {
                                                ow[i, j, k] = fv(ow[i, j, k], pl[i, j, k]);
                                            }

                                        }
                                    }
                                    return;
                            }
                            break;

                        default:
                            throw new NotImplementedException("This method does not work with non-matching element types");

                    }
                    break;

                case TypeCode.Single:
                    switch (Type.GetTypeCode(tb))
                    {
                        case TypeCode.Int32:
                            // float a with int b; the int reaches func without conversion.
                            Func<Single, int, Single> fi = func as Func<Single, int, Single>;
                            switch (a.Rank)
                            {
                                case 1:
                                    Single[] og = a as Single[];
                                    int[] pi = b as int[];
                                    for (int i = 0; i < a.Length; i++)
                                    {
                                        og[i] = fi(og[i], pi[i]);
                                    }
                                    return;

                                case 2:
                                    Single[,] oh = a as Single[,];
                                    int[,] pj = b as int[,];
                                    for (int i = 0; i < a.GetLength(0); i++)
                                    {
                                        for (int j = 0; j < a.GetLength(1); j++)
                                        {
                                            oh[i, j] = fi(oh[i, j], pj[i, j]);
                                        }
                                    }
                                    return;
                                case 3:
                                    Single[,,] oi = a as Single[,,];
                                    int[,,] pk = b as int[,,];
                                    for (int i = 0; i < a.GetLength(0); i++)
                                    {
                                        for (int j = 0; j < a.GetLength(1); j++)
                                        {
                                            for (int k = 0; k < a.GetLength(2); k++)
                                            {
                                                oi[i, j, k] = fi(oi[i, j, k], pk[i, j, k]);
                                            }

                                        }
                                    }
                                    return;
                            }
                            break;

                        case TypeCode.Byte:
                            // float a with byte b, where T2 must be byte and the delegate returns
                            // the float written into a.
                            Func<Single, byte, Single> fj = func as Func<Single, byte, Single>;
                            switch (a.Rank)
                            {
                                case 1:
                                    Single[] ol = a as Single[];
                                    byte[] pa = b as byte[];
                                    for (int i = 0; i < a.Length; i++)
                                    {
                                        ol[i] = fj(ol[i], pa[i]);
                                    }
                                    return;

                                case 2:
                                    Single[,] om = a as Single[,];
                                    byte[,] pb = b as byte[,];
                                    for (int i = 0; i < a.GetLength(0); i++)
                                    {
                                        for (int j = 0; j < a.GetLength(1); j++)
                                        {
                                            om[i, j] = fj(om[i, j], pb[i, j]);
                                        }
                                    }
                                    return;
                                case 3:
                                    Single[,,] on = a as Single[,,];
                                    byte[,,] pc = b as byte[,,];
                                    for (int i = 0; i < a.GetLength(0); i++)
                                    {
                                        for (int j = 0; j < a.GetLength(1); j++)
                                        {
                                            for (int k = 0; k < a.GetLength(2); k++)
                                            {
                                                on[i, j, k] = fj(on[i, j, k], pc[i, j, k]);
                                            }

                                        }
                                    }
                                    return;
                            }
                            break;


                        case TypeCode.UInt16:
                            // float a with ushort b; func receives each ushort unchanged.
                            Func<Single, ushort, Single> fk = func as Func<Single, ushort, Single>;
                            switch (a.Rank)
                            {
                                case 1:
                                    Single[] oo = a as Single[];
                                    ushort[] pd = b as ushort[];
                                    for (int i = 0; i < a.Length; i++)
                                    {
                                        oo[i] = fk(oo[i], pd[i]);
                                    }
                                    return;

                                case 2:
                                    Single[,] op = a as Single[,];
                                    ushort[,] pe = b as ushort[,];
                                    for (int i = 0; i < a.GetLength(0); i++)
                                    {
                                        for (int j = 0; j < a.GetLength(1); j++)
                                        {
                                            op[i, j] = fk(op[i, j], pe[i, j]);
                                        }
                                    }
                                    return;
                                case 3:
                                    Single[,,] oq = a as Single[,,];
                                    ushort[,,] pf = b as ushort[,,];
                                    for (int i = 0; i < a.GetLength(0); i++)
                                    {
                                        for (int j = 0; j < a.GetLength(1); j++)
                                        {
                                            for (int k = 0; k < a.GetLength(2); k++)
                                            {
                                                oq[i, j, k] = fk(oq[i, j, k], pf[i, j, k]);
                                            }

                                        }
                                    }
                                    return;
                            }
                            break;
                        case TypeCode.Double:
                            // float a with double b: func returns float, so any narrowing from
                            // double happens inside it.
                            Func<Single, double, Single> fl = func as Func<Single, double, Single>;
                            switch (a.Rank)
                            {
                                case 1:
                                    Single[] or = a as Single[];
                                    double[] pg = b as double[];
                                    for (int i = 0; i < a.Length; i++)
                                    {
                                        or[i] = fl(or[i], pg[i]);
                                    }
                                    return;

                                case 2:
                                    Single[,] os = a as Single[,];
                                    double[,] ph = b as double[,];
                                    for (int i = 0; i < a.GetLength(0); i++)
                                    {
                                        for (int j = 0; j < a.GetLength(1); j++)
                                        {
                                            os[i, j] = fl(os[i, j], ph[i, j]);
                                        }
                                    }
                                    return;
                                case 3:
                                    Single[,,] ot = a as Single[,,];
                                    double[,,] pi = b as double[,,];
                                    for (int i = 0; i < a.GetLength(0); i++)
                                    {
                                        for (int j = 0; j < a.GetLength(1); j++)
                                        {
                                            for (int k = 0; k < a.GetLength(2); k++)
                                            {
                                                ot[i, j, k] = fl(ot[i, j, k], pi[i, j, k]);
                                            }

                                        }
                                    }
                                    return;
                            }
                            break;

                        case TypeCode.Single:
                            // float with float, for example (x, y) => x - y for a cell-wise
                            // difference kept in a.
                            Func<Single, Single, Single> fv = func as Func<Single, Single, Single>;
                            switch (a.Rank)
                            {
                                case 1:
                                    Single[] ou = a as Single[];
                                    Single[] pj = b as Single[];
                                    for (int i = 0; i < a.Length; i++)
                                    {
                                        ou[i] = fv(ou[i], pj[i]);
                                    }
                                    return;

                                case 2:
                                    Single[,] ov = a as Single[,];
                                    Single[,] pk = b as Single[,];
                                    for (int i = 0; i < a.GetLength(0); i++)
                                    {
                                        for (int j = 0; j < a.GetLength(1); j++)
                                        {
                                            ov[i, j] = fv(ov[i, j], pk[i, j]);
                                        }
                                    }
                                    return;
                                case 3:
                                    Single[,,] ow = a as Single[,,];
                                    Single[,,] pl = b as Single[,,];
                                    for (int i = 0; i < a.GetLength(0); i++)
                                    {
                                        for (int j = 0; j < a.GetLength(1); j++)
                                        {
                                            for (int k = 0; k < a.GetLength(2); k++)
                                            {
                                                ow[i, j, k] = fv(ow[i, j, k], pl[i, j, k]);
                                            }

                                        }
                                    }
                                    return;
                            }
                            break;

                        default:
                            throw new NotImplementedException("This method does not work with non-matching element types");

                    }
                    break;

                case TypeCode.UInt16:
                    switch (Type.GetTypeCode(tb))
                    {
                        case TypeCode.Int32:
                            // ushort a with int b; the delegate returns the ushort stored back.
                            Func<ushort, int, ushort> fi = func as Func<ushort, int, ushort>;
                            switch (a.Rank)
                            {
                                case 1:
                                    ushort[] og = a as ushort[];
                                    int[] pi = b as int[];
                                    for (int i = 0; i < a.Length; i++)
                                    {
                                        og[i] = fi(og[i], pi[i]);
                                    }
                                    return;

                                case 2:
                                    ushort[,] oh = a as ushort[,];
                                    int[,] pj = b as int[,];
                                    for (int i = 0; i < a.GetLength(0); i++)
                                    {
                                        for (int j = 0; j < a.GetLength(1); j++)
                                        {
                                            oh[i, j] = fi(oh[i, j], pj[i, j]);
                                        }
                                    }
                                    return;
                                case 3:
                                    ushort[,,] oi = a as ushort[,,];
                                    int[,,] pk = b as int[,,];
                                    for (int i = 0; i < a.GetLength(0); i++)
                                    {
                                        for (int j = 0; j < a.GetLength(1); j++)
                                        {
                                            for (int k = 0; k < a.GetLength(2); k++)
                                            {
                                                oi[i, j, k] = fi(oi[i, j, k], pk[i, j, k]);
                                            }

                                        }
                                    }
                                    return;
                            }
                            break;

                        case TypeCode.Byte:
                            // ushort a with byte b; each byte passes to func as-is.
                            Func<ushort, byte, ushort> fj = func as Func<ushort, byte, ushort>;
                            switch (a.Rank)
                            {
                                case 1:
                                    ushort[] ol = a as ushort[];
                                    byte[] pa = b as byte[];
                                    for (int i = 0; i < a.Length; i++)
                                    {
                                        ol[i] = fj(ol[i], pa[i]);
                                    }
                                    return;

                                case 2:
                                    ushort[,] om = a as ushort[,];
                                    byte[,] pb = b as byte[,];
                                    for (int i = 0; i < a.GetLength(0); i++)
                                    {
                                        for (int j = 0; j < a.GetLength(1); j++)
                                        {
                                            om[i, j] = fj(om[i, j], pb[i, j]);
                                        }
                                    }
                                    return;
                                case 3:
                                    ushort[,,] on = a as ushort[,,];
                                    byte[,,] pc = b as byte[,,];
                                    for (int i = 0; i < a.GetLength(0); i++)
                                    {
                                        for (int j = 0; j < a.GetLength(1); j++)
                                        {
                                            for (int k = 0; k < a.GetLength(2); k++)
                                            {
                                                on[i, j, k] = fj(on[i, j, k], pc[i, j, k]);
                                            }

                                        }
                                    }
                                    return;
                            }
                            break;


                        case TypeCode.Single:
                            // ushort a with float b, with the conversion back to ushort done by
                            // func.
                            Func<ushort, Single, ushort> fk = func as Func<ushort, Single, ushort>;
                            switch (a.Rank)
                            {
                                case 1:
                                    ushort[] oo = a as ushort[];
                                    Single[] pd = b as Single[];
                                    for (int i = 0; i < a.Length; i++)
                                    {
                                        oo[i] = fk(oo[i], pd[i]);
                                    }
                                    return;

                                case 2:
                                    ushort[,] op = a as ushort[,];
                                    Single[,] pe = b as Single[,];
                                    for (int i = 0; i < a.GetLength(0); i++)
                                    {
                                        for (int j = 0; j < a.GetLength(1); j++)
                                        {
                                            op[i, j] = fk(op[i, j], pe[i, j]);
                                        }
                                    }
                                    return;
                                case 3:
                                    ushort[,,] oq = a as ushort[,,];
                                    Single[,,] pf = b as Single[,,];
                                    for (int i = 0; i < a.GetLength(0); i++)
                                    {
                                        for (int j = 0; j < a.GetLength(1); j++)
                                        {
                                            for (int k = 0; k < a.GetLength(2); k++)
                                            {
                                                oq[i, j, k] = fk(oq[i, j, k], pf[i, j, k]);
                                            }

                                        }
                                    }
                                    return;
                            }
                            break;
                        case TypeCode.Double:
                            // ushort a with double b, where T2 must be double.
                            Func<ushort, double, ushort> fl = func as Func<ushort, double, ushort>;
                            switch (a.Rank)
                            {
                                case 1:
                                    ushort[] or = a as ushort[];
                                    double[] pg = b as double[];
                                    for (int i = 0; i < a.Length; i++)
                                    {
                                        or[i] = fl(or[i], pg[i]);
                                    }
                                    return;

                                case 2:
                                    ushort[,] os = a as ushort[,];
                                    double[,] ph = b as double[,];
                                    for (int i = 0; i < a.GetLength(0); i++)
                                    {
                                        for (int j = 0; j < a.GetLength(1); j++)
                                        {
                                            os[i, j] = fl(os[i, j], ph[i, j]);
                                        }
                                    }
                                    return;
                                case 3:
                                    ushort[,,] ot = a as ushort[,,];
                                    double[,,] pi = b as double[,,];
                                    for (int i = 0; i < a.GetLength(0); i++)
                                    {
                                        for (int j = 0; j < a.GetLength(1); j++)
                                        {
                                            for (int k = 0; k < a.GetLength(2); k++)
                                            {
                                                ot[i, j, k] = fl(ot[i, j, k], pi[i, j, k]);
                                            }

                                        }
                                    }
                                    return;
                            }
                            break;

                        case TypeCode.UInt16:
                            // ushort with ushort. As with byte, ushort arithmetic produces int, so
                            // the delegate must cast its result back to ushort.
                            Func<ushort, ushort, ushort> fv = func as Func<ushort, ushort, ushort>;
                            switch (a.Rank)
                            {
                                case 1:
                                    ushort[] ou = a as ushort[];
                                    ushort[] pj = b as ushort[];
                                    for (int i = 0; i < a.Length; i++)
                                    {
                                        ou[i] = fv(ou[i], pj[i]);
                                    }
                                    return;

                                case 2:
                                    ushort[,] ov = a as ushort[,];
                                    ushort[,] pk = b as ushort[,];
                                    for (int i = 0; i < a.GetLength(0); i++)
                                    {
                                        for (int j = 0; j < a.GetLength(1); j++)
                                        {
                                            ov[i, j] = fv(ov[i, j], pk[i, j]);
                                        }
                                    }
                                    return;
                                case 3:
                                    ushort[,,] ow = a as ushort[,,];
                                    ushort[,,] pl = b as ushort[,,];
                                    for (int i = 0; i < a.GetLength(0); i++)
                                    {
                                        for (int j = 0; j < a.GetLength(1); j++)
                                        {
                                            for (int k = 0; k < a.GetLength(2); k++)
                                            {
                                                ow[i, j, k] = fv(ow[i, j, k], pl[i, j, k]);
                                            }

                                        }
                                    }
                                    return;
                            }
                            break;

                        default:
                            throw new NotImplementedException("This method does not work with non-matching element types");

                    }
                    break;

                default:
                    // An element type in a other than the five supported ones throws
                    // ArgumentException, and nothing has been written to either array.
                    throw new ArgumentException("Must be working with valid numeric type");

            }

        }

        /// <summary>
        /// Replaces each element of a 1D, 2D or 3D array with func applied to it, in place, in
        /// row-major order. func is cast to the Func type matching the element type, so T must
        /// equal that type. A Func&lt;int,int&gt; on a double array casts to null and throws
        /// NullReferenceException at the first element, while an empty array returns without
        /// calling func. For example, a double[] {1,2,3} with x =&gt; x * 2 becomes {2,4,6}.
        /// </summary>
        public static void Transform<T>(this Array a, Func<T,T> func)
        {
            // There is no explicit null check, so a null a throws NullReferenceException when its
            // type is read.
            Type t = a.GetType().GetElementType();
            if (a.Rank < 1)
            {
                throw new ArgumentException("Array must be at least one dimensional");
            }
            if (a.Rank > 3)
            {
                throw new ArgumentException("Only arrays up to 3 dimesnions are supported");
            }
            switch (Type.GetTypeCode(t))
            {
                case TypeCode.Int32:
                    // Integer arrays need a Func<int,int>, for example x => Math.Abs(x), which
                    // turns {-3, 4} into {3, 4}.
                    Func<int, int>  fv = func as Func<int, int>;
                    switch (a.Rank)
                    {
                        case 1:
                            int[] ol = a as int[];
                            for (int i = 0; i < a.Length; i++)
                            {
                                ol[i] = fv(ol[i]);
                            }
                            return;

                        case 2:
                            int[,] om = a as int[,];
                            for (int i = 0; i < a.GetLength(0); i++)
                            {
                                for (int j = 0; j < a.GetLength(1); j++)
                                {
                                    om[i, j] = fv(om[i, j]);
                                }
                            }
                            return;
                        case 3:
                            int[,,] on = a as int[,,];
                            for (int i = 0; i < a.GetLength(0); i++)
                            {
                                for (int j = 0; j < a.GetLength(1); j++)
                                {
                                    for (int k = 0; k < a.GetLength(2); k++)
                                    {
                                        on[i, j, k] = fv(on[i, j, k]);
                                    }

                                }
                            }
                            return;
                    }
                    break;

                case TypeCode.Double:
                    // Double arrays need a Func<double,double>, for example Math.Sqrt, which turns
                    // {4, 9} into {2, 3}.
                    Func<double, double> fi = func as Func<double, double>;
                    switch (a.Rank)
                    {
                        case 1:
                            double[] ol = a as double[];
                            for (int i = 0; i < a.Length; i++)
                            {
                                ol[i] = fi(ol[i]);
                            }
                            return;

                        case 2:
                            double[,] om = a as double[,];
                            for (int i = 0; i < a.GetLength(0); i++)
                            {
                                for (int j = 0; j < a.GetLength(1); j++)
                                {
                                    om[i, j] = fi(om[i, j]);
                                }
                            }
                            return;
                        case 3:
                            double[,,] on = a as double[,,];
                            for (int i = 0; i < a.GetLength(0); i++)
                            {
                                for (int j = 0; j < a.GetLength(1); j++)
                                {
                                    for (int k = 0; k < a.GetLength(2); k++)
                                    {
                                        on[i, j, k] = fi(on[i, j, k]);
                                    }

                                }
                            }
                            return;
                    }
                    break;

                case TypeCode.Byte:
                    // byte results must be cast back inside func. For example, x => (byte)(255 -
                    // x) turns 0 into 255 and 200 into 55.
                    Func<byte, byte> fj = func as Func<byte, byte>;
                    switch (a.Rank)
                    {
                        case 1:
                            byte[] ol = a as byte[];
                            for (int i = 0; i < a.Length; i++)
                            {
                                ol[i] = fj(ol[i]);
                            }
                            return;

                        case 2:
                            byte[,] om = a as byte[,];
                            for (int i = 0; i < a.GetLength(0); i++)
                            {
                                for (int j = 0; j < a.GetLength(1); j++)
                                {
                                    om[i, j] = fj(om[i, j]);
                                }
                            }
                            return;
                        case 3:
                            byte[,,] on = a as byte[,,];
                            for (int i = 0; i < a.GetLength(0); i++)
                            {
                                for (int j = 0; j < a.GetLength(1); j++)
                                {
                                    for (int k = 0; k < a.GetLength(2); k++)
                                    {
                                        on[i, j, k] = fj(on[i, j, k]);
                                    }

                                }
                            }
                            return;
                    }
                    break;

                case TypeCode.Single:
                    // Float arrays need a Func<float,float>; a double-returning lambda does not
                    // match T.
                    Func<Single, Single> fk = func as Func<Single, Single>;
                    switch (a.Rank)
                    {
                        case 1:
                            Single[] ol = a as Single[];
                            for (int i = 0; i < a.Length; i++)
                            {
                                ol[i] = fk(ol[i]);
                            }
                            return;

                        case 2:
                            Single[,] om = a as Single[,];
                            for (int i = 0; i < a.GetLength(0); i++)
                            {
                                for (int j = 0; j < a.GetLength(1); j++)
                                {
                                    om[i, j] = fk(om[i, j]);
                                }
                            }
                            return;
                        case 3:
                            Single[,,] on = a as Single[,,];
                            for (int i = 0; i < a.GetLength(0); i++)
                            {
                                for (int j = 0; j < a.GetLength(1); j++)
                                {
                                    for (int k = 0; k < a.GetLength(2); k++)
                                    {
                                        on[i, j, k] = fk(on[i, j, k]);
                                    }

                                }
                            }
                            return;
                    }
                    break;

                case TypeCode.UInt16:
                    // ushort arrays need a Func<ushort,ushort>, with the same cast-back need as
                    // byte.
                    Func<ushort, ushort> fl = func as Func<ushort, ushort>;
                    switch (a.Rank)
                    {
                        case 1:
                            ushort[] ol = a as ushort[];
                            for (int i = 0; i < a.Length; i++)
                            {
                                ol[i] = fl(ol[i]);
                            }
                            return;

                        case 2:
                            ushort[,] om = a as ushort[,];
                            for (int i = 0; i < a.GetLength(0); i++)
                            {
                                for (int j = 0; j < a.GetLength(1); j++)
                                {
                                    om[i, j] = fl(om[i, j]);
                                }
                            }
                            return;
                        case 3:
                            ushort[,,] on = a as ushort[,,];
                            for (int i = 0; i < a.GetLength(0); i++)
                            {
                                for (int j = 0; j < a.GetLength(1); j++)
                                {
                                    for (int k = 0; k < a.GetLength(2); k++)
                                    {
                                        on[i, j, k] = fl(on[i, j, k]);
                                    }

                                }
                            }
                            return;
                    }
                    break;
                default:
                    // Element types such as long or decimal are not supported and throw
                    // ArgumentException without any change to the array.
                    throw new ArgumentException("Valid input array, but type is not supported");
            }
        }

        /// <summary>
        /// Unboxes a boxed byte, ushort, float, double or int and widens it to double; each of
        /// these converts exactly. Other types, including long and decimal, throw
        /// ArgumentException, and a null val throws NullReferenceException at GetType. For example,
        /// a boxed (byte)7 gives 7.0.
        /// </summary>
        public static double ValFromObject(object val)
        {
            switch (Type.GetTypeCode(val.GetType()))
            {
                case TypeCode.Byte:
                    // The unbox must name the exact boxed type, so each case casts to its own type
                    // first and lets the implicit widening to double follow.
                    return (byte)val;
                case TypeCode.UInt16:
                    return (ushort)val;

                case TypeCode.Single:
                    return (Single)val;

                case TypeCode.Double:
                    return (double)val;

                case TypeCode.Int32:
                    return (int)val;
                default:
                    throw new ArgumentException("Unsupported data type!");
            }
        }

        /// <summary>
        /// Turns a square 2D array into a diagonal matrix. Every cell is first cleared to zero,
        /// then each [i, i] is set to val. For a 3x3 int array and val 5, cells [0,0], [1,1] and
        /// [2,2] become 5 and the other six become 0. val may be any type ValFromObject accepts,
        /// whatever the array's element type, because it passes through double first.
        /// </summary>
        public static void MakeDiagonal(this Array a, Object val)
        {
            if (a == null)
            {
                throw new NullReferenceException("Input array must be initialized");
            }
            // Rank and squareness are checked before anything is written, so a failed call leaves
            // the array as it was.
            if (a.Rank != 2)
            {
                throw new ArgumentException("Input array must be 2D matrix");
            }
            if (a.GetLength(0) != a.GetLength(1))
            {
                throw new ArgumentException("Only square matrices allowed");
            }

            // val is converted before the element-type switch, so an unsupported val type throws
            // before the array is cleared.
            double v = ValFromObject(val);
            switch (Type.GetTypeCode(a.GetType().GetElementType()))
            {
                case TypeCode.Double:
                    // The zero is a double literal because AssignAll unboxes to the exact element
                    // type; passing 0 here would throw InvalidCastException.
                    a.AssignAll(0.0);
                    double[,] od = a as double[,];
                    for (int i = 0; i < a.GetLength(0); i++)
                    {
                        od[i, i] = v;
                    }
                    return;

                case TypeCode.Single:
                    a.AssignAll(0.0f);
                    Single[,] of = a as Single[,];
                    // The double is narrowed to float once, outside the loop, so a value beyond
                    // float precision is rounded to the nearest float.
                    Single fv = (Single)v;
                    for (int i = 0; i < a.GetLength(0); i++)
                    {
                        of[i, i] = fv;
                    }
                    return;

                case TypeCode.Byte:
                    a.AssignAll((byte)0);
                    byte[,] ox = a as byte[,];
                    // Converting double to byte drops the fraction, so val 2.9 stores 2 on the
                    // diagonal.
                    byte bv = (byte)v;
                    for (int i = 0; i < a.GetLength(0); i++)
                    {
                        ox[i, i] = bv;
                    }
                    return;

                case TypeCode.UInt16:
                    a.AssignAll((ushort)0);
                    ushort[,] oy = a as ushort[,];
                    // Converting double to ushort also truncates, so val 3.7 stores 3.
                    ushort uv = (ushort)v;
                    for (int i = 0; i < a.GetLength(0); i++)
                    {
                        oy[i, i] = uv;
                    }
                    return;

                case TypeCode.Int32:
                    a.AssignAll(0);
                    int[,] oz = a as int[,];
                    // Truncation is toward zero here as well, so val -1.5 becomes -1.
                    int iv = (int)v;
                    for (int i = 0; i < a.GetLength(0); i++)
                    {
                        oz[i, i] = iv;
                    }
                    return;
                default:
                    throw new ArgumentException("Unsupported data type");
            }
        }

        /// <summary>
        /// Copy that passes null through: a null array returns null, otherwise Array.Clone is used.
        /// The clone is shallow, so for reference element types both arrays point at the same
        /// objects.
        /// </summary>
        public static T[,] SafeClone<T>(this T[,] value)
        {
            return value?.Clone() as T[,];
        }

        /// <summary>
        /// Builds a new array holding only the columns whose flag in select is true, keeping their
        /// left-to-right order and all rows. select must have exactly one flag per column. For
        /// example, a 2x3 array with select {true, false, true} yields a 2x2 array made of columns
        /// 0 and 2.
        /// </summary>
        public static T[,] ExtractColumns<T>(this T[,] value, bool[] select)
        {
            // Width is GetLength(1), so a rank 1 value fails inside Width before the length
            // comparison. A select of the wrong length throws ArgumentException.
            if (value.Width() != select.Length)
            {
                throw new ArgumentException("Can only extract columns from 2D array with length of given select array!");
            }
            int a, b, c;
            // The output width is the number of true flags. With none set, the result has zero
            // columns and nothing is copied.
            T[,] r = new T[value.Height(), select.Count(x => x == true)];

            // c is the next free output column. It advances only when a column is copied, which
            // packs the selected columns side by side without gaps.
            c = 0;
            for (a = 0; a < value.Width(); a++)
            {
                if (select[a])
                {
                    for (b = 0; b < value.Height(); b++)
                    {
                        // Each selected source column a goes into output column c for every row b,
                        // so with select {false, true, true} source column 2 lands in output
                        // column 1.
                        r[b, c] = value[b, a];

                    }
                    c++;
                }
            }
            return r;
        }

        /// <summary>
        /// Typed fill for int[]. When the static type is int[], C# picks this overload over the
        /// Array one, so there is no boxing or type dispatch. InitializeJaggedSize relies on it to
        /// fill its row-length array.
        /// </summary>
        public static void AssignAll(this int[] a, int val)
        {
            for (int i = 0; i < a.Length; i++)
                a[i] = val;
        }

        /// <summary>
        /// Typed fill for float[], with no unboxing rule: an int argument converts to float
        /// implicitly at the call.
        /// </summary>
        public static void AssignAll(this float[] a, float val)
        {
            for (int i = 0; i < a.Length; i++)
                a[i] = val;
        }

        /// <summary>
        /// Typed fill for bool[], for example to reset a selection mask for Extract or
        /// ExtractColumns to all false.
        /// </summary>
        public static void AssignAll(this bool[] a, bool val)
        {
            for (int i = 0; i < a.Length; i++)
                a[i] = val;
        }

        /// <summary>
        /// Adds b into a element by element, in place, leaving b unchanged. For example, a {1,2,3}
        /// with b {10,20,30} becomes {11,22,33}. Both arrays must be non-null and the same length,
        /// which is checked before any element changes.
        /// </summary>
        public static void SumWith(this int[] a, int[] b)
        {
            if (a == null || b == null)
            {
                throw new NullReferenceException("Both arrays must not be null");
            }
            if (a.Length != b.Length)
            {
                throw new ArgumentException("Arrays must have same length");
            }
            for (int i = 0; i < b.Length; i++)
            {
                a[i] += b[i];
            }
        }

        /// <summary>
        /// Float version of SumWith, with results following float rounding: adding 1e-8f to 1f
        /// leaves 1f.
        /// </summary>
        public static void SumWith(this float[] a, float[] b)
        {
            if (a == null || b == null)
            {
                throw new NullReferenceException("Both arrays must not be null");
            }
            if (a.Length != b.Length)
            {
                throw new ArgumentException("Arrays must have same length");
            }
            for (int i = 0; i < b.Length; i++)
            {
                a[i] += b[i];
            }
        }


        /// <summary>
        /// Returns the index of the smallest value. The strict &lt; keeps the first of equal
        /// minima, so {5,2,2} gives 1. The running minimum starts at int.MaxValue and im starts at
        /// 0, so an empty array also returns 0, which is not a valid index there. An array holding
        /// only int.MaxValue returns 0, which is a correct answer.
        /// </summary>
        public static int MinIndex(this int[] a)
        {
            int m = int.MaxValue;
            int im = 0;
            for (int i = 0; i < a.GetLength(0); i++)
            {
                if (a[i] < m)
                {
                    m = a[i];
                    im = i;
                }
            }
            return im;
        }
        /// <summary>
        /// Mirror of MinIndex: the first index of the largest value, so {1,7,7} gives 1. The start
        /// at int.MinValue means an all-negative array still finds its maximum, and an empty array
        /// returns 0.
        /// </summary>
        public static int MaxIndex(this int[] a)
        {
            int m = int.MinValue;
            int im = 0;
            for (int i = 0; i < a.GetLength(0); i++)
            {
                if (a[i] > m)
                {
                    m = a[i];
                    im = i;
                }
            }
            return im;
        }

        /// <summary>
        /// Same search over any float sequence, counting positions with i as it enumerates, so it
        /// works on lists and LINQ queries without indexing. NaN never compares less than anything,
        /// so NaN elements are passed over, and a sequence of only NaN returns 0.
        /// </summary>
        public static int MinIndex(this IEnumerable<float> a)
        {
            float m = float.MaxValue;
            int im = 0;
            int i = 0;
            foreach (float e in a)
            {
                if (e < m)
                {
                    m = e;
                    im = i;
                }
                i++;
            }
            return im;
        }
        /// <summary>
        /// Double version of MinIndex for sequences. Positive infinity is never less than
        /// double.MaxValue, so {inf, inf} returns 0 from the starting value of im.
        /// </summary>
        public static int MinIndex(this IEnumerable<double> a)
        {
            double m1 = double.MaxValue;
            int im = 0;
            int i = 0;
            foreach (double e1 in a)
            {
                var e = e1;
                if (e < m1)
                {
                    m1 = e;
                    im = i;
                }
                i++;
            }
            return im;
        }

        /// <summary>
        /// float.MinValue is the most negative finite float, not the smallest positive one, so
        /// all-negative input works: {-3, -1, -2} gives 1.
        /// </summary>
        public static int MaxIndex(this IEnumerable<float> a)
        {
            float m = float.MinValue;
            int im = 0;
            int i = 0;
            foreach (float e in a)
            {
                if (e > m)
                {
                    m = e;
                    im = i;
                }
                i++;
            }
            return im;
        }
        /// <summary>
        /// Double version of MaxIndex. The sequence is enumerated exactly once, so a LINQ query
        /// passed in is evaluated only once.
        /// </summary>
        public static int MaxIndex(this IEnumerable<double> a)
        {
            double m = double.MinValue;
            int im = 0;
            int i = 0;
            foreach (double e in a)
            {
                if (e > m)
                {
                    m = e;
                    im = i;
                }
                i++;
            }
            return im;
        }

        /// <summary>
        /// Finds the first slot holding the very same object as target, comparing references rather
        /// than calling Equals. Two separate string instances with equal text do not match. Returns
        /// -1 when the object is absent, and a null target matches the first null slot.
        /// </summary>
        public static int IndexOf<T>(this T[] a, T target) where T : class
        {
            for (int i = 0; i < a.Length; i++)
            {
                if (ReferenceEquals(a[i], target))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns the first index where predicate is true, or -1. The scan stops at the first
        /// match, so later elements are never passed to predicate. For example, {4, 9, 12} with x
        /// =&gt; x &gt; 5 gives 1.
        /// </summary>
        public static int FindIndex<T>(this T[] a, Func<T, bool> predicate)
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
        /// <summary>
        /// Returns a subarray of the Source array from the start index up to, but not including, the end index;
        /// a negative end index counts back from the end of the array
        /// </summary>
        public static T[] Slice<T>(this T[] source, int start, int end)
        {
            // start is checked only against the upper bound. With a source of length 5, Slice(1,
            // -1) turns end into 4 and returns the 3 elements at indices 1, 2 and 3. Because start
            // must be below Length, every call on an empty array throws, even Slice(0, 0).
            if (start >= source.Length)
            {
                throw new ArgumentOutOfRangeException("The start argument must be within the array length");
            }

            if (end < 0)
            {
                end = source.Length + end;
            }

            // After the adjustment, end equal to start gives an empty array. An end beyond Length
            // is not checked here and fails inside Array.Copy.
            if (end < start)
            {
                throw new ArgumentOutOfRangeException("The length of the subarray cannot be negative");
            }

            int len = end - start;
            return source.SubArray(start, len);
        }

        /// <summary>
        /// Copies length elements starting at index into a new array. The range must lie within
        /// data, otherwise Array.Copy throws. A negative length fails earlier, when the result
        /// array is allocated.
        /// </summary>
        public static T[] SubArray<T>(this T[] data, int index, int length)
        {
            T[] result = new T[length];
            Array.Copy(data, index, result, 0, length);
            return result;
        }

        /// <summary>
        /// One-dimensional counterpart of ExtractColumns: keeps the elements whose flag is true, in
        /// their original order. For example, {w, x, y, z} with {false, true, true, false} gives
        /// {x, y}. The lengths must match exactly.
        /// </summary>
        public static T[] Extract<T>(this T[] value, bool[] select)
        {
            if (value.Length != select.Length)
            {
                throw new ArgumentException("Cannot extract when source and select dimensions do not match!");
            }
            // The result is sized by counting true flags, so the copy loop below fills it exactly,
            // with c ending equal to its length.
            T[] r = new T[select.Count(x => x == true)];
            int c = 0;
            for (int i = 0; i < value.Length; i++)
            {
                if (select[i] == true)
                {
                    r[c++] = value[i];
                }
            }
            return r;
        }

        /// <summary>
        /// Formats the runtime array type followed by each element's ToString, separated by commas:
        /// new[] {1, 2} gives "System.Int32[]: 1, 2". A null element throws NullReferenceException
        /// inside the lambda.
        /// </summary>
        public static string ToValueString<T>(this T[] source)
        {
            var contents = new List<string>();
            Array.ForEach(source, a => contents.Add(a.ToString()));
            return source.GetType().ToString() + ": " + string.Join(", ", contents.ToArray());
        }

        /// <summary>
        /// Order-insensitive hash: element hash codes are summed with unchecked wrap-around. {1, 2}
        /// and {2, 1} both give 3, because an int's hash code is its value. A null array and an
        /// empty array both return 0, and null elements add 0.
        /// </summary>
        public static int SafeHash<T>(this T[] a)
        {
            if (a == null)
            {
                return 0;
            }
            int hash = 0;
            foreach (T e in a)
            {
                hash = unchecked(hash + (e == null ? 0 : e.GetHashCode()));
            }
            return hash;
        }
        
        /// <summary>
        /// Returns true when both references are the same, which includes both being null, and
        /// false when exactly one is null. Otherwise it compares Length only and never looks at the
        /// contents. T and X may differ, so an int[] and a string[] of equal length compare as
        /// true.
        /// </summary>
        public static bool LengthsEqual<T, X>(this T[] lhs, X[] rhs)
           where T : IEquatable<T>
           where X : IEquatable<X>
        {
            if (ReferenceEquals(lhs, rhs))
                return true;
            // One is null and the other is non-null.
            if (lhs == null && rhs != null ||
                lhs != null && rhs == null)
                return false;

            return lhs.Length == rhs.Length;
        }
        
        /// <summary>
        /// Compares elements with IEquatable&lt;T&gt;.Equals after LengthsEqual, returning false at
        /// the first differing pair. For reference types, a null element in lhs throws
        /// NullReferenceException when its Equals is called.
        /// </summary>
        public static bool ElementsEqual<T>(this T[] lhs, T[] rhs) where T : IEquatable<T>
        {
            if (!lhs.LengthsEqual(rhs))
            {
                return false;
            }
            // LengthsEqual returns true for two nulls, so this check must come before the loop
            // reads lhs.Length.
            if(lhs == null && rhs == null)
            {
                return true;/// Both null.
            }
            for (int i = 0; i < lhs.Length; i++)
            {
                if (!lhs[i].Equals(rhs[i]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Same as the other overload, but equality is decided by comparer, and null elements are
        /// fine if the comparer accepts them. For example, StringComparer.OrdinalIgnoreCase treats
        /// {"A"} and {"a"} as equal.
        /// </summary>
        public static bool ElementsEqual<T>(this T[] lhs, T[] rhs, IEqualityComparer<T> comparer) where T : IEquatable<T>
        {
            if (!lhs.LengthsEqual(rhs))
            {
                return false;
            }
            if (lhs == null && rhs == null)
            {
                return true;/// Both null.
            }
            for (int i = 0; i < lhs.Length; i++)
            {
                if (!comparer.Equals(lhs[i], rhs[i]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns true when every element of sub appears somewhere in super, using the default
        /// equality of LINQ Contains. Counts are ignored, so {1} is a superset of {1, 1}. A null or
        /// empty sub is contained in any non-null super, and a null super contains only a null sub.
        /// Each element of sub scans super, so the cost grows with the product of the two lengths.
        /// </summary>
        public static bool IsSupersetOf<T>(this T[]super, T[] sub)
        {
            if(super == null && sub == null)
            {
                return true;
            }
            if(super == null)
            {
                return false;
            }
            if(sub == null)
            {
                return true;
            }
            return sub.All(element => super.Contains(element));
        }    
        
        /// <summary>
        /// One-dimensional SafeClone, with the same null pass-through and shallow copy as the 2D
        /// version.
        /// </summary>
        public static T[] SafeClone<T>(this T[] value)
        {
            return value?.Clone() as T[];

        }
    }
}
