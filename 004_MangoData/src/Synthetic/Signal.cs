/*
 * Holds a response sampled at unit wavelength steps, trimmed on load to the span from its first to
 * its last positive value, and combines responses pointwise by wavelength. The internal
 * constructor validates and trims its input, while the private one allocates a zeroed span that
 * the operators fill through the indexer.
 */
using FenteRia;
using System;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;

namespace Mango.Data.Synthetic
{
	public class Signal
	{
		public int StartWl { get; private set; }
		/// <summary>
		/// Example: StartWl 401 with 3 values gives EndWl 403; an empty Response gives StartWl - 1.
		/// </summary>
		public int EndWl => StartWl + Response.Length - 1;
		public double[] Response { get; private set; }

		internal Signal(int[] wls, double[] response)
		{
			for (int i = 0; i < wls.Length - 1; i++)
			{
				if ((wls[i + 1] - wls[i]) != 1)
				{
					throw new ArgumentException("wls is not consecutive");
				}
			}
			if (wls.Length != response.Length)
			{
				throw new ArgumentException("lengths of wls does not match response.");
			}

			var firstPositiveResponseIndex =
				ArrayUtil.FindIndex(response, r => r > 0);

			StartWl = wls[firstPositiveResponseIndex];

			var lastPositiveResponseIndex =
				Enumerable.Range(0, response.Length)
						  .Last(i => response[i] > 0);

			// Example: wls 400 to 404 with [0, 0.2, 0, 0.5, 0] give first and last positive
			// indices 1 and 3, so StartWl is 401 and Response is [0.2, 0, 0.5]; zeros inside the
			// span are kept.
			Response = ArrayUtil.SubArray(response, firstPositiveResponseIndex, lastPositiveResponseIndex - firstPositiveResponseIndex + 1);
		}

		private Signal(int startWl, int endWl)
		{
			StartWl = startWl;

			Response = endWl >= startWl ? new double[endWl - startWl + 1] : new double[0];
		}

		public double this[int wl]
		{
			// Offsets by StartWl, so a wavelength outside StartWl..EndWl throws
			// IndexOutOfRangeException.
			get => Response[wl - StartWl];
			set => Response[wl - StartWl] = value;
		}

		public void Normalize()
		{
			var rmax = Response.Max();

            ArrayUtil.Transform<double>(Response, r => r / rmax);
		}

		public static
			Signal
		operator *(Signal lhs, Signal rhs)
		{
			// Only the overlapping wavelength range is kept, so disjoint signals give an empty
			// result.
			var startWl = Math.Max(lhs.StartWl, rhs.StartWl);
			var endWl = Math.Min(lhs.EndWl, rhs.EndWl);

			var newSignal = new Signal(startWl, endWl);

			for (var wl = startWl; wl <= endWl; wl++)
			{
				newSignal[wl] = lhs[wl] * rhs[wl];
			}

			return newSignal;
		}

		public static
			Signal
		operator *(double lhs, Signal rhs)
		{
			var newSignal = new Signal(rhs.StartWl, rhs.EndWl);

			for (var wl = rhs.StartWl; wl <= rhs.EndWl; wl++)
			{
				newSignal[wl] = lhs * rhs[wl];
			}

			return newSignal;
		}

		public static
			Signal
		operator -(double lhs, Signal rhs)
		{
			// Scalar results keep rhs's span and are not re-trimmed, so they can start or end with
			// non-positive values.
			var newSignal = new Signal(rhs.StartWl, rhs.EndWl);

			for (var wl = rhs.StartWl; wl <= rhs.EndWl; wl++)
			{
				newSignal[wl] = lhs - rhs[wl];
			}

			return newSignal;
		}
	}
}
