/*
 * Converts between mixed stain lists, where a MultiSignalStain stands for several signals over
 * shared spectral bases, and flat lists of single Stain objects. IndividualStainCount gives, per
 * input element, how many Stains ToIndividualStains will produce for it. ToMultiSignalStain goes
 * the other way, merging Stains that share spectral bases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FenteRia;

namespace Mango.Data
{
    public static class StainHelpers
    {
        /// <summary>
        /// Writes the provided parameters into a <see cref="List{AbstractStain}"/> and returns that.
        /// </summary>
        /// <param name="stains">The current stains.</param>
        /// <param name="tissue">The current tissue.</param>
        public static List<AbstractStain> ToAbstractStains(List<AbstractStain> stains, AbstractStain tissue)
        {
            // Always returns a new list, never null; null or empty stains add nothing, and tissue
            // goes last, so two stains plus a tissue give three items with the tissue at index 2.
            var from = new List<AbstractStain>();
            if (stains != null)
            {
                if (stains.Count > 0) { from.AddRange(stains); }
            }
            if (tissue != null) { from.Add(tissue); }
            return from;
        }

        /// <summary>
        /// Counts how many <see cref="Stain"/>s a <see cref="MultiSignalStain"/> translates to.
        /// </summary>
        public static int[] IndividualStainCount(this IEnumerable<AbstractStain> from)
        {
            // Plain stains count 1, and a MultiSignalStain counts its signals or 0 if they are
            // null, so [Stain, three-signal MSS, null-signal MSS] gives [1, 3, 0].
            if (from == null) { return null; }
            int i;
            var counts = new int[from.Count()];
            var j = 0;
            foreach (var mss in from)
            {
                i = 1;
                if (mss is MultiSignalStain)
                {
                    if (((MultiSignalStain)mss)?.Signals == null)
                    {
                        i = 0;
                    }
                    else
                    {
                        i = ((MultiSignalStain)mss).Signals.Count;
                    }
                }
                counts[j++] = i;
            }
            return counts;
        }

        /// <summary>
        /// Translates <see cref="AbstractStain"/>s to individual <see cref="Stain"/>s.
        /// </summary>
        public static List<Stain> ToIndividualStains(this IEnumerable<AbstractStain> from)
        {
            // Stains pass through unchanged; anything else is cast to MultiSignalStain and
            // expanded, so a null element casts to null and adds nothing.
            if (from == null) { return new List<Stain>(); }
            List<Stain> stains = new List<Stain>();
            foreach (var stain in from)
            {
                if (stain is Stain) { stains.Add((Stain)stain); }
                else { stains.AddRange(ToIndividualStains((MultiSignalStain)stain)); }
            }
            return stains;
        }

        /// <summary>
        /// Translates a <see cref="MultiSignalStain"/> into individual <see cref="Stain"/> objects.
        /// </summary>
        public static IEnumerable<Stain> ToIndividualStains(MultiSignalStain mss)
        {
            if (mss == null) { return new List<Stain>(); }
            // Builds one Stain per signal, each taking its bases from ApplySignalLevels on that
            // signal and the first color, while all other fields are shared.
            return mss.Signals.Select(sig => new Stain(
                mss.Name,
                mss.Date,
                mss.Mode,
                SpectralHelpers.ApplySignalLevels(mss.SpectralBases, sig),
                mss.UnitConversionTable,
                mss.NativePixelUnits,
                mss.Category,
                mss.Colors.First()));
        }

        /// <summary>
        /// Translates a sequence of <see cref="Stain"/>s to a <see cref="MultiSignalStain"/>.
        /// </summary>
        public static MultiSignalStain ToMultiSignalStain(this IEnumerable<Stain> stains)
        {
            if (stains == null) { return null; }
            // A single stain is wrapped directly and skips the basis check; an empty sequence
            // makes First throw.
            if (stains.Count() == 1) { return new MultiSignalStain(stains.First()); }

            var first = stains.First();
            // Bases are compared by value, so equal but separate basis objects are accepted.
            if (stains.Any(a => !first.SpectralBases.SequenceEqualSafe(a.SpectralBases, new ValueEqualityComparer<SpectralSegmentBasis>()))) { throw new Exception("Provided stains have varying spectral bases"); }

            // Name, date, mode and the values passed below come from the first stain only; every
            // stain contributes its own signal levels.
            string name = first.Name;
            DateTime date = first.Date;
            EImagingMode mode = first.Mode;
            return new MultiSignalStain(
                name,
                date,
                mode,
                stains.Select(
                    a => SpectralHelpers.ApplySignalLevels(a.SpectralBases, a.Signal)),
                first.UnitConversionTable,
                first.NativePixelUnits,
                first.Category);
        }
    }
}
