using Mango.Data;

namespace Scanner.Data
{
	public static partial class ImageProcessingUtils
	{
		/// <summary>
		/// A copy of a ushort cube with the dark offset (OffsetForShading of its info) taken off
		/// every sample, floored at zero. The info is shared with the input.
		/// </summary>
		public static ICube DarkCorrect(ICube cube)
		{
			var data = (ushort[,,])cube.Data;
			return new Cube(DarkCorrect(data, cube.Info.OffsetForShading()), cube.Info);
		}

		/// <summary>
		/// A copy of a ushort color image with the dark offset of its info taken off every sample,
		/// floored at zero. The info is shared with the input.
		/// </summary>
		public static ColorImage<ushort> DarkCorrect(ColorImage<ushort> image)
		{
			return new ColorImage<ushort> { Image = DarkCorrect(image.Image, image.Info.OffsetForShading()), Info = image.Info };
		}

		private static ushort[,,] DarkCorrect(ushort[,,] data, double offset)
		{
			var result = new ushort[data.GetLength(0), data.GetLength(1), data.GetLength(2)];
			for (int r = 0; r < data.GetLength(0); r++)
				for (int c = 0; c < data.GetLength(1); c++)
					for (int l = 0; l < data.GetLength(2); l++)
						result[r, c, l] = data[r, c, l] > offset ? (ushort)(data[r, c, l] - offset) : (ushort)0;
			return result;
		}
	}
}
