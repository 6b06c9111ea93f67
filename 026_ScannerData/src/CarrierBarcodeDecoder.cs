/*
 * Reads a Code 39 barcode from a grayscale 2D image. It tries several processed versions of the
 * image in turn and returns the text from the first one that decodes. If none decode, it returns
 * an empty string. The single reader uses TryHarder and AutoRotate and is reused for every
 * version.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Cyvirel.ImageMath;
using FenteRia;

using PelbeTor;

using ZXing;
using ZXing.Common;

namespace Scanner.Data
{
	public static class CarrierBarcodeDecoder
	{
		/// <summary>
		/// https://github.com/zxing/zxing
		/// https://github.com/zxing/zxing/wiki/Getting-Started-Developing#under-the-hood
		/// http://www.nuget.org/packages?q=zxing
		/// https://www.nuget.org/packages/ZXing.Net/0.16.7
		/// </summary>
		public static string Decode(byte[,] img)
		{
			Result result = null;
			byte[] bytes;
			string barcode = string.Empty;
			BarcodeReader br = new BarcodeReader { Options = new DecodingOptions { TryHarder = true, PossibleFormats = new List<BarcodeFormat> { BarcodeFormat.CODE_39 } }, AutoRotate = true };

			foreach (var image in MakeVersions(img))
			{
				// Dimension 0 is rows, so a 200x600 array is read as width 600, height 200 and
				// copied row by row into 120000 bytes.
				int width = image.GetLength(1);
				int height = image.GetLength(0);

				bytes = new byte[height * width];
				Buffer.BlockCopy(image, 0, bytes, 0, bytes.Count());

				// First try
				result = br.Decode(bytes, width, height, RGBLuminanceSource.BitmapFormat.Unknown);
				if (result != null)
				{
					barcode = result.Text;
					break;
				}
			}

			return barcode;
		}
		/// <summary>
		/// Builds the versions in the order they are tried: the original, a Gaussian-smoothed copy,
		/// the image minus its thresholded background, and a contrast-stretched copy of that
		/// difference.
		/// </summary>
		static List<byte[,]> MakeVersions(byte[,] img)
		{
			List<byte[,]> versions = new List<byte[,]>() { img,
				DataExtensionHelper.ApplyGaussianFilter(img, 1f, 3)};
			byte[,] background = null;

			Segmentation.Threshold(ref background, img, (byte)100);


			byte[,] difference = null;
			Combine.Subtract(ref difference, img, background, 0, 255);
			versions.Add(difference);

			byte[,] improved = null;
			byte[] limits = null;
			// Limits come from the population of the difference image between the 0 and 0.99
			// fractions. Stretch then maps that input range onto its output range.
			Inspect.PopulationLimits(ref limits, difference, 0f, 0.99f);
			Transform.Stretch(ref improved, difference, 0, (byte)100, limits[0], limits[1], false);

			DataExtensionHelper.ApplyGaussianFilter(improved, 1f, 3);
			versions.Add(improved);

			return versions;
		}
	}
}
