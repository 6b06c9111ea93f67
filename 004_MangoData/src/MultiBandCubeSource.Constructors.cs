namespace Mango.Data
{
	public partial class MultiBandCubeSource
	{
		/// <summary>For the serializer.</summary>
		protected MultiBandCubeSource() { }

		/// <summary>A source for the (possibly multi-band) image file at filepath.</summary>
		public MultiBandCubeSource(string filepath, ImageLoadSettings settings) : base(filepath, settings) { }

		/// <summary>A source like cubeSource, for another file.</summary>
		public MultiBandCubeSource(string filepath, ICubeSource cubeSource) : base(filepath, cubeSource) { }
	}
}
