using System;
using FenteRia;

namespace Mango.Data
{
    /// <summary>
    /// The rectangle (slide coordinates) that holds the cores of one TMA sector.
    /// </summary>
    public class SectorBoundingBox
    {
        private RectangleD? m_bounds;

        public SectorBoundingBox() { }

        public event Action BoundingBoxChangedEvent;

        /// <summary>The sector's bounds, or null before one is drawn.</summary>
        public RectangleD? Bounds
        {
            get { return m_bounds; }
            set { m_bounds = value; BoundingBoxChangedEvent?.Invoke(); }
        }

        public void Reset() => Bounds = null;
    }

    /// <summary>
    /// The grid of core centres found in a TMA sector, the size of a core, and which grid
    /// positions hold a core that is to be used.
    /// </summary>
    public class FlexGridClass : IDeepCopyable<FlexGridClass>
    {
        private PointD[,] m_centers;

        public FlexGridClass(PointD[,] coordCenterGrid, SizeD coreSize)
        {
            m_centers = coordCenterGrid;
            CoreSize = coreSize;
            Filled = coordCenterGrid == null ? null : new bool[coordCenterGrid.GetLength(0), coordCenterGrid.GetLength(1)];
            if (Filled != null)
                for (int r = 0; r < Filled.GetLength(0); r++)
                    for (int c = 0; c < Filled.GetLength(1); c++)
                        Filled[r, c] = true;
        }

        public event Action FlexGridChangedEvent;

        /// <summary>Core centres, [row, column].</summary>
        public PointD[,] CoordCenterGrid
        {
            get { return m_centers; }
            set { m_centers = value; FlexGridChangedEvent?.Invoke(); }
        }

        /// <summary>True where a core is present and used, [row, column].</summary>
        public bool[,] Filled { get; private set; }

        public SizeD CoreSize { get; private set; }

        /// <summary>The rectangle of the core at (row, col), centred on its grid point.</summary>
        public RectangleD GetRectangleForCore(int row, int col)
        {
            PointD c = m_centers[row, col];
            return new RectangleD(new PointD(c.X - CoreSize.Width / 2, c.Y - CoreSize.Height / 2), CoreSize);
        }

        public FlexGridClass DeepCopy()
        {
            var copy = new FlexGridClass(m_centers == null ? null : (PointD[,])m_centers.Clone(), CoreSize);
            copy.Filled = Filled == null ? null : (bool[,])Filled.Clone();
            return copy;
        }
    }
}
