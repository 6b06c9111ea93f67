using System;
using System.Collections.Generic;
using System.Drawing;
using PelbeTor;
using System.IO;
using FenteRia;
using Cyvirel.ClassifierData;
using Cyvirel.ImageMath;
using Newtonsoft.Json.Linq;
using System.Linq;

namespace Mango.Data
{
    class InformSlideClassifier : 
        IInformSlideClassifier, 
        IDisposable,
        IHaveNewsAndDetails,
        IHaveProgressEvents
    {
        // member variables
        private InformRunner m_InformRunner;    // object to run inform
        private string m_TempDir;                    // directory to run inform in
        private bool m_Aborting;                     // set to true to signal an abortion in a different thread
        private const string tiffExt = ".tif";

        // classifier results
        private double m_ClassmapResolution;
        private byte[,] m_Classmap;
        private MonoImageWithExtent<byte> m_ClassmapWithExtent;
        private ClassInfoList m_ClassInfo;

        public bool HasData
        {
            get
            {
                // data is "loaded" if we have member variables
                if (Classmap == null) return false;      // check class map 
                if (ClassInfo == null) return false;     // check class info
                // A resolution of zero, as left by Reset, marks the data as not loaded.
                if (ClassmapResolution <= 0) return false;  // check resolution
                return true;
            }
        }

        // property accessors
        public double ClassmapResolution    // resolution of classmap in microns/pixel
        {
            get
            {
                return m_ClassmapResolution;
            } // do not define a set here, because it's set only outside the Mango studio
        }

        public byte[,] Classmap   // 2d array containing pixel classes
        {
            get
            {
                return m_Classmap;

            } // do not define a set here, because it's set only outside the Mango studio
        }

        public MonoImageWithExtent<byte> ClassmapWithExtent   // class 2d array containing pixel classes and an extent
        {
            get
            {
                return m_ClassmapWithExtent;

            } // do not define a set here, because it's set only outside the Mango studio
        }

        public ClassInfoList ClassInfo   // info about what the number codes mean in the classmap array
        {
            get
            {
                return m_ClassInfo;
            } // do not define a set here, because it's set only outside the Mango studio
        }

        // events passed to the outside world
        // need to be members of the interface IInformSlideClassifer
        public event Action<String> NewsEvent;
        public event Action<Object, ProgressEventArgs> ProgressEvent;
        public event Action<String> StatusDetailsEvent;

        // constructor
        public InformSlideClassifier()
        {
            // create an inform runner based on the expected version number of inform
            m_InformRunner = new InformRunner(getCompatibleInformVersion());
            // create a temp directory for inform's use
            m_TempDir = GetTemporaryDirectory();
        }

        private static System.Version getCompatibleInformVersion()
        {
            return new System.Version(2, 1, 70);
        }

        /// <summary>
        /// resets the data stored by the classifier.  
        /// </summary>
        public void Reset()
        {
            // Class info is not cleared here, so HasData stays false until a new classmap and
            // resolution are set.
            m_Classmap = null;
            m_ClassmapWithExtent = null;
            m_ClassmapResolution = 0;
        }

        /// <summary>
        /// runs the algorithm on a tiff file and reads the class information from the result.
        /// Intermediate files are stored in a temporary directory. Please dispose of the object if you want to be sure this gets deleted.
        /// </summary>
        /// <param name="algorithmFileName">The full path to the algorithm file</param>
        /// <param name="tiffFileName">The full path to a TIFF file</param>
        public bool PreflightAlgorithm(String algorithmFileName,
            String tiffFileName)
        {
            Log.TraceInformation("Preflighting algorithm on " + Path.GetFullPath(algorithmFileName));
            // generate a classmap for the tiff file
            var classmapPath = tryClassifySingleFile(algorithmFileName, tiffFileName);
            // Null means the tool exited with an error for the preflight file.
            if (classmapPath == null)
            {
                return false;
            }

            // read the class info from the generated classmap
            m_ClassInfo = null;
            // Class info is read only if the tool actually wrote the expected classmap file.
            if (File.Exists(classmapPath))
            {
                m_ClassInfo = ExportedTiffDataUtils.GetClassInfoList(classmapPath);
            }
            if (ClassInfo == null)
            {
                Log.TraceError("Failed to read class info from the preflight classmap");
            }

            // that's all, so return
            return (ClassInfo != null);
        }

        /// <summary>
        /// classifies tissue types in the slide according to a customized algorithm
        /// </summary>
        /// <param name="algorithmFileName">The full path to the algorithm file for the classification</param>
        /// <param name="slideFileName">The full path to a tiff file, with the TiffSlideInfo format around it</param>
        public bool Classify(
            String algorithmFileName,
            String slideFileName)
        {
            // set the abort flag to false
            m_Aborting = false;

            FireNewsEvent("Generating classmap...");

            // open the tiff file and extract the slide description
            using (var r = new PelbeTorReader(slideFileName, 200))
            {
                var slideInfo = r.SlideInfo;
                // Only the first frame's extent is used to lay out tiles.
                var frameInfo = slideInfo.FrameInfo[0];


                // generate sample rectangles in the slide

                // calculate a size for a slide classification chunk
                Size classifySize = new Size(1392, 1040).MultiplyBy(2);
                // try to use a smaller chunk if the camera settings are available 
                var camSettings = frameInfo.GetChildFromScanProfile<CameraSettings>("CameraSettings");
                if (camSettings != null)
                {
                    if (camSettings.ROI != Rectangle.Empty)
                    {
                        // When the camera ROI is set, tiles are twice its size in each direction
                        // instead.
                        classifySize = (camSettings.ROI.Size).MultiplyBy(2);
                    }
                }
                
                // ***this is the actual subslide generation
                var classifyRectangles =
                    GenerateClassifyRectangles(classifySize, frameInfo.PixelExtent);

                // now, generate data for each rectangle
                classify(algorithmFileName, r, classifyRectangles);
                
                // check whether we've aborted
                
                if (m_Aborting)
                {
                    return false;
                }

                // now stitch the classmaps together into a slide-sized classmap

                // work out slide size
                var classmapSlideSize = findClassmapSlideSize(classifyRectangles);

                // make the classmap
                var classmap = new byte[classmapSlideSize.Height, classmapSlideSize.Width];
                // Every pixel starts as 128. Tiles that were empty, or that produced no classmap,
                // keep this value in the stitched map.
                General.SetAll(ref classmap, (byte)128); // unknown class!!!!
                foreach (var patchInfo in classifyRectangles)
                {
                    if (patchInfo.Classmap != null)
                    {
                        Insert.Region(ref classmap, patchInfo.Classmap, patchInfo.DestLoc);
                    }
                }

                // slap the classmap and an extent into the member variables
                m_Classmap = classmap;
                // The extent is the slide's image extent. The pixel size of the wrapper is derived
                // from this extent and the map's dimensions.
                m_ClassmapWithExtent = new MonoImageWithExtent<byte>() { Image = m_Classmap, Extent = slideInfo.ImageExtent };
            } // ** dispose of tiff file as we're done with it

            // reduce size of classmap if classmap microns per pixel is too small, because otherwise
            // the resulting class map/counts grid is too big, causing out of memory problems in Mango.Studio
            // this is done here rather than in classifier as we need to keep access to the original sized array
            // above which is stitched together from outputs
            const double minMicronsPerPixel = 12.5;
            var mppx = ClassmapWithExtent.PixelSizeMicrons; // mppx, mppy
            var currentMPP = mppx.Width;
            if (currentMPP< minMicronsPerPixel)
            {
                // The shrink factor is the rounded ratio to 12.5 microns per pixel. At 0.5 microns
                // per pixel it is 25. At 10 it is round(1.25) = 1, so no shrinking happens.
                // Math.Round rounds halves to even, so at 5 it is round(2.5) = 2.
                int skip = (int)Math.Round(minMicronsPerPixel / currentMPP);
                if (skip > 1)
                {
                    // resample
                    var skippedClassmapSize = m_Classmap.Size().DivideUp(skip);
                    var shrunkenClassmap = new byte[skippedClassmapSize.Height, skippedClassmapSize.Width];
                    Cyvirel.ImageMath.Extent.ReSample(ref shrunkenClassmap, m_Classmap, skip);
                    m_Classmap = shrunkenClassmap;
                    // Only the image is swapped and the extent is kept. PixelSizeMicrons therefore
                    // grows by the skip factor, and the resolution read below reflects the
                    // shrunken map.
                    ClassmapWithExtent.Image = shrunkenClassmap;
                }
            }

            // set classmap resolution using class mImage spacing property
            mppx = ClassmapWithExtent.PixelSizeMicrons; // mppx, mppy
            m_ClassmapResolution = mppx.Width;

            return true;

        }

        /// <summary>
        /// Generates equal sized rectangles that cover the region.
        /// No rectangles generated outside the image region.
        /// </summary>
        internal static IEnumerable<PatchInfo> GenerateClassifyRectangles(Size size, Rectangle region)
        {
            // work out how many rectangles we need in the x and y directions
            Size need = region.Size.DivideUp(size);

            // choose a starting point for rectangles
            var start = region.Location;

            var rects = new List<PatchInfo>();

            // The outer loop is over columns, so patches are ordered column by column. The runs in
            // classify rely on this order.
            for (var i = 0; i < need.Width; i++)
            {
                for (var j = 0; j < need.Height; j++)
                {
                    // work out rectangle position
                    Point location = new Point(start.X + size.Width * i, start.Y + size.Height * j);
                    Rectangle rect = new Rectangle(location, size);

                    // intersect with region
                    rect.Intersect(region);

                    rects.Add(new PatchInfo() { SourceExtent = rect, Row = j, Col = i });
                }
            }
            return rects;
        }

        internal class PatchInfo
        {
            public Rectangle SourceExtent;
            public int Row;
            public int Col;
            public Byte[,] Classmap;
            public Point DestLoc;

            public Size Size
            {
                get
                {
                    if (Classmap == null) return Size.Empty;
                    return Classmap.Size();
                }
            }

            public override string ToString()
            {
                return string.Format("Row {0}, Col {1}, Extent {2}", Col, Row, new Rectangle(DestLoc, Size));
            }
        }

        private void classify(string sourceFile, PelbeTorReader pelbeTor, 
            IEnumerable<PatchInfo> alpha)
        {
            // These bound the number of patches per run, not the number of runs.
            const int minimumDesiredTiles = 6; // but not more than the number of patches!
            const int maximumDesiredTiles = 10;

            // sort patches into physical order
            // first create a collection of tiles in which each item is a run from screen patches and an index of the run
            int runLength = (alpha.Count() + maximumDesiredTiles - 1) / maximumDesiredTiles; // round up
            // Runs are sized so there are at most ten of them, but each holds at least six
            // patches, or every patch when there are fewer. For example, 95 patches give (95+9)/10
            // = 10 per run, so 10 runs. 30 patches give 3, which is raised to 6, so 5 runs. 4
            // patches give one run of 4.
            if (runLength < minimumDesiredTiles)
                runLength = Math.Min(minimumDesiredTiles, alpha.Count());
            // Grouping on index / runLength puts consecutive patches in the same run. Patches are
            // generated column by column, so a run usually walks down one column of the slide.
            var runIndex = alpha.Select((x, i) => new { patch = x, index = i }).GroupBy(ai => ai.index / runLength);
            int nRuns = runIndex.Count();

            int numDone = 0;
            FireProgressEvent(numDone, alpha.Count());

            foreach (var run in runIndex)
            {
                // An abort is only seen between runs. A run that has started finishes its export
                // and tool call first.
                if (m_Aborting) return;

                var patches = run.Select(ai => ai.patch).ToList();
                FireDetailsEvent(string.Format("Classifying {0} of {1}; {2} finished", patches.Count, alpha.Count(), numDone));

                classify(sourceFile, pelbeTor, patches);
                numDone += patches.Count();
                FireProgressEvent(numDone, alpha.Count());
            }
        }

        private void classify(string sourceFile, PelbeTorReader pelbeTor, List<PatchInfo> patches)
        {
            // export each rectangle
            var exportImages = exportPatches(pelbeTor, patches);

            // generate data on each exported image
            var failed = generateClassificationData(sourceFile, exportImages);
            // A null here means the tool failed for the run. Throwing ends the whole slide
            // classification rather than leaving gaps.
            if (failed == null) throw new System.Exception("Failed to generate classmap");

            // load in the classmaps
            retrieveClassmaps(patches, failed);
        }

        private List<string> exportPatches(PelbeTorReader slide, IEnumerable<PatchInfo> patches)
        {
            // export each rectangle

            Rectangle prevExport = new Rectangle();

            var exportedImages = new List<string>();
            foreach (var patchInfo in patches)
            {
                var sourceExtent = patchInfo.SourceExtent;

                // Tiles whose pixel ranges are all empty are not exported, so the tool never runs
                // on them.
                if (slideHasData(slide, sourceExtent)) // filter all 0's images
                {
                    prevExport = sourceExtent;

                    // get a unique filename
                    var filenameExtra = string.Format("TempInformExportPos{0}-{1}.{2}", 
                        prevExport.Location.X, prevExport.Location.Y, tiffExt);
                    var outFilename = Path.Combine(m_TempDir, filenameExtra);

                    // export to outFilename
                    PelbeTor.Utilities.ExtractImage(slide, 0, prevExport, outFilename);
                    exportedImages.Add(outFilename);
                }
                else
                {
                    // A null entry keeps this list index-aligned with the patches.
                    // retrieveClassmaps pairs the two lists by position.
                    exportedImages.Add(null);
                }
            }

            return exportedImages;
        }

        private bool slideHasData(PelbeTorReader slide, Rectangle sourceExtent)
        {
            // can we just check ranges rather than actually > 0?
            // probably, but not sure, for now would be ok to check just the 
            // first band of an RGB slide
            var fType = slide.SlideInfo.Type;
            // For RGB slides, the tile counts as having data if any band's first range is
            // non-empty. Other slide types only look at band 0.
            if (fType == DRALARENFileType.pft_simpleRGB)
            {
                for (int i = 0; i < slide.SlideInfo.NumberOfBands; i++)
                {
                    var ranges = PelbeTor.Utilities.ExtractRanges(slide, 0, i, sourceExtent);
                    if (!ranges[0].IsEmpty)
                        return true;
                }

                return false;
            }
            else
            {
                var ranges = PelbeTor.Utilities.ExtractRanges(slide, 0, 0, sourceExtent);
                // work out all are zero?
                return ranges.Any(i => !i.IsEmpty);
            }

            
        }

        private void retrieveClassmaps(IEnumerable<PatchInfo> alpha, List<string> generatedFiles)
        {
            // now head through the rectangles, loading up generated classmaps and simply recording those
            // rectangles that failed
            for (int i = 0; i < alpha.Count(); i++)
            {
                // generatedFiles has one entry per patch in the same order, with null for tiles
                // that were not exported.
                var file = generatedFiles[i];

                // not all files exist (when we didn't generate classes for them)
                if (file != null)
                {
                    var cls = alpha.ElementAt(i).Classmap = ExportedTiffDataUtils.GetClassMap(file);

                    // store the class info if we don't already have it
                    if (ClassInfo == null) { m_ClassInfo = ExportedTiffDataUtils.GetClassInfoList(file); }

                }
            }
        }
        private Size findClassmapSlideSize(IEnumerable<PatchInfo> patches)
        {
            // find out how big their destination extents are, 
            // and note down the bottom right

            int xmax = 0;
            int ymax = 0;
            foreach (var p in patches)
            {
                // skip if this is not supposed to have any data in it
                if (p.Classmap == null)
                    continue;

                var rect = p.SourceExtent;
                var classmap = p.Classmap;

                // work out the scale factor; assume it's uniform and take the average.
                var dx = ((double)rect.Width) / classmap.Size().Width;
                var dy = ((double)rect.Height) / classmap.Size().Height;
                var d = (dx + dy) / 2;

                // rectangle destination location 
                p.DestLoc = (new PointD(rect.Location) / d).ToPoint;

                // check for out of range values
                xmax = Math.Max(xmax, p.DestLoc.X + classmap.Size().Width);
                ymax = Math.Max(ymax, p.DestLoc.Y + classmap.Size().Height);
            }

            return new Size(xmax, ymax);
        }

        private string tryClassifySingleFile(String algorithmFileName,
            String tiffFileName)
        {
            var generatedFiles = generateClassificationData(algorithmFileName, new List<string>() { tiffFileName });
            if (generatedFiles == null)
            {
                return null;
            }

            return generatedFiles[0];
        }

        private List<string> generateClassificationData(String plaintextFileName,
            List<string> sourceClassifierFilenames)
        {
            if (!File.Exists(plaintextFileName))
            {
                throw new FileNotFoundException(plaintextFileName);
            }
            foreach (var sourceClassifierFilename in sourceClassifierFilenames)
            {
                // Null entries stand for empty tiles. They are skipped here and left out of the
                // tool's input list.
                if (sourceClassifierFilename != null)
                {
                    if (!File.Exists(sourceClassifierFilename))
                    {
                        throw new FileNotFoundException(sourceClassifierFilename);
                    }
                    // The extension must match ".tif" exactly, including case.
                    if (!(Path.GetExtension(sourceClassifierFilename).Equals(tiffExt)))
                    {
                        throw new ArgumentException("sourceClassifierFilenames only accepts "+ tiffExt+" files.");
                    }
                }     
            }

            // create a temp directory to work in
            var extraTempFolderName = Guid.NewGuid().ToString();
            // Each tool run gets its own GUID folder, so outputs and error files from separate
            // runs never overwrite each other.
            var tempDir = Path.Combine(m_TempDir, extraTempFolderName);
            Directory.CreateDirectory(tempDir);

            // run inform on the existing source files in the temp folder
            var existingFilenames = sourceClassifierFilenames.Where(s => s != null).ToList();
            var code = m_InformRunner.RunInformCommandAndWait(
                plaintextFileName, 
                tempDir, 
                existingFilenames, null, null);
            // Any non-zero exit code counts as failure. The whole batch is reported as null, even
            // if some tiles succeeded.
            if (code != 0)
            {
                // print error message if inform doesn't work
                var errorTxtFile = System.IO.Path.Combine(tempDir, "errorMessage.txt");
                if (File.Exists(errorTxtFile))
                {
                    var errorMessage = File.ReadAllText(errorTxtFile);
                    Log.TraceError("INFORM Error: " + errorMessage);
                    Log.TraceInformation("Please ensure that all necessary files are present and try again");
                }
                return null;
            }
            // Output names are built from the input names with a .classmap extension in the run's
            // folder. Nulls and order are preserved, so callers can index the result alongside
            // their input.
            return sourceClassifierFilenames.Select(s => s == null ? null :(System.IO.Path.Combine(tempDir, System.IO.Path.GetFileNameWithoutExtension(s) + ".classmap"))).ToList();
        }

        // event firers
        public void FireNewsEvent(String message)
        {
            if (NewsEvent == null) return;
            NewsEvent(message);
        }

        public void FireDetailsEvent(String message)
        {
            if (StatusDetailsEvent == null) return;
            StatusDetailsEvent(message);
        }

        public void FireProgressEvent(int numDone, int total)
        {

            if (ProgressEvent != null)
            {
                // The count sent is numDone + 1, so the first report before any work reads 1 of
                // total.
                ProgressEvent(this, new ProgressEventArgs(numDone + 1, total, false));
            }
        }

        // Temporary directory methods

        /// <summary>
        /// Gets a temp directory name, creates it, and returns its path
        /// </summary>
        public string GetTemporaryDirectory()
        {
            // GetTempFileName creates an empty file with a unique name. Deleting it and creating a
            // directory of the same name reuses that unique path.
            string tempDirectory = Path.GetTempFileName();
            File.Delete(tempDirectory);
            Directory.CreateDirectory(tempDirectory);

            return tempDirectory;
        }

        /// <summary>
        /// Deletes the temp dir if it has been instantiated
        /// </summary>
        public void Dispose()
        {
            // Remove the temporary directory
            if (m_TempDir != null)
                Directory.Delete(m_TempDir, true);
        }
    }
}
