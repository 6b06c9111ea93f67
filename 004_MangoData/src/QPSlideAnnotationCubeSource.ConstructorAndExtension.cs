namespace Mango.Data
{
	public partial class QPSlideAnnotationCubeSource
	{
		/// <summary>For the serializer.</summary>
		protected QPSlideAnnotationCubeSource() { }

		/// <summary>Extension (with its dot) of the whole-slide files whose annotations this source reads.</summary>
		public const string ExtensionWithDot = ".qptiff";
	}
}
