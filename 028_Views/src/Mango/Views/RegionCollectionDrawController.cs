/*
 * Base for tools that let the user draw a region freehand and store it in a typed region
 * collection. StartRegionDrawing clears the tracked regions and UpdateRegionDrawing draws the
 * current perimeter. FinishRegionDrawing either stores the drawn region or just redraws the view.
 * Subclasses supply the conversion to their wrapper type and access to the collection being stored
 * into.
 */
using System.Drawing;

using Mango.Data;
using Region = Mango.Data.Region;

namespace Mango.Views
{
    public abstract class RegionCollectionDrawController<TRegion, TRegionCollection> : RegionDrawController
        where TRegion : RegionWrapper
        where TRegionCollection : RegionCollection<TRegion>, new()
    {
        protected TRegion m_tRegion;
        protected TRegion m_priorRegion;
        protected abstract TRegion GetTypedRegion(Region r);
        protected abstract TRegionCollection GetRegionCollection();
        protected abstract void SetRegionCollection(TRegionCollection c);
        /// <summary>
        /// Smallest area a drawn region needs to be stored: an area of 15 is discarded and an area
        /// of 16 is kept.
        /// </summary>
        protected int MIN_REGION_SIZE = 16;

        protected RegionCollectionDrawController()
        { }

        public TRegion CurrentRegion
        {
            get
            {
                return m_tRegion;
            }
        }

        protected override void StartRegionDrawing(Region r)
        {
            m_priorRegion = null;
            m_tRegion = null;
        }

        protected override void UpdateRegionDrawing(Region r)
        {
            m_view.DrawLines(m_perimeter, GetColorToDrawLine());
        }

        protected override void FinishRegionDrawing(Region r)
        {
            // A missing or too-small region is not stored, and the view is redrawn instead.
            if (IsFreelyDrawnRegionBigEnough())
                PutRegionToDataCarts(m_region);
            else
                ImageView.Draw();

            // Both are cleared so the next stroke starts with no typed or raw region held.
            m_tRegion = null;
            m_region = null;

        }

        private bool IsFreelyDrawnRegionBigEnough()
        {
            if (m_region == null || m_region.Area < MIN_REGION_SIZE)
                return false;
            else
                return true;
        }

        protected virtual Color GetColorToDrawLine()
        {
            return Color.ForestGreen;
        }

        protected void PutRegionToDataCarts(Region r)
        {
            // The typed region held before this call becomes the one to replace. When this runs
            // from FinishRegionDrawing after StartRegionDrawing, it is null, so the region is
            // added.
            m_priorRegion = m_tRegion;
            var imageSize = m_view.Data.GetCubeInfo();
            // Clips the region to the image bounds, truncating the cube size to whole pixels. For
            // example, on a 1000x800 image, parts outside x 0..1000 and y 0..800 are cut off. The
            // size check in FinishRegionDrawing runs before this clip.
            Size wholeImageSize = new Size((int)imageSize.Width, (int)imageSize.Height);
            r.IntersectWithRectangle(new Rectangle(new Point(0, 0), wholeImageSize));
            m_tRegion = GetTypedRegion(r);
            // get collection here
            var c = GetRegionCollection();
            // A missing collection is created and handed to the subclass before the region is put
            // in.
            if (c == null)
            {
                c = new TRegionCollection();
                SetRegionCollection(c);
            }
            try
            {
                if (m_priorRegion != null)
                    c.ReplaceRegion(m_priorRegion, m_tRegion);
                else
                    c.AddRegion(m_tRegion);
            }
            catch (RegionException)
            {
                // If replacing throws a RegionException, the new region is added instead.
                c.AddRegion(m_tRegion);
            }
        }
    }
}
