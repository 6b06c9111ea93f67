/*
 * Combines three parallel streams of single-channel field rows into one stream of rows whose
 * fields hold interleaved three-sample pixels. For each red row, the next green and blue rows are
 * pulled, and their extents, Bps and Spp are checked to match. Each triple of corresponding fields
 * is then packed into one new field whose buffer comes from the red row's array pool. The three
 * input rows are disposed once the combined row is built, just before it is yielded.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Cyvirel.ImageMath;
using FenteRia;


namespace PelbeTor
{
    // A class that takes three FieldRow sources of the same type (byte, uint16, or single)
    // and composites them into a FieldRow source containing row-interleaved RGB.
    public class FieldRowToRGB : FieldRowSource
    {
        private IEnumerable<FieldRow> redSource;
        private IEnumerable<FieldRow> greenSource;
        private IEnumerable<FieldRow> blueSource;

        public FieldRowToRGB(IEnumerable<FieldRow> redSource, IEnumerable<FieldRow> greenSource, IEnumerable<FieldRow> blueSource) : base(redSource)
        {
            this.redSource = redSource;
            this.greenSource = greenSource;
            this.blueSource = blueSource;
        }

        public override IEnumerator<FieldRow> GetEnumerator()
        {
            var rEnumerator = redSource.GetEnumerator();
            var gEnumerator = greenSource.GetEnumerator();
            var bEnumerator = blueSource.GetEnumerator();
            int rowIndex = 0;

            // The red row count sets the output length: a green or blue source that runs out first
            // throws, while green or blue rows past the last red row are never read.
            while (rEnumerator.MoveNext())
            {
                var r = rEnumerator.Current;

                if (!gEnumerator.MoveNext()) throw new InvalidOperationException("Insufficient rows in green source. Row index = " + rowIndex);
                var g = gEnumerator.Current;

                if (!bEnumerator.MoveNext()) throw new InvalidOperationException("Insufficient rows in blue source. Row index = " + rowIndex);
                var b = bEnumerator.Current;


                // The whole-row valid extent must be identical across the three inputs; it is
                // checked again against the combined row at the end.
                var rowExtent = r.ValidExtent;
                if (g.ValidExtent != rowExtent || b.ValidExtent != rowExtent)
                    throw new InvalidOperationException(string.Format(
                        "Extents of row sources do not agree. Row index = {0}; r.ValidExtent = {1}; g.ValidExtent = {2}; b.ValidExtent = {3} ",
                        rowIndex, rowExtent, g.ValidExtent, b.ValidExtent));


                // All three rows must share one Bps, and only 1 or 2 passes the next check,
                // matching the byte and 16-bit word interleaving branches below.
                if (r.Bps != g.Bps || r.Bps != b.Bps)
                    throw new InvalidOperationException(string.Format("Bits per sample do not agree. r.Bps = {0}; g.Bps = {1}; b.Bps = {2}; ", r.Bps, g.Bps, b.Bps));

                // FieldRowsToRGB currently only supports 8-bit per plane and 16-bit per plane
                if (r.Bps != 1 && r.Bps != 2) throw new InvalidOperationException(string.Format("FieldRowToRGB needs bits per sample to either 1 or 2, not {0}", r.Bps));


                if (r.Spp != 1 || g.Spp != 1 || b.Spp != 1)
                    throw new InvalidOperationException(string.Format(
                            "Samples per plane don't agree (should all be 1). r.Spp = {0}; g.Spp = {1}; b.Spp = {2}", r.Spp, g.Spp, b.Spp));

                // Every interleaved buffer for this row is allocated from the red row's pool, and
                // that same pool is passed to each new Field.
                FenteRia.IArrayPool<byte> arrayPool = r.GetArrayPool();


                // Zip together the three fields, interleave them into a single array (with three spp),
                // put that array back into a field, and we should be done!

                var rgbFields = r.Zip(g.Zip(b, (Field f2, Field f3) => new { f2, f3 }),
                    (f1, f2_3) => new { f1, f2_3 }).Select(f1_2_3 =>
                    {
                        // Zip pairs fields by position and stops at the shortest row, so these
                        // per-field extent checks and the row check after ToList are what catch
                        // mismatched inputs.
                        var validExtent = f1_2_3.f1.ValidExtent;
                        if (f1_2_3.f2_3.f2.ValidExtent != validExtent ||
                            f1_2_3.f2_3.f3.ValidExtent != validExtent)
                        {
                            throw new InvalidOperationException(
                                string.Format(
                "Field::ValidExtent properties don't agree between corresponding fields in rows. Please diagnose and fix. Top-left corner of problem = {0}; f1.ValidExtent = {1}, f2.ValidExtent = {2}, f3.ValidExtent = {3}",
                validExtent, f1_2_3.f2_3.f2.ValidExtent, f1_2_3.f2_3.f3.ValidExtent));
                        }
                        var fullExtent = f1_2_3.f1.FullExtent;
                        if (f1_2_3.f2_3.f2.FullExtent != fullExtent ||
                            f1_2_3.f2_3.f3.FullExtent != fullExtent)
                        {
                            throw new InvalidOperationException(
                                string.Format(
                                    "Field::FullExtent properties don't agree between corresponding fields in rows. Please diagnose and fix. ValidExtent top-left = {0}; f1.FullExtent = {1}, f2.FullExtent = {2}, f3.FullExtent = {3}",
                                    fullExtent, f1_2_3.f2_3.f2.FullExtent, f1_2_3.f2_3.f3.FullExtent));
                        }
                        // The buffer holds all three planes over the full extent, padding
                        // included: for a 256x256 full extent at Bps 2 it is 65536 * 2 * 3 =
                        // 393216 bytes.
                        var numBytes = fullExtent.Size.Area() * f1_2_3.f1.Bps * 3;
                        byte[] rgb = arrayPool.Alloc(numBytes);

                        if (f1_2_3.f1.Bps == 1)
                        {
                            // Each plane is written with a stride of 3 samples at offset 0, 1 or
                            // 2, so each pixel becomes red, green, blue in that order; the Word
                            // calls below do the same in 16-bit units.
                            General.InsertPlane(ref rgb, f1_2_3.f1.Image, fullExtent.Size, 3, 0);
                            General.InsertPlane(ref rgb, f1_2_3.f2_3.f2.Image, fullExtent.Size, 3, 1);
                            General.InsertPlane(ref rgb, f1_2_3.f2_3.f3.Image, fullExtent.Size, 3, 2);
                        }
                        else
                        {
                            General.InsertPlaneWord(ref rgb, f1_2_3.f1.Image, fullExtent.Size, 3, 0);
                            General.InsertPlaneWord(ref rgb, f1_2_3.f2_3.f2.Image, fullExtent.Size, 3, 1);
                            General.InsertPlaneWord(ref rgb, f1_2_3.f2_3.f3.Image, fullExtent.Size, 3, 2);
                        }
                        // The element type follows Bps only, giving Byte for 1 and UInt16 for 2,
                        // the same values accepted at the top of the loop.
                        TypeCode typeCode = f1_2_3.f1.Bps == 1 ? TypeCode.Byte : TypeCode.UInt16;
                        var field = new Field(rgb, fullExtent, validExtent, 3, f1_2_3.f1.Bps, typeCode, arrayPool);
                        field.CheckSize(numBytes);
                        return field;

                    });
                // ToList runs the lazy Select now, while r, g and b are still alive; leaving it
                // deferred would read their images after the Dispose calls below.
                var rgbRow = new FieldRow(rgbFields.ToList());
                // The valid extent computed from the new fields must equal the red row's extent
                // checked at the top.
                if (rgbRow.ValidExtent != rowExtent)
                    throw new InvalidOperationException(
                        string.Format(
                            "Problem in combining red, green, and blue channels into RGB row. I think there should be some overridden extent problem. rowIndex = {0}; rowExtent = {1}; rgbRow.ValidExtent = {2}",
                            rowIndex, rowExtent, rgbRow.ValidExtent));
                ++rowIndex;

                // Inputs are released once their data has been copied into the interleaved
                // buffers; the yielded row refers only to the new buffers.
                r.Dispose(); g.Dispose(); b.Dispose();

                yield return rgbRow;

            }
            
        }

    }
}
