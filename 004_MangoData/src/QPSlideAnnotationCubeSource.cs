using FenteRia;
using Mango.Serialization;
using PelbeTor;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;

namespace Mango.Data
{
	[MangoSerialization(SerializeAs = "QPSlideAnnotationCubeSource")]
	public partial class QPSlideAnnotationCubeSource : SlideCubeSource
	{
		protected string m_slidePath;
		protected Pair<AnnotationBase,int> m_annotationInfo;
		protected Guid m_annotationID;
		private Guid m_slideId;

		public QPSlideAnnotationCubeSource(string source, ImageLoadSettings settings)
		{
			m_source = source;
			Settings = settings;

			// The source string is "slidePath|annotationGuid"; a malformed one throws here, so a
			// bad source fails at construction rather than on first use.
			Pair<string, Guid> parsed = ParseSource(source);
			m_slidePath = parsed.First;
			m_annotationID = parsed.Second;
		}

		public override AbstractSpectralLibrary SpectralLibrary	{ get { return null; } }

		public string StudyFolder
		{
			get { return ImageFileStats.GetStudyFolder(m_slidePath); }
			set
            {
				// Ensure that m_slidePath is under value. Remap it if not.
				m_slidePath = ImageFileStats.RemapToStudyFolder(ImageFileStats.PathRelativeToStudy(m_slidePath), value);
				// Keeps m_source in step with the remapped path, since the annotation lookup and
				// serialization read m_source, not m_slidePath.
				m_source = AssempleSource(m_slidePath, m_annotationID);
			}
		}

		/// <summary>
		/// Opens the slide file only on first call; Guid.Empty marks "not yet read", so a slide
		/// whose identifier really is empty is reread on every call.
		/// </summary>
		private Guid CacheSlideID()
        {
			if(m_slideId == Guid.Empty)
            {
				using PelbeTorReader reader = new PelbeTorReader(m_slidePath, 0);
				m_slideId = reader.SlideInfo.FrameInfo[0].Identifier;
			}
			return m_slideId;
		}

		private string SampleName()
        {
			AnnotationBase anno = m_annotationInfo.First;
			return MakeSampleName(Path.GetFileNameWithoutExtension(m_slidePath), anno);
		}

		/// <summary>
		/// Converts a binning factor to a count of halvings, rounding down: factor 8 gives 3,
		/// factor 6 gives 2, factor 1 or any non-binning sample type gives 0.
		/// </summary>
		private int BinningHints()
        {
			int shrinkHint = 0;
			if(ResampleFactor.SampleType == FenteRia.SampleType.Binning)
            {
				int resampleFactor = ResampleFactor.Factor;
				while(resampleFactor > 1)
                {
					resampleFactor /= 2;
					shrinkHint++;
                }
			}
			return shrinkHint;
        }

		/// <summary>
		/// Gets the unbinned pixel count of the annotation region, with the width
		/// rounded down to a multiple of 4.
		/// </summary>
		/// <returns>The unbinned size</returns>
		public static int GetUnbinnedSize(string source, string annotationsFolderOverride)
		{
			var annoInfo = GetAnnotationInfo(source, annotationsFolderOverride);
			AnnotationBase anno = annoInfo.First;
			// Bounds are in resolution units, so dividing by the resolution gives unbinned pixels.
			Size unbinnedRoiSize = (anno.Bounds.Size / anno.Resolution).ToSize;
			// Integer division truncates the width to a multiple of 4 before multiplying: a 1023 x
			// 500 region gives 1020 * 500 = 510000.
			return unbinnedRoiSize.Width / 4 * 4 * unbinnedRoiSize.Height;
		}

		/// <summary>
		/// Gets information on the annotation corresponding to the source, including the whole Annotation object
		/// and its index in the Annotations collection. The index isn't ... ideal, but currently there's no
		/// GUID lookup mechanism.
		/// </summary>
		protected static Pair<AnnotationBase, int> GetAnnotationInfo(string source, string annotationsFolderOverride)
		{
			Pair<string, Guid> parsed = ParseSource(source);
			string slidePath = parsed.First;
			Guid targetGuid = parsed.Second;

			string annoPath = AnnotationUtils.AnnotationsPath(slidePath);
			// The override keeps the annotation file's own name and only replaces the folder it is
			// looked up in.
			if(!string.IsNullOrEmpty(annotationsFolderOverride))
				annoPath = Path.Combine(annotationsFolderOverride, Path.GetFileName(annoPath));

			Guid id = GetSlideID(slidePath);
			List<AnnotationBase> all_annotations = AnnotationUtils.FromFileNoLock(annoPath, id).Visit().ToList();
			// Matches by ID; if several annotations shared an ID the first in visit order wins,
			// and the index below is that entry's position in the visited list.
			AnnotationBase anno = all_annotations.FirstOrDefault(a => a.ID == targetGuid);
			if (anno == null)
				throw new DigitalSlideSupportException(
					string.Format("Annotation file exists for {0} but contains an ID ({1}) with no corresponding annotation.", slidePath, targetGuid));
			int idx = all_annotations.IndexOf(anno);
			return new Pair<AnnotationBase, int>(anno, idx);
		}

		/// <summary>
		/// Gets the slide ID of the specifed slide.
		/// </summary>
		public static Guid GetSlideID(string slidePath)
        {
			Guid id = default(Guid);
			using (PelbeTorReader reader = new PelbeTorReader(slidePath, 0))
				id = reader.SlideInfo.FrameInfo[0].Identifier;
			return id;
		}

		/// <summary>
		/// The GUID must be the last of exactly two fields, so a path containing '|' is rejected.
		/// </summary>
		private static Pair<string,Guid> ParseSource(string source)
        {
			if (string.IsNullOrWhiteSpace(source))
				throw new ArgumentException("src cannot be null or empty");

			// splits path to slide file + GUID for the specific annotation within that slide file.
			var src_parts = source.Split(new[] { '|' });
			if (src_parts.Length != 2 || !Guid.TryParse(src_parts[1], out var target_guid))
				throw new ArgumentException("Expected 2 fields delimited by a | character.");

			return new Pair<string, Guid>(src_parts[0], target_guid);
		}

		public static string MakeSampleName(string scanFileTitle, AnnotationBase anno)
		{
			// The centre is rounded to an integer point, so two annotations whose centres round
			// alike get the same name unless the TMA sector and name differ.
			Point pt = anno.Bounds.Center.ToPoint;
			if (anno is TMACoreAnnotation)
			{
				var tma = anno as TMACoreAnnotation;
				return string.Format("{0}_{1}_{2}_{3},{4}", scanFileTitle, tma.Sector, tma.Name, pt.X, pt.Y);
			}
			else return string.Format("{0}_{1},{2}", scanFileTitle, pt.X, pt.Y);
		}

		private static string AssempleSource(string slidePath, Guid annotationId)
        {
			return slidePath + "|" + annotationId.ToString();
		}

		/// <summary>
		/// The region read starts at the annotation's location and takes its size from RawCubeInfo,
		/// so the cube info must be built with the same binning hint.
		/// </summary>
		protected override ICube ConstructRawCube()
		{
			ICube cube = new Cube(
				CubeReader.ReadRegion(
					m_slidePath,
					BinningHints(),							// BinningHint
					Annotation.Bounds.Location,				// Bounds
					RawCubeInfo.ImageSize), 
				RawCubeInfo);
			return cube;
		}

		/// <summary>
		/// Gets the cube information for the region of interest associated with this cube source.
		/// </summary>
		protected override ICubeInfo ConstructRawCubeInfo()
		{
			using PelbeTorReader slideFile = new PelbeTorReader(m_slidePath, 0);
			// The slide reader is held open only while the cube info is built and is disposed on
			// return.
			return CubeReader.CreateCubeInfo(
					m_slidePath,
					slideFile.SlideInfo,
					BinningHints(),										// Binnings
					Annotation.Bounds,									// RoiBounds
					SampleName(),										// Sample name
					4													// expecting 4 frames
				);
		}

		/// <summary>
		/// Creates a copy of this QPSlide with an altered filename
		/// </summary>
		/// <param name="source">the source of the copy to create</param>
		/// <param name="cubeSource">any cube source that should have properties copied to the new instance</param>
		/// <returns>The new QPSlideAnnotationCubeSource instance</returns>
		public override ICubeSource CloneWithNewFilename(string source, ICubeSource cubeSource)
		{
			// Only the settings are copied from cubeSource; cached annotation data and slide ID
			// are recomputed for the new source.
			return new QPSlideAnnotationCubeSource(source, cubeSource.Settings);
		}

		/// <summary>
		/// Deserialization method
		/// </summary>
		/// <param name="ser">serializer object</param>
		public override void Deserialize(Serializer ser)
		{
			base.Deserialize(ser);

			// The path and annotation ID are not serialized separately; they are rebuilt from the
			// restored m_source.
			Pair<string, Guid> parsed = ParseSource(m_source);
			m_slidePath = parsed.First;
			m_annotationID = parsed.Second;
		}

		public AnnotationBase Annotation
        {
			get { return AnnotationInfo.First; }
        }

		public int AnnotationIndex
        {
			get { return AnnotationInfo.Second; }
        }

		/// <summary>
		/// Loaded lazily on first access and cached; a null First means "not yet loaded". The
		/// lookup always uses the default annotations folder.
		/// </summary>
		protected virtual Pair<AnnotationBase, int> AnnotationInfo
        {
			get
            {
				if (m_annotationInfo.First == null)
					m_annotationInfo = GetAnnotationInfo(m_source, null);
				return m_annotationInfo;
			}
        }
	}
}
