/*
 * Reuses caller-supplied output arrays and dictionaries when they already have the needed shape
 * and reallocates them otherwise, so repeated image operations can skip fresh allocations; it also
 * checks that a point lies inside an image and forwards memory release to MemUtil.
 */
using FenteRia;
using System.Drawing;
using System;
using System.Collections.Generic;

namespace Cyvirel.ImageMath.Impl {
    public static class Util {

        /// <summary>
        /// Used to request that the byte arrays from all existing images be freed immediately.
        /// </summary>
        [Obsolete("Use FenteRia.MemUtils.ReleaseMemory instead")]
        public static void ReleaseMemory() {
            // Only forwards to MemUtil; the Obsolete attribute makes the compiler warn callers to
            // use the FenteRia routine directly.
            MemUtil.ReleaseMemory();
        }

        /// <summary>
        /// Default method that validates the out-parameter array.
        /// First checks for null, then validate the row counts.
        /// </summary>
        public static void ValidateOutArray<T, U>(ref T[] array, U[] toMatch, bool arraysMustDiffer = false) {
            int length = toMatch.Length;
            // The array is kept only when it already has toMatch's length and, with
            // arraysMustDiffer set, is not the same object as toMatch, so a routine can demand an
            // output that does not alias its input. A kept array keeps its old contents; a new one
            // starts zero-filled.
            if (array == null || (array.Length != length || (arraysMustDiffer && (object)array == (object)toMatch)))
                array = new T[length];
        }

        public static void ValidateOutArray<T>(ref T[] array, int length) {
            if (array == null || array.Length != length)
                array = new T[length];
        }

        //Validates that all dimensions of the matrices match
        public static void ValidateOutArray<T, U>(ref T[,] im, U[,] toMatch, bool arraysMustDiffer = false) {
            Size s = toMatch.Size();
            // The replacement puts Height in the first dimension and Width in the second, so a
            // Size of 640×480 yields new T[480, 640].
            if (im == null || arraysMustDiffer && (object)im == (object)toMatch || im.Size() != s)
                im = new T[s.Height, s.Width];
        }

        public static void ValidateOutArray<T>(ref T[,] im, Size s) {
            if (im == null || im.Size()!=s)
                im = new T[s.Height, s.Width];
        }

        public static void ValidateOutArrayAndClear<T>(ref T[,] im, Size s) {
            ValidateOutArray<T>(ref im, s);
            // Clearing runs on every call because a reused array still holds the previous result;
            // Array.Clear with im.Length zeroes every element of the multidimensional array.
            Array.Clear(im, 0, im.Length);
        }

        public static void ValidateOutArray<T, U>(ref T[, ,] im, U[, ,] toMatch, bool arraysMustDiffer = false) {
            Size s=toMatch.Size();
            int layers=toMatch.Layers();
            if (im == null || (arraysMustDiffer && (object)im == (object)toMatch) || 
                (im.Size()!=s || im.Layers()!=layers))
                im = new T[s.Height, s.Width, layers];
        }

        public static void ValidateOutArray<T, U>(ref T[, ,] im, U[,] toMatch, int layers) {
            ValidateOutArray<T>(ref im, toMatch.Size(), layers);
        }

        public static void ValidateOutArray<T>(ref T[, ,] im, Size s, int layers) {
            if (im == null || im.Size()!=s || im.Layers()!=layers)
                im = new T[s.Height, s.Width, layers];
        }

        public static void ValidatePointLiesInImage<T>(this Point p, T[,] image, string routine) {
            Rectangle imrect = new Rectangle(Point.Empty, image.Size());
            // Rectangle.Contains excludes the right and bottom edges, so for a 640×480 image the
            // point (640, 10) throws while (639, 10) passes; negative coordinates also throw.
            if (!imrect.Contains(p))
                throw new ArgumentOutOfRangeException(string.Format(Messages.br(141380435), routine));
        }

        public static void ValidateEmptyDictionary<K, V>(ref Dictionary<K,V> dict) {
            // An existing dictionary is emptied rather than replaced, so the caller's reference
            // stays the same object.
            if (dict == null)
                dict = new Dictionary<K, V>();
            else
                dict.Clear();
        }
    }
}
