/*
 * Extension methods that fold a field's per-channel minimum and maximum, over its valid extent
 * only, into caller-held arrays, one method per sample type. Inspect returns 2·spp values, the spp
 * minima followed by the spp maxima. Passing null arrays on the first call creates them from that
 * field; passing the same arrays for later fields widens them, so one pair can accumulate extremes
 * across many fields.
 */
using Cyvirel.ImageMath;
using FenteRia;
using System;
using System.Drawing;
using System.Linq;


namespace PelbeTor
{
    public static class FieldMinMaxHelper
    {
        ///<summary>Find the minimum and maximum of each channel.</summary>
        public static void FindMinMaxByte(this Field field, ref double[] minVals, ref double[] maxVals)
        {
            int spp = field.Spp;
            double[] vals = null;
            byte[] array = null;
            Inspect.MinMaxForRegion(ref array, field.Image, field.FullExtent.Size, spp,
                DrawingUtil.RelativeTo(field.ValidExtent, field.FullExtent.Location));
            vals = array.Select(a => (double)a).ToArray();
            // Only minVals is tested, so minVals and maxVals are expected to be both null or both
            // filled.
            if (minVals == null)
            {
                // With spp = 3 the array is [min0,min1,min2,max0,max1,max2]; Take gives the minima
                // and Skip then Take gives the maxima.
                minVals = vals.Take(spp).ToArray();
                maxVals = vals.Skip(spp).Take(spp).ToArray();
            }
            else
                for (int channel = 0; channel < spp; ++channel)
                {
                    minVals[channel] = Math.Min(minVals[channel], vals[channel]);
                    // The maximum for a channel sits spp places after its minimum, hence the
                    // offset.
                    maxVals[channel] = Math.Max(maxVals[channel], vals[channel + spp]);
                }
        }

        public static void FindMinMaxWord(this Field field, ref double[] minVals, ref double[] maxVals)
        {
            int spp = field.Spp;
            double[] vals = null;
            ushort[] array = null;
            Inspect.MinMaxForRegion(ref array, field.Image, field.FullExtent.Size, spp,
                DrawingUtil.RelativeTo(field.ValidExtent, field.FullExtent.Location));
            vals = array.Select(a => (double)a).ToArray();
            if (minVals == null)
            {
                minVals = vals.Take(spp).ToArray();
                maxVals = vals.Skip(spp).Take(spp).ToArray();
            }
            else
                for (int channel = 0; channel < spp; ++channel)
                {
                    minVals[channel] = Math.Min(minVals[channel], vals[channel]);
                    maxVals[channel] = Math.Max(maxVals[channel], vals[channel + spp]);
                }
        }

        public static void FindMinMaxShort(this Field field, ref double[] minVals, ref double[] maxVals)
        {
            int spp = field.Spp;
            double[] vals = null;
            short[] array = null;
            Inspect.MinMaxForRegion(ref array, field.Image, field.FullExtent.Size, spp,
                DrawingUtil.RelativeTo(field.ValidExtent, field.FullExtent.Location));
            vals = array.Select(a => (double)a).ToArray();
            if (minVals == null)
            {
                minVals = vals.Take(spp).ToArray();
                maxVals = vals.Skip(spp).Take(spp).ToArray();
            }
            else
                for (int channel = 0; channel < spp; ++channel)
                {
                    minVals[channel] = Math.Min(minVals[channel], vals[channel]);
                    maxVals[channel] = Math.Max(maxVals[channel], vals[channel + spp]);
                }
        }

        public static void FindMinMaxFloat(this Field field, ref double[] minVals, ref double[] maxVals)
        {
            int spp = field.Spp;
            double[] vals = null;
            float[] array = null;
            // Values come back as floats and are widened to double only where stored, with no
            // intermediate double copy.
            Inspect.MinMaxForRegionAsFloat(ref array, field.Image, field.FullExtent.Size, spp,
                DrawingUtil.RelativeTo(field.ValidExtent, field.FullExtent.Location));
            if (minVals == null)
            {
                minVals = array.Take(spp).Select(a => (double)a).ToArray();
                maxVals = array.Skip(spp).Take(spp).Select(a => (double)a).ToArray();
            }
            else
                for (int channel = 0; channel < spp; ++channel)
                {
                    minVals[channel] = Math.Min(minVals[channel], array[channel]);
                    maxVals[channel] = Math.Max(maxVals[channel], array[channel + spp]);
                }
        }
    }
}
