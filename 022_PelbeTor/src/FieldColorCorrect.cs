/*
 * Merges three parallel streams of single-band 16-bit field rows into one lazy stream of
 * three-sample, one-byte-per-sample rows. Enumeration advances the red, green and blue sources in
 * lockstep, with red driving; a green or blue source that runs out first throws. For each row
 * triple the extents and sample layouts are checked, then fields are paired by position and passed
 * through the correction matrix and gamma table into new byte fields. The input rows are disposed
 * before each output row is yielded, so their buffers are released as the consumer moves forward.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Cyvirel.ImageMath;
using FenteRia;

namespace PelbeTor
{
    /// <summary>
    /// A FieldColorCorrect combines three sources of 16-bit single band field rows
    /// (red, green and blue) into rows of color-corrected, gamma-mapped 8-bit RGB fields.
    /// </summary>
    public class FieldColorCorrect : FieldRowSource
	{
	    private readonly IEnumerable<FieldRow> _redSource;
        private readonly IEnumerable<FieldRow> _greenSource;
        private readonly IEnumerable<FieldRow> _blueSource;
	    /// <summary>
	    /// Passed unchanged to PixelMath for every field; its expected shape is set there.
	    /// </summary>
	    private readonly double[,] _colorCorrectionMatrix;
	    /// <summary>
	    /// Gamma lookup table that maps corrected values to output bytes; also passed unchanged to
	    /// PixelMath.
	    /// </summary>
	    private readonly byte[] gammaLut;

        public FieldColorCorrect(
			IEnumerable<FieldRow> redSource, 
			IEnumerable<FieldRow> greenSource, 
			IEnumerable<FieldRow> blueSource, 
			double[,] colorCorrectionMatrix,
			byte[] gammaLut) 
			: base(redSource)
		{
			this._redSource = redSource;
			this._greenSource = greenSource;
			this._blueSource = blueSource;
			this._colorCorrectionMatrix = colorCorrectionMatrix;
			this.gammaLut = gammaLut;
		}

		public override IEnumerator<FieldRow> GetEnumerator()
		{
            var redSourceEnumerator = _redSource.GetEnumerator();
            var greenSourceEnumerator = _greenSource.GetEnumerator();
            var blueSourceEnumerator = _blueSource.GetEnumerator();

            // Counts the output rows; it is used only in error messages.
            var countBands = 0;

            // Only red decides when enumeration ends, so extra trailing rows in green or blue are
            // never read.
            while (redSourceEnumerator.MoveNext())
            {
                FieldRow r, g, b;
                r = redSourceEnumerator.Current;
                if (!greenSourceEnumerator.MoveNext()) throw new InvalidOperationException("Wrong number of bands at band " + countBands);
                g = greenSourceEnumerator.Current;
                if (!blueSourceEnumerator.MoveNext()) throw new InvalidOperationException("Wrong number of bands at band " + countBands);
                b = blueSourceEnumerator.Current;

                // The red row's valid extent is the reference that every other band and the output
                // row must match.
                var region = r.ValidExtent;

                if (g.ValidExtent != region || b.ValidExtent != region)
                {
                    throw new InvalidOperationException($"Extents for field[{countBands}] are supposed to be the same. Were: {region}, {g.ValidExtent}, {b.ValidExtent}");
                }

                if (r.Bps != 2 || g.Bps != 2 || b.Bps != 2)
                {
                    throw new InvalidOperationException($"I assume 16-bit stuff here. Got Bps:{r.Bps}, {g.Bps}, {b.Bps}");
                }

                if (r.Spp != 1 || g.Spp != 1 || b.Spp != 1)
                {
                    throw new InvalidOperationException($"I assume 1 band stuff here. Got Spp:{r.Spp}, {g.Spp}, {b.Spp}");
                }

                // All output buffers come from the red row's pool, and each new Field returns its
                // buffer there when disposed.
                var arrayPool = r.GetArrayPool();

                // Zip stops at the shortest sequence, so fields beyond the shortest band's count
                // are dropped. The whole query is lazy and runs only when ToList is called.
                var asOneField = r
                                .Zip(g, (first, second) => new { first, second })
                                .Zip(b, (both, third) => new { both.first, both.second, third })
                                .Select(triple =>
                                    {
                                        var validExtent = triple.first.ValidExtent;
                                        if (triple.second.ValidExtent != validExtent || triple.third.ValidExtent != validExtent)
                                        {
                                            throw new InvalidOperationException($"Valid extents of the pieces don't match: {validExtent}, {triple.second.ValidExtent}, {triple.third.ValidExtent}");
                                        }

                                        var fullExtent = triple.first.FullExtent;
                                        if (triple.second.FullExtent != fullExtent || triple.third.FullExtent != fullExtent)
                                        {
                                            throw new InvalidOperationException($"Full extents of the pieces don't match: {fullExtent}, {triple.second.FullExtent}, {triple.third.FullExtent}");
                                        }

                                        // One byte for each of three samples per pixel; for
                                        // example, a 100 x 50 field gets 15000 bytes.
                                        var count = fullExtent.Size.Area() * 3;
                                        var newImage = arrayPool.Alloc(count);
                                        PixelMath.ApplyColorCorrectionWithGamma(ref newImage, triple.first.Image, triple.second.Image, triple.third.Image, fullExtent.Size, _colorCorrectionMatrix, 0, gammaLut);
                                        // Spp 3 and Bps 1 give exactly the length allocated above,
                                        // so the constructor's length check passes.
                                        var newField = new Field(newImage, fullExtent, validExtent, 3, 1, TypeCode.Byte, arrayPool);
                                        newField.CheckSize(count);
                                        return newField;
                                    });

                // ToList runs the lazy query here, while the input images are still alive.
                // Disposing r, g and b before this line would free those buffers before they are
                // read.
                var newRow = new FieldRow(asOneField.ToList());

                // Confirms the combined row covers the same region as the input rows.
                if (newRow.ValidExtent != region)
                {
                    throw new InvalidOperationException(
                                $"Region {countBands} is supposed to be {region} but is {newRow.ValidExtent}");
                }

                ++countBands;

                // Free up the arrays in the component fields.
                r.Dispose();
                g.Dispose();
                b.Dispose();

                // The inputs are disposed before this yield, so the caller must not use those rows
                // after receiving newRow.
                yield return newRow;
            }
        }
	}
}
