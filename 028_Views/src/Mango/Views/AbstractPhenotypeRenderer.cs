/*
 * Draws each phenotype result of the selected schema as a filled circle in the phenotype's colour
 * at its cell centre. Subclasses supply the results through GetPhenotypes. DrawTo filters them by
 * the VisiblePhenotypes map, and DrawPhenotypes maps source coordinates into destination pixels.
 * The circle diameter starts from a configured value and is adjusted for the drawn width and zoom.
 * Only the visibility map is serialized, under version 1.
 */
using FenteRia;
using Mango.Data;
using Mango.Serialization;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Mango.Views
{
    /// <summary>
    /// Renders phenotypes
    /// </summary>
    public abstract partial class AbstractPhenotypeRenderer : RegionRendererBase, IOverlayRenderer<FieldVan>, IAlphaVisible, IMangoSerializable, IRenderer, IDisposable, IHaveCache, IShowIdNumbers
    {
        /// <summary>
        /// This is the fallback diameter used when configuration has no entry. It is static and
        /// writable, so a change affects instances created afterwards.
        /// </summary>
        public static double DEFAULT_DIAMETER = 12;

        private double diameter;

        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        public AbstractPhenotypeRenderer()
        {
            this.diameter = ConfigUtils.Get("AbstractPhenotypeRenderer.DiameterInMicrons", DEFAULT_DIAMETER);
        }

        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        /// <param name="visible">Initial Visible state of the renderer</param>
        public AbstractPhenotypeRenderer(bool visible) : this()
        {
            Visible = visible;
        }

        public Dictionary<Guid, bool> VisiblePhenotypes
        {
            get
            {
                return this.visiblePhenotypes;
            }
            set
            {
                // Assigning an equal map does nothing, so settings listeners are notified only on
                // a real change.
                if (value.DictionaryEqualSafe(this.visiblePhenotypes))
                {
                    return;
                }
                this.visiblePhenotypes = value;
                OnSettingsChanged();
            }
        }
        Dictionary<Guid, bool> visiblePhenotypes;

        protected abstract PhenotypeResultCollection GetPhenotypes(FieldVan van, Guid schemaId);


        public void DrawTo(System.Drawing.Graphics g, Rectangle destRect, Rectangle srcRect, FieldVan van, ImageViewTypeSettings settings)
        {
            if (!Visible)
            {
                return;
            }
            IEnumerable<PhenotypeResult> phenotypes = GetPhenotypes(van, settings.SharedSettings.SelectedPhenotypeSchemaId);
            if (phenotypes == null || !phenotypes.Any())
            {
                return;
            }
            // A null map leaves every phenotype visible.
            if (VisiblePhenotypes!=null)
            {
                // A drawn phenotype id that is not a key in VisiblePhenotypes is shown.
                phenotypes = phenotypes.Where(p => !VisiblePhenotypes.ContainsKey(p.Phenotype.Id) || VisiblePhenotypes[p.Phenotype.Id]);
            }
            DrawPhenotypes(g, destRect, srcRect, phenotypes);
        }

        private void DrawPhenotypes(System.Drawing.Graphics g, Rectangle destRect, Rectangle srcRect, IEnumerable<PhenotypeResult> phenotypes)
        {
            // The source origin is subtracted from cell centres so that they become relative to
            // the source rectangle before scaling.
            var targetSize = new Size(srcRect.Location);
            // Only the width ratio is taken, so the same scale applies to both axes.
            var scale = destRect.Width / (float)srcRect.Width;
            // figure out the maximum size we can use for rendering the phenotypes:
            var diamUpperBound = GetDimensionUpperBound(destRect.Width, scale);
            foreach (var ph in phenotypes)
            {
                // For example, centre (500, 300), source origin (400, 200) and scale 2 give the
                // location (200, 200).
                var location = new PointD(ph.CellCenter - targetSize) * scale;
                using (var brush = new SolidBrush(ph.Phenotype.Color))
                {
                    var size = new SizeD(diamUpperBound, diamUpperBound);
                    // Moving back by half the diameter centres the ellipse on the cell.
                    var pt2 = location - size / 2;
                    g.FillEllipse(brush, new RectangleF(pt2.ToPointF, size.ToSizeF));
                }

            }

        }

        private double GetDimensionUpperBound(int w, float scale)
        {
            double result = 0;
            const int defaultWidth = 1392;
            // The configured diameter is scaled by the destination width relative to 1392 pixels.
            // For example, diameter 12 at width 2784 gives 24.
            double thisImageWidth = this.diameter * w / defaultWidth;
            if (thisImageWidth > this.diameter)
            {
                // A size larger than the diameter is pulled back toward it by the ratio to the
                // power 1/scale. With the size of 24 above, scale 1 gives (12/24) × 24 = 12, and
                // scale 2 gives sqrt(0.5) × 24 ≈ 17.
                result = Math.Pow(this.diameter / thisImageWidth, 1d / scale) * thisImageWidth;
            }
            else
            {
                // A size at or below the diameter is used as is, with a floor of 8 pixels.
                result = Math.Max(thisImageWidth, 8);
            }
            return result;
        }

        #region Serialization

        public override void Serialize(Serializer ser)
        {
            ser.Serialize(1, VERSION);
            ser.Serialize(visiblePhenotypes, VISIBLE_PHENOTYPES);
        }

        public override void Deserialize(Serializer ser)
        {
            var version = ser.Deserialize<Int32>(VERSION);
            // Only version 1 is read; any other version throws before visiblePhenotypes is
            // assigned.
            if (version == 1)
            {
                visiblePhenotypes = ser.Deserialize<Dictionary<Guid, bool>>(VISIBLE_PHENOTYPES);
            }
            else
            {
                throw new ArgumentOutOfRangeException("serialization_version", String.Format("Unknown serialization version: {0}", version));
            }
        }
        #endregion
        #region IDisposable-implementation -------------------------------------------

        public void Dispose()
        {
        }
        #endregion

    }
}
