/*
 * Builds an image pyramid from a stream of rows: levels whose longest edge exceeds 2048 are
 * written as tiles, the final level as strips, and a quarter-size thumbnail last. The constructor
 * only stores the rows; Initialize wires the pipeline, and Build then runs it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using Mango.Tiff;
using FenteRia;

namespace PelbeTor
{
    public class PelbeTorBuilder : PelbeTorBuilderBase<TileRowMinMax, FieldRowSource>
    {
        private IEnumerable<FieldRow> m_rows;

        public PelbeTorBuilder(PelbeTorInfo info, IEnumerable<FieldRow> rows) : base(info)
        {
            this.m_rows = rows;
        }

        /// <summary>
        /// output and dirNums must be both null, which sends every level to temp files, or both set
        /// with one directory number per level. A null dirNums becomes all zeros, so each temp file
        /// starts at directory 0.
        /// </summary>
        public override void Initialize(Tiff output, List<int> dirNums)
        {
            if ((output == null) != (dirNums == null))
            {
                throw new ArgumentException("METHOD OVERLOAD TO CALL FROM BUILD PELBETORASSEMBLER DIRECTLY");
            }

            if ((dirNums != null) && (dirNums.Count != Infos.Count))
            {
                throw new ArgumentException(String.Format(Strings.GeneratorOneDirectoryPerInfo, Infos.Count, dirNums.Count));
            }

            if (dirNums == null)
            {
                dirNums = new List<int>(new int[Infos.Count]);
            }

            this.m_dirNums = dirNums;
            this.m_tiff = output;

            int infoIndex = 0;
            PelbeTorInfo info = Infos[infoIndex];
            int biggestLength = Math.Max(info.Length, info.Width);

            m_minMaxer = new TileRowMinMax(m_rows, info.PixelType);
            //The min and max work needs to happen once.
            //Then a passthrough to the first real work
            FieldRowSource pipeline = new TileRowSource(m_minMaxer, info.TileSize, 1);

            //Iterates over infos, adding the pipeline pieces
            while (biggestLength > USE_TILED_FORMAT_SIZE)
            {
                // Each pass halves biggestLength exactly as MakeTiffInfos did while building
                // Infos, so infoIndex stays in range: a longest edge of 6000 gives tiled levels at
                // 6000 and 3000, then strips at 1500.
                pipeline = AddTileWriterToPipeline(info, pipeline, m_dirNums[infoIndex]);
                biggestLength /= 2;
                info = Infos[++infoIndex];
                pipeline = new TileRowSource(pipeline, info.TileSize, 2); //This is a lossy pipeline
            }

            //Gets final width, but small row height.
            pipeline = new TileRowSource(pipeline,
                new Size(info.Width, PelbeTorBuilderBase<TileRowMinMax, FieldRowSource>.ROWS_PER_STRIP), 1);
            // In temp mode m_tiff is null, so this final strip level becomes SpecialPaths[0] and
            // the thumbnail below becomes SpecialPaths[1].
            pipeline = AddSpecialWriterToPipeline(this.m_tiff, info, pipeline, m_dirNums[infoIndex]);
            //Thumbnail code
            pipeline = new TileRowSource(pipeline, 
                new Size(info.Width / 4, PelbeTorBuilderBase<TileRowMinMax, FieldRowSource>.ROWS_PER_STRIP), 4);
            // The thumbnail always goes to its own temp file, at directory 0.
            pipeline = AddSpecialWriterToPipeline(null, base.ThumbnailInfo, pipeline, 0);

            this.m_pipeline = pipeline;

            Log.TraceDebug(Strings.GeneratorPipelineDebug, Infos[0].Length, 
                Infos[0].Width, Infos[0].SamplesPerPixel, pipeline.PipelineDescription);
        }
    }
}
