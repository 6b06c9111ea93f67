using System;
using System.Collections.Generic;
using FenteRia;

namespace Mango.Data
{
    public class TMASector : IDeepCopyable<TMASector>
    {
        public TMASector()
        {
            BoundingBox = new SectorBoundingBox();
            // The handler captures this instance, so a bounding box shared with another sector
            // also raises that sector's event.
            BoundingBox.BoundingBoxChangedEvent += () => sectorChanged(SectorChangeType.BoundingBoxChanged);
        }

        public enum SectorChangeType
        {
            ActiveCoreMoved,
            BoundingBoxChanged,
            FlexGridChanged,
            CoreValidityChanged
        }

        public event Action<SectorChangeType> SectorChangedEvent;

        private FlexGridClass m_flexGrid;

        public FlexGridClass FlexGrid
        {
            get { return m_flexGrid; }
            set
            {
                // Unsubscribe from the old grid before replacing it so that grid no longer raises
                // events on this sector.
                if (m_flexGrid != null)
                    m_flexGrid.FlexGridChangedEvent -= m_flexGrid_FlexGridChangedEvent;
                m_flexGrid = value;
                if (m_flexGrid != null)
                    m_flexGrid.FlexGridChangedEvent += m_flexGrid_FlexGridChangedEvent;
            }
        }

        void m_flexGrid_FlexGridChangedEvent()
        {
            sectorChanged(SectorChangeType.FlexGridChanged);
        }
        
        /// <summary>
        /// Dimensions of the mosaic of cores for this sector...
        /// </summary>
        private SectorBoundingBox m_boundingBox;

        public SectorBoundingBox BoundingBox
        {
            get { return m_boundingBox; }
            set { m_boundingBox = value; }
        }
        
        public int SectorRows
        {
            get
            {
                // With no grid or no centre grid the sector reports zero rows and columns, so
                // loops over it do nothing.
                if (FlexGrid == null || FlexGrid.CoordCenterGrid == null) return 0;
                return FlexGrid.CoordCenterGrid.GetLength(0);
            }
        }
        public int SectorColumns
        {
            get
            {
                if (FlexGrid == null || FlexGrid.CoordCenterGrid == null) return 0;
                return FlexGrid.CoordCenterGrid.GetLength(1);
            }
        }

        /// <summary>
        /// Location of the 'core' area which has all of the cores we actually want to use.
        /// </summary>
        private System.Drawing.Point m_activeCoreLocation;
        public System.Drawing.Point ActiveCoreLocation
        {
            get { return m_activeCoreLocation; }
            set {
                m_activeCoreLocation = value;
                sectorChanged(SectorChangeType.ActiveCoreMoved);
            }
        }

        /// <summary>
        /// Create a deep copy of this instance.
        /// </summary>
        public TMASector DeepCopy()
        {
            TMASector theCopy = new TMASector();
            // The grid is copied, and the bounds go into the copy's own constructor-made box, which
            // its subscription is bound to.
            theCopy.FlexGrid = FlexGrid == null ? null : FlexGrid.DeepCopy();
            // Setting this raises ActiveCoreMoved on the copy, which has no subscribers yet.
            theCopy.ActiveCoreLocation = ActiveCoreLocation;
            theCopy.BoundingBox.Bounds = BoundingBox.Bounds;
            return theCopy;
        }

        public void ToggleCoreValidity(int row, int col)
        {
            // Requires a grid to be set and row and col inside Filled's bounds; otherwise this
            // throws.
            m_flexGrid.Filled[row, col] = !m_flexGrid.Filled[row, col];
            sectorChanged(SectorChangeType.CoreValidityChanged);
        }

        public IEnumerable<TMACore> GetSelectedCores(int ID, System.Drawing.Point gridOrigin)
        {
            //enumerate the rows and columns in our FlexGrid
            //accumulating the TMACore instances for each location marked as "filled"
            var cores = new List<TMACore>();

            for (int r = 0; r < SectorRows; r++)
            {
                for (int c = 0; c < SectorColumns; c++)
                {
                    if (!m_flexGrid.Filled[r, c]) continue;
                    
                    // Grid location is the origin shifted by column then row, for example origin
                    // (3,5) with r=1, c=2 gives (5,6).
                    var gridLocation = gridOrigin + new System.Drawing.Size(c, r);

                    cores.Add(new TMACore(FlexGrid.GetRectangleForCore(r, c), gridLocation, ID));
                }
            }

            return cores;
        }

        /// <summary>
        /// The final notice reports BoundingBoxChanged even though the grid and active core
        /// location are also cleared; ActiveCoreMoved is raised as well along the way.
        /// </summary>
        public void Reset()
        {
            BoundingBox.Reset();
            FlexGrid = null;
            ActiveCoreLocation = System.Drawing.Point.Empty;
            sectorChanged(SectorChangeType.BoundingBoxChanged);
        }

        private void sectorChanged(SectorChangeType whatChanged)
        {
            // Checked for null because this event has no empty default handler.
            if (SectorChangedEvent != null)
                SectorChangedEvent(whatChanged);
        }
    }
}
