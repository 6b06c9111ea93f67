using Cyvirel.ImageMath;
using FenteRia;
using Mango.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mango.Data
{
	public static class StainExtensions
	{
		//------METHODS FOR DATA MANIPULATION------//
		
		public static void MakeSpectralSegmentsForUnmix(this SpectralSegment[] originalSegments, List<SpectralSegmentBasis> cubeSegments, out int[] newIndicesArray, out List<SpectralSegment> newSegments)
		{
			// Map the global pixel indices to the individual segments in the Stain. This will allow us to pull individual 
			// pixel values from the Stain in constant time later.
			List<int[]> indices = new List<int[]>(originalSegments.Length);
			// Global indices run across the segments back to back: segments with 3 and 4 states
			// get 0..2 and 3..6.
			for (int i = 0, counter = 0; i < originalSegments.Length; i++)
			{
				int count = originalSegments[i].Signal.Count();
				int[] globalIndices = Enumerable.Range(counter, count).ToArray();
				indices.Add(globalIndices);
				counter += count;
			}
			
			// In case the Stain has been shuffled/permuted, we need some mapping between acquisition (cube) state indices and
			// Stain state indices. This will be used to permute the pixel indices to match the cube.
			List<int[]> stainIndices = new List<int[]>();
			newSegments = new List<SpectralSegment>();

			// Segments are matched by name and band only if every one on both sides is well
			// formed; otherwise they are paired by position.
			if (originalSegments.WellFormed() && cubeSegments.WellFormed())
			{
				foreach (SpectralSegmentBasis cubeSegment in cubeSegments)
				{
					// When no stain segment matches, the index is -1 and the indexing below
					// throws, so every cube segment must exist in the stain.
					int correspondingSegmentIndex = originalSegments.FindIndex(a => a.SegmentsMatch(cubeSegment));

					SpectralSegment newSegment;
					bool[] keep;
					MakeSegment(originalSegments[correspondingSegmentIndex], cubeSegment, out newSegment, out keep);
					newSegments.Add(newSegment);

					// store the indices of the states that we want to keep
					// indices[i] is the array of all relevant global indices corresponding to SpectralSegment[i]
					int[] fittedIndices = indices[correspondingSegmentIndex].Extract(keep);
					stainIndices.Add(fittedIndices);
				}
			}
			else // The segments are not well formed, so they are matched by position.
			{
				// Pairing by position needs the stain to have at least as many segments as the
				// cube.
				for (int i = 0; i < cubeSegments.Count; i++)
				{
					SpectralSegment newSegment;
					bool[] keep;
					MakeSegment(originalSegments[i], cubeSegments[i], out newSegment, out keep);
					newSegments.Add(newSegment);

					// store the indices of the states that we want to keep
					// indices[i] is the array of all relevant global indices corresponding to SpectralSegment[i]
					int[] fittedIndices = indices[i].Extract(keep);
					stainIndices.Add(fittedIndices);
				}
			}

			// Flattened in cube order, this becomes the pixel index map handed to
			// MakeConversionTableForUnmix.
			newIndicesArray = stainIndices.SelectMany(a => a).ToArray();

			// Creates a new spectral segment that contains only those states that were acquired
			void MakeSegment(SpectralSegment fullBand, SpectralSegmentBasis acquiredBand, out SpectralSegment newBand, out bool[] keep)
			{
				float[] fullWavelengths = fullBand.Wavelengths;
				float[] acquiredWavelengths = acquiredBand.Wavelengths;
				
				// Remove all the states that were not acquired
				keep = fullWavelengths.Select(a => acquiredWavelengths.Contains(a)).ToArray();

				// Wavelength, exposure and signal are filtered with one mask, so they stay aligned
				// entry for entry.
				newBand = SpectralHelpers.SpectralSegmentFromPartialInformation(fullWavelengths.Extract(keep), fullBand.Exposure.Extract(keep), fullBand.Signal.Extract(keep));
			}
		}

		public static UnitConversionTable MakeConversionTableForUnmix(this UnitConversionTable table, int[] indices)
		{
			// indices[i] is the index of the unit conversion scale factor that corresponds to indices[i] of the pixel data used for unmixing
			// For example, we may have a one-to-one mapping (length(indices) == length(conversion.ScaleFactors)) or a shuffled mapping,
			// but we will never have length(indices) < length(conversion.ScaleFactors).
			
			UnitConversionTable conversionForUnmix = new UnitConversionTable();
			// A single buffer is passed to every unit's scale info; each unit pass writes over the
			// same array.
			double[] scales = new double[indices.Length];
			foreach (EPixelUnitType unit in Enum.GetValues(typeof(EPixelUnitType)))
			{
				if (table.ContainsKey(unit))
				{
					ILinearScaleInfo<double> conversion = table.ConversionToUnits(unit);

					for (int i = 0; i < indices.Length; i++)
					{
						// Each index must be below the length of that unit's scale factors, or the
						// lookup throws.
						scales[i] = conversion.ScaleFactors[indices[i]];
					}

					conversionForUnmix[unit] = new SerializableLinearScaleInfo<double>(conversion.Offset, scales);
				}
			}
			return conversionForUnmix;
		}
		
		//------METHODS FOR RULE COMPATIBILITY AND TYPE CONVERSION------//

		public static bool IsSupersetOf<T, U>(this List<T> super, List<U> sub) where T : SpectralSegmentRules where U : SpectralSegmentRules
		{
			return super.IsSupersetOf(sub, out _);
		}

		public static bool IsSupersetOf<T, U>(this List<T> super, List<U> sub, out string whyNot) where T : SpectralSegmentRules where U : SpectralSegmentRules
		{
			whyNot = string.Empty;

			if (super.WellFormed() && sub.WellFormed())
			{
				foreach (U subsetEntry in sub)
				{
					// Name and band matching decides which segment covers which; the order of the
					// segments does not matter in this branch.
					T correspondingEntry = super.FirstOrDefault(a => a.SegmentsMatch(subsetEntry));
					if (correspondingEntry == null)
					{
						whyNot = $"No matching segment found: {subsetEntry.PublicName}/{subsetEntry.FilterPair}";
						return false;
					}

					// Every wavelength of the sub segment must appear in the matching super
					// segment, so the super may hold extra states.
					if (!correspondingEntry.Wavelengths.IsSupersetOf(subsetEntry.Wavelengths))
					{
						whyNot = $"Insufficient wavelength coverage: {correspondingEntry.PublicName}";
						return false;
					}
				}
				return true;
			}
			else if (super.Count == sub.Count && Enumerable.Range(0, super.Count).All(a => super[a].Wavelengths.IsSupersetOf(sub[a].Wavelengths)))
			{
				return true;
			}
			
			// Last resort: the flat wavelength lists must be identical, including order.
			bool result = super.Wavelengths().SequenceEqual(sub.Wavelengths());
			if (!result)
				whyNot = "Incompatible stain; wavelengths differed";
			return result;
		}

		/// <summary>
		/// Determines whether rules are compatible.<para/>
		/// Uses the same compatibility rules as IsSupersetOf(), but the lists must be of equal length.<para/>
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <typeparam name="U"></typeparam>
		/// <param name="thisRules"></param>
		/// <param name="rules"></param>
		/// <returns></returns>
		public static bool IsCompatibleWith<T, U>(this IEnumerable<T> thisRules, IEnumerable<U> rules) where T : SpectralSegmentRules where U : SpectralSegmentRules
		{
			return thisRules.IsCompatibleWith(rules, out _);
		}
		
		/// <summary>
		/// Determines whether rules are compatible.<para/>
		/// Uses the same compatibility rules as IsSupersetOf(), but the lists must be of equal length.<para/>
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <typeparam name="U"></typeparam>
		/// <param name="thisRules"></param>
		/// <param name="rules"></param>
		/// <param name="whyNot"></param>
		/// <returns></returns>
		public static bool IsCompatibleWith<T, U>(this IEnumerable<T> thisRules, IEnumerable<U> rules, out string whyNot) where T : SpectralSegmentRules where U : SpectralSegmentRules
		{
			whyNot = string.Empty;

			if (thisRules.WellFormed() && rules.WellFormed())
			{
				// Unlike IsSupersetOf, well formed lists must also have the same number of
				// segments.
				if (thisRules.Count() != rules.Count())
				{
					whyNot = "Incompatible stain; lengths differed";
					return false;
				}

				foreach (U inputRule in rules)
				{
					T thisRule = thisRules.FirstOrDefault(a => a.SegmentsMatch(inputRule));
					if (thisRule == null)
					{
						whyNot = $"No matching segment found: {inputRule.PublicName}/{inputRule.FilterPair}";
						return false;
					}

					// Here the wavelengths must match exactly and in order, not just be covered.
					if (!thisRule.Wavelengths.SequenceEqual(inputRule.Wavelengths))
					{
						whyNot = $"Segment wavelengths mismatched: {thisRule.PublicName}";
						return false;
					}
				}
				return true;
			}

			// Both sides yield null when they have no wavelengths, and SequenceEqual throws on
			// null.
			bool result = thisRules.Wavelengths().SequenceEqual(rules.Wavelengths());
			if (!result)
				whyNot = "Incompatible stain; wavelengths differed";
			return result;
		}
		
		//------OTHER------//
		
		static bool SegmentsMatch(this SpectralSegmentRules a, SpectralSegmentRules b)
		{
			// Both the public name and the excited band ID strings must agree for two segments to
			// count as the same band.
			return NameHelpers.NamesMatch(a.PublicName, b.PublicName) && a.ExcitedBandIDStringsMatch(b);
		}

		public static bool ElementsWellFormed(this AbstractSpectralLibrary lib)
		{
			return lib.Elements.All(a => a.Stain.SpectralBases.WellFormed());
		}

		public static bool WellFormed<T>(this IEnumerable<T> segments) where T : SpectralSegmentRules
		{
			return segments.All(a => a.WellFormed());
		}

		public static float[] Signal(this IEnumerable<SpectralSegment> spectralBands)
		{
			// Null rather than empty, so callers must check for null.
			if (spectralBands == null || spectralBands.Count() == 0)
				return null;

			List<float> signal = new List<float>();
			foreach (SpectralSegment spectralBand in spectralBands)
			{
				signal.AddRange(spectralBand.Signal);
			}

			return signal.ToArray();
		}

		public static float[] Wavelengths<T>(this IEnumerable<T> segments) where T : SpectralSegmentRules
		{
			if (segments == null || segments.Count() == 0)
				return null;

			List<float> wavelengths = new List<float>();
			foreach (T segment in segments)
			{
				if (segment.Wavelengths == null)
					continue;
				wavelengths.AddRange(segment.Wavelengths);
			}


			// Segments with null wavelengths are skipped; an all-null list gives null, not an
			// empty array.
			return (wavelengths.Count > 0) ? wavelengths.ToArray() : null;
		}

		public static IEnumerable<float[]> WavelengthGroups<T>(this IEnumerable<T> segments) where T : SpectralSegmentRules
		{
			if (segments == null || segments.Count() == 0)
				return null;

			// Lazy: the wavelength arrays are read only when enumerated.
			return segments.Select(a => a.Wavelengths);
		}

		public static float[] ExposureTimes<T>(this IEnumerable<T> segments) where T : SpectralSegmentBasis
		{
			if (segments == null || segments.Count() == 0)
				return null;

			List<float> exposures = new List<float>();
			foreach (T segment in segments)
			{
				if (segment.Exposure == null)
					continue;
				exposures.AddRange(segment.Exposure);
			}


			// Segments with no exposure are skipped, so the result can be shorter than the state
			// count and need not line up with Wavelengths.
			return (exposures.Count > 0) ? exposures.ToArray() : null;
		}

		public static IEnumerable<float[]> ExposureTimeGroups<T>(this IEnumerable<T> segments) where T : SpectralSegmentBasis
		{
			if (segments == null || segments.Count() == 0)
				return null;

			return segments.Select(a => a.Exposure);
		}

		public static int StatesPreceding<T, X>(this IEnumerable<T> segmentList, X targetSegment) where T : SpectralSegmentRules where X : SpectralSegmentRules
		{
			T segment;
			int totalStates = 0;
			foreach (T segmentIterator in segmentList)
			{
				segment = segmentIterator;
				// Found by value equality; the count stops at the first equal segment.
				if (targetSegment.ValueEquals(segment))
					return totalStates;
				totalStates += segment.Wavelengths.Length;
			}
			throw new ArgumentException("StatesPreceding: the given SpectralSegment does not exist in this stain.");
		}
	}
}
