/*
 * Column-based counterpart of PelbeTorBuilder: pixels arrive as columns, and tiled levels are
 * written straight into the given output. Columns are turned into ROWS_PER_STRIP-high rows only
 * for the final strip level and the quarter-size thumbnail.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using Mango.Tiff;
using FenteRia;


namespace PelbeTor
{
    public class PelbeTorColBuilder : PelbeTorBuilderBase<TileColumnMinMax, FieldRowSource>
    {
        private IEnumerable<FieldColumn> m_cols;

        public PelbeTorColBuilder(PelbeTorInfo info, IEnumerable<FieldColumn> cols) : base(info)
        {
            this.m_cols = cols;
        }

        public override void Initialize(Tiff output, List<int> dirNums)
        {
            // Unlike the row builder, this has no temp-file mode: an output and one directory
            // number per level are both required.
            if (output == null || dirNums == null)
                throw new ArgumentException("METHOD OVERLOAD TO CALL FROM BUILD PELBETORASSEMBLER DIRECTLY");
            if (dirNums.Count != Infos.Count)
                throw new ArgumentException(String.Format(Strings.GeneratorOneDirectoryPerInfo, Infos.Count, dirNums.Count));

            this.m_dirNums = dirNums;
            this.m_tiff = output;

            PelbeTor.PelbeTorInfo info;
            FieldRowSource pipeline;

            int infoIndex = 0;
            info = Infos[infoIndex];
            int biggestLength = Math.Max(info.Length, info.Width);

            //The min and max work needs to happen once.
            m_minMaxer = new TileColumnMinMax(m_cols, info.PixelType);
            FieldColumnSource src = new TileColumnSource(m_minMaxer, info.TileSize, 1);

            //Iterates over infos, adding the pipeline pieces
            while (biggestLength > USE_TILED_FORMAT_SIZE)
            {
                // The same halving as MakeTiffInfos keeps infoIndex in range. Tiled levels use
                // this class's column writer on m_tiff, so TiledPaths stays empty.
                src = AddTileWriterToPipeline(info, src, m_dirNums[infoIndex]);
                biggestLength /= 2;
                info = Infos[++infoIndex];
                src = new TileColumnSource(src, info.TileSize, 2); //This is a lossy pipeline
            }

            // FieldRowsFromColumns reassembles the columns into full-width rows of ROWS_PER_STRIP
            // height for the strip writers.
            pipeline = new FieldRowsFromColumns(src, new Size(info.Width, 
                    PelbeTorBuilderBase<TileColumnMinMax, FieldRowSource>.ROWS_PER_STRIP));
            // The final level goes into the output, so the thumbnail's temp file is
            // SpecialPaths[0].
            pipeline = AddSpecialWriterToPipeline(this.m_tiff, info, pipeline, m_dirNums[infoIndex]);
            pipeline = new TileRowSource(pipeline, 
                    new Size(info.Width / 4, PelbeTorBuilderBase<TileColumnMinMax, FieldRowSource>.ROWS_PER_STRIP), 4);
            pipeline = AddSpecialWriterToPipeline(null, base.ThumbnailInfo, pipeline, 0);

            this.m_pipeline = pipeline;

            Log.TraceDebug(Strings.GeneratorPipelineDebug, Infos[0].Length, Infos[0].Width, Infos[0].SamplesPerPixel, pipeline.PipelineDescription);
        }

        /// <summary>
        /// Chosen over the base method because the source is a column source; it writes tiles
        /// directly into directory dirNum of the output.
        /// </summary>
        FieldColumnSource AddTileWriterToPipeline(TiffInfo info, FieldColumnSource tileSource, int dirNum)
        {
            //must be incoming to tiled pipeline
            {
                return new TileWriterColumnar(info, tileSource, m_tiff, dirNum);
            }
        }
    }
}
