/*
 * Assembles a multi-channel tiled TIFF pyramid directly into one output file, plus optional
 * overview, label and RGB thumbnail directories. Initialize lays out every directory index, opens
 * the file and pushes all directory infos in index order, then hands each builder its directory
 * list. Start runs every builder's Run on the thread pool and records any faults in Errors. Finish
 * waits for the builders, fills the thumbnail, overview and label directories, closes the file and
 * either deletes it on cancel or returns an optional hashing task. Dispose closes the file if
 * still open and disposes the builders.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FenteRia;
using LibTIFF;
using Mango.Tiff;

namespace PelbeTor
{
	/// <summary>
	/// Call order is Initialize, optionally ResizeOverview and OmitHashCalculation before it, then
	/// Start, then Finish, then Dispose.
	/// </summary>
	public class PelbeTorDirectToFileAssembler : IDisposable
	{
		private bool _resizeOverview;
		private AggregateException _errors;
		private bool _omitHash;
		private long _estSize;
		private string _outPath;
		private Tiff _tiffFile;
		private bool _isRgb;
		private byte[] _overview;
		private PelbeTorInfo _overviewInfo;
		private PelbeTorInfo _overviewLowResInfo;
		private int _overviewDirIndex;
		private byte[] _label;
		private PelbeTorInfo _labelInfo;
		private PelbeTorInfo _labelLowResInfo;
		private int _labelDirIndex;
		/// <summary>
		/// Each builder owns one channel and writes its own pyramid levels into the shared output
		/// file.
		/// </summary>
		private List<IPelbeTorBuilder> _builders = new();
		private List<Task> _hasherTasks;
		private List<Task> _userTasks;
		private IArrayPool<byte> _inPool = new ArrayPool<byte>();
		private bool _canceling;
		/// <summary>
		/// Static and private; indexes each builder's SpecialPaths when locating its thumbnail
		/// file, and no code here assigns it.
		/// </summary>
		private static int _fileIndex;
		private bool _writeThumbnail;

		public PelbeTorDirectToFileAssembler()
		{
			// Only this constructor sets ResizeOverview explicitly; the other leaves it at its
			// default of false too.
			ResizeOverview = false;
			_writeThumbnail = true;
		}

		public PelbeTorDirectToFileAssembler(bool writeThumbnail)
		{
			_writeThumbnail = writeThumbnail;
		}

		public bool ResizeOverview
		{
			private get => _resizeOverview;
			set => _resizeOverview = value;
		}

		public AggregateException Errors => _errors;

		private void SetErrors(AggregateException value) => _errors = value;

		public bool OmitHashCalculation
		{
			set => _omitHash = value;
		}

		private bool OmitHash => _omitHash;

		internal long EstSize => _estSize;

		private void SetSize(long value) => _estSize = value;

		private int PyramidLevelCount => _builders.Count;

		/// <summary> Initializes the <see cref="PelbeTorDirectToFileAssembler" /> from overview and label image files. </summary>
		/// <param name="builders"> The list of builders, one for each channel. </param>
		/// <param name="overviewPath"> The filename and path to the overview (thumbnail) image. It can be null if you don't want one in the final file. </param>
		/// <param name="labelPath"> The filename and path to the label image. It can be null if you don't want one in the final file. </param>
		/// <param name="outPath"> The filename and path of the output image. </param>
		public void Initialize(List<IPelbeTorBuilder> builders, string overviewPath, PelbeTorInfo overviewInfo, string labelPath, PelbeTorInfo labelInfo,
			string outPath)
		{
			_builders = builders;
			_outPath = outPath;
			_overviewInfo = overviewInfo;
			_labelInfo = labelInfo;

			// Null or empty paths mean the overview or label directory is left out of the output.
			Initialize(overviewPath, labelPath);
		}

		/// <summary> Initializes the <see cref="PelbeTorDirectToFileAssembler" /> from overview and label image data. </summary>
		/// <param name="builders"> The list of builders, one for each channel. </param>
		/// <param name="overview"> Byte array containing the overview (thumbnail) image. It can be null if you don't want one in the final file. </param>
		/// <param name="label"> Byte array containing the label image. It can be null if you don't want one in the final file. </param>
		/// <param name="outPath"> The filename and path of the output image. </param>
		public void Initialize(List<IPelbeTorBuilder> builders, byte[] overview, PelbeTorInfo overviewInfo, byte[] label, PelbeTorInfo labelInfo,
			string outPath)
		{
			_builders = builders;
			_outPath = outPath;
			_overview = overview;
			_overviewInfo = overviewInfo;
			_label = label;
			_labelInfo = labelInfo;
			Initialize();
		}

		private void Initialize(string overviewPath, string labelPath)
		{
			// The file is decoded through a Field that borrows buffers from _inPool, and only its
			// Image bytes are kept.
			_overview = string.IsNullOrEmpty(overviewPath) ? null : new Field(overviewPath, Point.Empty, 0, TypeCode.Empty, _inPool).Image;
			_label = string.IsNullOrEmpty(labelPath) ? null : new Field(labelPath, Point.Empty, 0, TypeCode.Empty, _inPool).Image;
			Initialize();
		}

		/// <summary>
		/// Directory layout example with 3 builders of 2 levels and a thumbnail: builder 0 gets 0
		/// and 4, builder 1 gets 1 and 5, builder 2 gets 2 and 6, the thumbnail 3, then overview 7
		/// and label 8.
		/// </summary>
		private void Initialize()
		{
			InitializeLowRes();
			ComputeSize();

			const long fourGigs = 4_200_000_000;
			// In libtiff mode strings "8" selects BigTIFF, needed once the estimated size nears
			// the 4 GiB classic TIFF offset limit.
			var flags = EstSize >= fourGigs ? "wh8" : "w";

			// The first level of the first builder decides whether the thumbnail is copied as RGB
			// or composited from channels.
			_isRgb = _builders[0].Infos[0].Photometric == PhotometricType.RGB;
			_tiffFile = Tiff.Open(_outPath, flags);

			var nextImage = 0;
			var infos = new List<Pair<int, TiffInfo>>();
			var hasOverview = true;
			foreach (var pyr in _builders)
			{
				InitializeBuilder(pyr, nextImage++, hasOverview, infos);
				hasOverview = false;
			}

			var lastTiffImage = infos.Select(a => a.First).Max() + 1;
			// When every builder has a single level, directories 0 to count-1 are taken and the
			// thumbnail slot equals the next free index, so it is skipped; with 3 one-level
			// builders this moves lastTiffImage from 3 to 4.
			if (_writeThumbnail && lastTiffImage == PyramidLevelCount)
				lastTiffImage++;

			if (_overview != null)
			{
				_overviewDirIndex = lastTiffImage;
				infos.Add(new Pair<int, TiffInfo>(lastTiffImage++, _overviewLowResInfo));
			}

			if (_label != null)
			{
				_labelDirIndex = lastTiffImage;
				infos.Add(new Pair<int, TiffInfo>(lastTiffImage, _labelLowResInfo));
			}

			if (_writeThumbnail)
			{
				// The thumbnail always sits at index PyramidLevelCount, the gap InitializeBuilder
				// leaves after each builder's first level.
				infos.Add(new Pair<int, TiffInfo>(PyramidLevelCount, GetThumbnailInfo()));
			}

			// Directories are created here in index order; the builders and Finish later fill them
			// by index.
			FixupInfos(infos);
		}

		private void InitializeLowRes()
		{
			if (_overview != null)
			{
				_overviewLowResInfo = _overviewInfo.Clone();
				// Overview downsampling only happens when ResizeOverview is true; the label is
				// always reduced.
				_overviewLowResInfo.DownSampleBy(CalcDownSamp(_overviewLowResInfo, ResizeOverview));
				_overviewLowResInfo.ImageType = ImageType.Overview;
				_overviewLowResInfo.ScanProfile = null;
				Utilities.SetPlaceholders(_overviewLowResInfo);
			}

			if (_label != null)
			{
				_labelLowResInfo = _labelInfo.Clone();
				_labelLowResInfo.DownSampleBy(CalcDownSamp(_labelLowResInfo, true));
				_labelLowResInfo.ImageType = ImageType.Label;
				_labelLowResInfo.ScanProfile = null;
				Utilities.SetPlaceholders(_labelLowResInfo);
			}
		}


		/// <summary>
		/// The estimate counts uncompressed bytes and is used only to choose the TIFF mode in
		/// Initialize.
		/// </summary>
		private void ComputeSize()
		{
			SetSize(0);
			if (_overview != null)
				SetSize(EstSize + _overview.Length);
			if (_label != null)
				SetSize(EstSize + _label.Length);
			foreach (var pyr in _builders)
				foreach (var info in pyr.Infos)
					SetSize(EstSize + (long)info.Width * info.Length * info.SamplesPerPixel * (info.BitsPerSample / 8));

			var thum = _builders[0].ThumbnailInfo;
			SetSize(EstSize + (thum.Width * thum.Length * 3));
		}

		private void InitializeBuilder(IPelbeTorBuilder b, int dirIndex, bool hasOverview, List<Pair<int, TiffInfo>> infos)
		{
			var nextDir = dirIndex;
			// The first step skips one extra index so the thumbnail fits between level 0 and level
			// 1; later levels step by builder count.
			var countIncrement = _writeThumbnail ? _builders.Count + 1 : _builders.Count;

			var dirs = new List<int>();

			for (var i = 0; i < b.LevelCount; i++)
			{
				dirs.Add(nextDir);
				var info = b.Infos[i].Clone();
				// Only the first builder's level 0 keeps its ScanProfile; every other level drops
				// it.
				if (i > 0 || !hasOverview)
					info.ScanProfile = null;
				
				infos.Add(new Pair<int, TiffInfo>(nextDir, info));
				nextDir += countIncrement;
				countIncrement = _builders.Count;
			}

			// Each builder receives the exact directory indexes that were reserved for its levels.
			b.Initialize(_tiffFile, dirs);
		}

		private void FixupInfos(List<Pair<int, TiffInfo>> infos)
		{
			// Indexes must form a gapless range from 0, otherwise pushing directories in sorted
			// order would misplace them.
			if (infos.Max(a => a.First) != infos.Count - 1)
				throw new ArgumentException($"{nameof(infos)}.IfdIndex values are wrong. Got:\r\n{StringUtil.ConcatenateEnglish(infos.Select(a => a.First.ToString()), false)}");
			infos.OrderBy(a => a.First).ToList().ForEach(PushInfoDir);
		}

		public void Start(Action<Tiff> setDirectoryPostAction = null)
		{
			_tiffFile.SetDirectoryPostAction = setDirectoryPostAction;

			// Each builder's Run executes on the thread pool; these are the tasks Finish waits on.
			_hasherTasks = _builders.Select(a => Task.Run(a.Run)).ToList();
			// OnlyOnFaulted continuations run TaskFaulted only for failed builders; for successful
			// ones they end canceled.
			_userTasks = _hasherTasks.Select(CreateTask).ToList();
		}

		private void TaskFaulted(Task task)
		{
			// After PrepareToCancel, failures are not logged or collected.
			if (_canceling) return;
			Log.TraceError("An error occurred in one of the hashing threads.", task.Exception.InnerException);
			// Several builders may fault concurrently, so merging into Errors is serialized.
			lock (this)
			{
				if (Errors == null)
					SetErrors(task.Exception);
				else
					SetErrors(new AggregateException(Errors.InnerExceptions.Concat(task.Exception.InnerExceptions)));
			}
		}

		public void PrepareToCancel()
		{
			_canceling = true;
		}

		public Task Finish(bool cancel = false)
		{
			try
			{
				// A failed builder surfaces here as an AggregateException, rethrown unless
				// canceling.
				Task.WaitAll(_hasherTasks.ToArray());
			}
			catch (AggregateException)
			{
				if (!cancel)
					throw;
			}

			// TIFF tags must be written in order
			if (!cancel)
			{
				if (_writeThumbnail)
					WriteThumbnail();

				if (_overview != null)
					WriteLowResImage(_overview, _overviewInfo, ResizeOverview, _overviewDirIndex);

				if (_label != null)
					WriteLowResImage(_label, _labelInfo, true, _labelDirIndex);
			}

			// Closing the file before hashing or deleting it is required; Cleanup nulls the handle
			// so the later Dispose does not close it twice.
			Cleanup();

			if (cancel)
			{
				File.Delete(_outPath);
				// On cancel the output is deleted and a short no-op task is returned.
				return Task.Run(() => Thread.Sleep(10));
			}

			// Callers get null instead of a task when hashing is omitted.
			return OmitHash ? null : Task.Run(CalculateHash);
		}

		private void Cleanup()
		{
			if (_tiffFile != null)
			{
				lock (_tiffFile)
				{
					_tiffFile.Close();
				}
				_tiffFile = null;
			}
		}

		public void Dispose()
		{
			Cleanup();

			if (_builders != null)
			{
				foreach (var b in _builders)
					b.Dispose();
				_builders = null;
			}

			_inPool = null;
		}

		/// <summary>
		/// Returned action is installed by Start as the directory post action; it touches only
		/// JPEG-compressed directories.
		/// </summary>
		public static Action<Tiff> MakeJPEGPostAction(int quality = 75)
		{
			return tiff =>
			{
				if (tiff.Compression != CompressionType.JPEG)
					return;
				
				tiff.JPEGTablesMode = JPEGTablesModeType.None;
				tiff.JPEGColorMode = JPEGColorModeType.RGB;
				tiff.JPEGQuality = quality;
			};
		}

		/// <summary> Get the information for the thumbnail. </summary>
		/// <returns>The information for the thumbnail. </returns>
		private TiffInfo GetThumbnailInfo()
		{
			// The RGB case returns the builder's instance itself, not a copy.
			if (_isRgb)
				return _builders[0].ThumbnailInfo; // Already RGB

			var info = _builders[0].ThumbnailInfo.Clone();
			info.BitsPerSample = 8;
			info.SampleFormat = SampleFormatType.UINT;
			info.SamplesPerPixel = 3;
			info.Photometric = PhotometricType.RGB;
			// Thumbnail info is converted to 8-bit, 3-sample RGB because BuildThumbnail composites
			// channels into that form.
			Utilities.SetPlaceholders(info); // It won't be tiled

			// Unset TIFFTAGs
			info.EmissionFilter = null;
			info.ExcitationFilter = null;
			info.CameraSettings = null;
			return info;
		}

		// Write thumbnail IFD
		private void WriteThumbnail()
		{
			if (_isRgb)
				CopyThumbnailFromFile();
			else
				BuildThumbnail();
		}

		private void CopyThumbnailFromFile()
		{
			// Copy a thumbnail that is already in RGB format
			_tiffFile.SetDirectory(PyramidLevelCount);

			// Tiles or strips are copied raw, so the thumbnail's compressed data is written
			// without decoding.
			using (var tiff = Tiff.Open(_builders[0].SpecialPaths[_fileIndex].Path, "r"))
			{
				CopyTiffData(tiff, _tiffFile);
				var lowResMins = tiff.GetFieldAsDoubleArray(TiffTag.SMINSAMPLEVALUE);
				_tiffFile.SetField(TiffTag.SMINSAMPLEVALUE, lowResMins);

				var lowResMaxs = tiff.GetFieldAsDoubleArray(TiffTag.SMAXSAMPLEVALUE);
				_tiffFile.SetField(TiffTag.SMAXSAMPLEVALUE, lowResMaxs);
				Utilities.CheckpointAndWriteDirectory(_tiffFile);
			}
		}

		/// <summary> Composites the channel thumbnails together to make an RGB thumbnail. </summary>
		private void BuildThumbnail()
		{
			List<byte[]> bfr = null;
			var inPtr = 0;
			var inFiles = new List<Tiff>();

			var colors = new List<Color>();
			var mins = new List<double[]>();
			var maxs = new List<double[]>();
			var pixelType = typeof(byte);
			try
			{
				// Open each input tiff in order to output its slices separately. 
				foreach (var path in _builders.Select(a => a.SpecialPaths[_fileIndex].Path))
				{
					// Every builder's thumbnail file is opened; the pixel type kept is the last
					// file's.
					var tf = Tiff.Open(path, "r");
					inFiles.Add(tf);
					var nfo = new PelbeTorInfo(tf);
					colors.Add(nfo.Color);
					mins.Add(nfo.SMinSampleValue);
					maxs.Add(nfo.SMaxSampleValue);
					pixelType = nfo.PixelType;
				}

				// Strips are combined index by index, so all inputs must be stripped with matching
				// strip count and rows per strip.
				if (!inFiles.All(a => !a.IsTiled)
					|| inFiles.Select(a => a.NumberOfStrips).Distinct().Count() != 1 || inFiles.Select(a => a.RowsPerStrip).Distinct().Count() != 1)
					throw new InvalidOperationException("Internal error. Thumbnails are tiled or have different strip sizes.");

				var inTiff = inFiles[0];

				var stripSize = inTiff.StripSize;
				bfr = inFiles.Select(_ => new byte[stripSize]).ToList();

				var comp = new CompositorRadiant(colors, mins, maxs, pixelType);

				_tiffFile.SetDirectory(PyramidLevelCount);

				// Loop over page strips, read one strip from each input page, combine then write to the output page
				for (var strip = 0; strip < inTiff.NumberOfStrips; strip++)
				{
					for (var j = 0; j < inFiles.Count; j++)
						inPtr = inFiles[j].ReadEncodedStrip(strip, bfr[j], bfr[j].Length);

					int inCount;
					// Bytes become sample counts by pixel size; a 4096-byte float strip gives 1024
					// samples.
					if (pixelType == typeof(float))
						inCount = inPtr / 4;
					else if (pixelType == typeof(ushort))
						inCount = inPtr / 2;
					else if (pixelType == typeof(short))
						inCount = inPtr / 2;
					else if (pixelType == typeof(byte))
						inCount = inPtr;
					else
						throw new InvalidDataException($"The type {pixelType.Name} wasn't expected.");

					var sOut = comp.Compose(bfr, inCount);
					_tiffFile.WriteEncodedStrip(strip, sOut, sOut.Length);
				}

				// The sample range tags come from the compositor's output, not the inputs.
				_tiffFile.SetField(TiffTag.SMINSAMPLEVALUE, comp.ResultMins);
				_tiffFile.SetField(TiffTag.SMAXSAMPLEVALUE, comp.ResultMaxs);
				Utilities.CheckpointAndWriteDirectory(_tiffFile);
			}
			finally
			{
				foreach (var tif in inFiles)
					tif.Dispose();
			}
		}

		/// <summary>
		/// Receives the full-resolution info and recomputes the same scale InitializeLowRes used,
		/// so the written size matches the pushed directory.
		/// </summary>
		private void WriteLowResImage(byte[] lowRes, PelbeTorInfo lowResInfo, bool lowResResize, int dirIndex)
		{
			if (lowRes == null || lowResInfo == null) return;
			var bounds = new Rectangle(0, 0, lowResInfo.Width, lowResInfo.Length);
			var typeCode = Utilities.GetTypeCode(lowResInfo);
			var bytesPerSample = MathExtensions.RoundUp(lowResInfo.BitsPerSample, 8) / 8;
			var data = new Field(lowRes, bounds, bounds, lowResInfo.SamplesPerPixel, bytesPerSample, typeCode, _inPool);
			lowResInfo = lowResInfo.Clone();
			var scale = CalcDownSamp(lowResInfo, lowResResize);
			// Rows flow from the field through the resampler and the strip writer into the min/max
			// accumulator; Sink pulls them through and triggers every write.
			IEnumerable<FieldRow> source = new RowSourceFromFields(new List<Field> {data}, Point.Empty, 1);
			if (scale > 1)
			{
				lowResInfo.DownSampleBy(scale);
				source = new TileRowSource(source, new Size(lowResInfo.Width, PelbeTorBuilderBase<TileRowMinMax, FieldRowSource>.ROWS_PER_STRIP), scale);
			}
			else
				source = new TileRowSource(source, new Size(lowResInfo.Width, PelbeTorBuilderBase<TileRowMinMax, FieldRowSource>.ROWS_PER_STRIP), 1);

			source = new StripWriter(source, _tiffFile, dirIndex);
			var hasher = new TileRowMinMax(source, lowResInfo.PixelType);
			hasher.Sink();

			var mins = hasher.MinVals;
			var maxs = hasher.MaxVals;

			// The directory is reselected before tagging because the strip writer addressed it by
			// index.
			_tiffFile.SetDirectory(dirIndex);
			_tiffFile.SetField(TiffTag.SMINSAMPLEVALUE, mins);
			_tiffFile.SetField(TiffTag.SMAXSAMPLEVALUE, maxs);

			Utilities.CheckpointAndWriteDirectory(_tiffFile);
		}

		private int CalcDownSamp(TiffInfo info, bool lowResResize)
		{
			const int thumbMax = 500;
			var maxResDim = Math.Max(info.Width, info.Length);
			// Integer division means no reduction until the larger side reaches 1000; a 2000x1200
			// image gets 4 and becomes 500x300.
			return !lowResResize ? 1 : Math.Max(maxResDim / thumbMax, 1);
		}

		private static void CopyTiffData(Tiff tif, Tiff tiff)
		{
			if (tif.IsTiled)
				CopyTiles(tif, tiff);
			else
				CopyStrips(tif, tiff);
		}

		private static void CopyTiles(Tiff src, Tiff dest)
		{
			// Buffer is twice the decoded tile size to hold the raw data read.
			var buf = new byte[src.TileSize * 2];
			for (var i = 0; i < src.NumberOfTiles; i++)
			{
				var count = src.ReadRawTile(i, buf, buf.Length);
				dest.WriteRawTile(i, buf, count);
			}
		}

		private static void CopyStrips(Tiff src, Tiff dest)
		{
			var count = src.NumberOfStrips;
			var buf = new byte[src.StripSize * 2];
			for (var i = 0; i < count; i++)
			{
				var bytesRead = src.ReadRawStrip(i, buf, buf.Length);
				dest.WriteRawStrip(i, buf, bytesRead);
			}
		}

		private void PushInfoDir(Pair<int, TiffInfo> a)
		{
			// Called once per directory in ascending index order from FixupInfos.
			Utilities.PushAndCheckpoint(a.Second, _tiffFile);
		}

		private Task CreateTask(Task hasher)
		{
			return hasher.ContinueWith(TaskFaulted, TaskContinuationOptions.OnlyOnFaulted);
		}

		private void CalculateHash()
		{
			// Runs on the closed output file, after Cleanup in Finish.
			PelbeTorHash.AddHash(_outPath);
		}
	}
}
