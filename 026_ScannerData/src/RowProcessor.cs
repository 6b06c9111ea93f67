/*
 * Lays out one image site per tile of MosaicGrid, row by row, and hands the sites to a subclass in
 * groups. ProcessImpl builds the rows, passes them through SortImageSiteRows and CreateGroups, and
 * sets NumberOfGroups. It then calls ProcessRowGroup once per group while CurrentGroupIndex tracks
 * progress. Finish sits in a finally block, so it runs whether every group succeeds or one throws.
 */
using FenteRia;
using Scanner.Data;
using System.Collections.Generic;
using System.Drawing;

namespace Scanner.Data
{
    public abstract class RowProcessor : GridProcessor
    {
        #region Constructors
        
        protected RowProcessor(RectangleD region, byte[,] mask, SizeD tileSize, RectangleD stageConstraint, 
            SizeD objectiveOffset, int sampleMaskBorder, string name, string description)
            : base(region, mask, tileSize, stageConstraint, objectiveOffset, sampleMaskBorder, name, description)
        {
            GroupSize = 1;
        }

        #endregion
        
        #region Protected Methods and Properties
        
        /// <summary>
        /// Zero-based index of the group being passed to ProcessRowGroup. It advances only after
        /// that call returns, so a group that throws leaves it pointing at the failed group.
        /// </summary>
        protected int CurrentGroupIndex { get; private set; }
        protected abstract void ProcessRowGroup(List<ImageSite[]> sites);
        
        #endregion

        #region Protected Methods
        
        /// <summary>
        /// Populates the row groups with ImageSites, and calls ProcessRowGroup to process each group.
        /// </summary>
        protected override void ProcessImpl()
        {
            List<ImageSite[]> imageSites = CreateImageSites();
            
            SortImageSiteRows(imageSites);

            List<List<ImageSite[]>> rowGroups = CreateGroups(imageSites);

            NumberOfGroups = rowGroups.Count;

            CurrentGroupIndex = 0;

            try
            {
                foreach (List<ImageSite[]> rowGroup in rowGroups)
                {
                    this.ProcessRowGroup(rowGroup);
                    CurrentGroupIndex++;
                }
            }
            finally
            {
                Finish();
            }
        }
        
        private List<ImageSite[]> CreateImageSites()
        {
            List<ImageSite[]> imageSites = new List<ImageSite[]>();
            for (int yIndex = 0; yIndex < MosaicGrid.Height; yIndex++)
            {
                ImageSite[] rowSites = new ImageSite[MosaicGrid.Width];
                
                imageSites.Add(rowSites);

                for (int xIndex = 0; xIndex < MosaicGrid.Width; xIndex++)
                {
                    // Each site sits at its tile's centre. With MosaicExtent at (0, 0) and tiles
                    // 10 by 20, the tile at column 2, row 1 lands at (5 + 20, 10 + 20) = (25, 30).
                    // Z is set to 0.
                    PointD position = MosaicExtent.Location + TileSize / 2 + TileSize * new Size(xIndex, yIndex);
                    rowSites[xIndex] = new ImageSite(new PointD_3D(position, 0), MaskIsEmpty(position));
                }
            }

            return imageSites;
        }

        #endregion
    }
}
