using System.Collections.Generic;
using FenteRia;
using System.Drawing;

namespace Scanner.Data
{
    /// <summary>
    /// A specialized version of a grid processor which may perform operations across entire scanner columns.  This is useful for the turntable scanner
    /// where entire slides may be imaged before he stage moves.  Uses GroupSize property to control how large of a group (chunk of slide) you
    /// get per group.
    /// </summary>
    public abstract class ColumnProcessor : GridProcessor
    {

        /// <summary>
        /// GroupSize defaults to 1, so each group is one column unless a derived class changes it.
        /// </summary>
        protected ColumnProcessor(RectangleD region, byte[,] mask, SizeD tileSize, RectangleD stageConstraint, SizeD objectiveOffset, int sampleMaskBorder, string name, string description) : 
            base( region, mask, tileSize, stageConstraint, objectiveOffset, sampleMaskBorder, name, description)
        {
            GroupSize = 1;
        }

        
        protected int CurrentGroupIndex { get; private set; }

        protected abstract void ProcessColumnGroup(List<ImageSite[]> sites);

        /// <summary>
        /// Overrided ProcessImpl, processes the groups created by GroupSize
        /// on your derived class.
        /// </summary>
        protected override void ProcessImpl()
        {
            var sites = GetSites();
            // Sites must be in column order before grouping; ValidateSites enforces this ahead of
            // any processing.
            GridProcessor.ValidateSites(sites, GridProcessor.SiteOrder.Columns);

            var groups = CreateGroups(sites);
            NumberOfGroups = groups.Count;

            CurrentGroupIndex = 0;
            try
            {
                // CurrentGroupIndex is the index of the group being processed and only advances
                // after that group finishes.
                foreach (var item in groups)
                {
                    ProcessColumnGroup(item);
                    CurrentGroupIndex = this.CurrentGroupIndex + 1;
                }
            }
            finally
            {
                // Finish runs even when a group throws, so the index shows where processing
                // stopped.
                Finish();
            }
        }

        private List<ImageSite[]> GetSites()
        {

            int r, w;
            var columns = new List<ImageSite[]>();
            // The outer loop is over columns, which gives the column order that ValidateSites
            // expects.
            for (w = 0; w != MosaicGrid.Width; ++w)
            {
                var rows = new ImageSite[MosaicGrid.Height];
                columns.Add(rows);
                for (r = 0; r != MosaicGrid.Height; ++r)
                {
                    // Site centre = extent origin + half a tile + tile size times (column, row);
                    // for 2x1 tiles, column 1 row 0 sits 3,0.5 from the origin.
                    PointD p = MosaicExtent.Location + TileSize / 2 + TileSize * new Size(w, r);
                    // Z is set to 0; each site also records whether the mask is empty at its
                    // centre.
                    rows[r] = new ImageSite(new PointD_3D(p, 0), MaskIsEmpty(p));
                }
            }
            return columns;
        }
    }
}
