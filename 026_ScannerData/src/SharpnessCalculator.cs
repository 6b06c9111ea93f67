/*
 * Scores image sharpness as an integer. Pixel variance is divided by the mean signal above
 * BackgroundSignalLevel, passed through log(1 + x) and multiplied by DisplayScaleFactor, which
 * defaults to 50. The RGB overload reduces the image to one byte plane and then reuses the byte
 * overload.
 */
using System;
using Cyvirel.ImageMath;
using FenteRia;

namespace Scanner.Data
{
	public class SharpnessCalculator
	{
		public double DisplayScaleFactor
		{
			get
			{
				return this.m_DisplayScaleFactor;
			}
			set
			{
				this.m_DisplayScaleFactor = value;
			}
		}

		public double BackgroundSignalLevel
		{
			get
			{
				return this.m_BackgroundSignalLevel;
			}
			set
			{
				this.m_BackgroundSignalLevel = value;
			}
		}

		public SharpnessCalculator()
		{
			this.DisplayScaleFactor = 50.0;
			this.BackgroundSignalLevel = 0.0;
		}

		public int Calculate(ushort[,] image)
		{
			double variance = Inspect.Variance(image);
			double meanSignal = Inspect.PixelSum(image) / DrawingUtil.Area(ArrayUtil.Size(image));
			return this.ScaleValue(variance, meanSignal);
		}

		public int Calculate(byte[,] image)
		{
			double variance = Inspect.Variance(image);
			double meanSignal = Inspect.PixelSum(image) / DrawingUtil.Area(ArrayUtil.Size(image));
			return this.ScaleValue(variance, meanSignal);
		}

		public int Calculate(byte[,,] rgbImage)
		{
			byte[,] image = DataExtensionHelper.PixelwiseDarkestPlane(rgbImage);
			return this.Calculate(image);
		}

		private int ScaleValue(double rawSharpness, double meanSignal)
		{
			// The signal is floored at 10. With variance 900, mean 100 and background 0, log(1 +
			// 9) is about 2.303 and the score is 115.
			double signal = Math.Max(10.0, Math.Abs(meanSignal - this.BackgroundSignalLevel));
			double logSharpness = Math.Log(1.0 + rawSharpness / signal);
			// The cast truncates toward zero.
			return (int)(this.DisplayScaleFactor * logSharpness);
		}

		private double m_DisplayScaleFactor;

		private double m_BackgroundSignalLevel;
	}
}
