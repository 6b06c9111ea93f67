using System;
using System.Collections.Generic;
using System.Linq;
using Cyvirel.ImageMath;
using FenteRia;

namespace Mango.Data {

	public abstract class UnmixBehaviorRulesBase : IUnmixBehaviorRules {

		/// <summary>
		/// A hopefully comprehensive test of whether we can do the given unmix, returning details of
		/// the reason why if we can't.
		/// </summary>
		/// <returns>true if the unmix is possible, false otherwise</returns>
		/// <param name="library">The spectral library that we will unmix</param>
		/// <param name="cubeInfo">The spectral cube we will unmix</param>
		/// <param name="whyNot">If non-null on output, string explaining why not</param>
		public virtual bool CanUnmixAtAll(AbstractSpectralLibrary library, ICubeInfo cubeInfo, out string whyNot) {
			bool returnValue;
			try {
				whyNot = string.Empty;
				// With no selected stain there is nothing to unmix. This check runs before the
				// compatibility test.
				if (!library.Any(a => a.Selected)) {
					whyNot = "No selected stains";
					return false;
				}
				validateLibraryAndCube(library, cubeInfo);
				// The unit check uses only the cube's OD flag, not its per-unit conversions.
				returnValue = CanUnmixAtAll(library, cubeInfo.OD, out whyNot);
			} catch (UnmixBehaviorException ume) {
				whyNot = ume.Message;
				returnValue = false;
			}
			return returnValue;
		}


		/// <summary>
		/// A hopefully comprehensive test of whether we can do an unmixing for spectra of the given type, returning details of
		/// for the reason why if we can't.
		/// </summary>
		/// <returns>true if the unmix is possible, false otherwise</returns>
		/// <param name="library">The spectral library that we will unmix</param>
		/// <param name="cubeIsOd">The units of the cube that we will unmix</param>
		/// <param name="whyNot">If non-null on output, string explaining why not</param>
		public virtual bool CanUnmixAtAll(AbstractSpectralLibrary library, bool cubeIsOd, out string whyNot) {
			try {
				GetValidUnmixUnitsList(library, cubeIsOd);
				whyNot = String.Empty;
				return true;
			} catch (UnmixBehaviorException ume) {
				whyNot = ume.Message;
				return false;
			}
		}

		/// <summary>
		/// Validate that we can unmix to the given units from the given library. Returns bool to
		/// allow this function to be used in assertions (Debug.Assert etc.) Throws no exceptions.
		/// </summary>
		/// <returns><c>true</c>, if validation was ok, <c>false</c> otherwise.</returns>
		/// <param name="library">Library.</param>
		/// <param name="targetUnit">Target unit.</param>
		public virtual bool CanUnmixToUnits(AbstractSpectralLibrary library, ICubeInfo cubeInfo, EPixelUnitType targetUnit, out string whyNot) {
			try {
				GetUnmixUnits(library, cubeInfo, targetUnit);
				if (!HasConversionTo(cubeInfo, targetUnit.BaseUnitType())) {
					throw new UnmixBehaviorException(String.Format("We can't convert to {0} without dark mean subtraction (which we will not do as it may lead to negative results).", MsiProperNames.PublicName(targetUnit)));
				}
				whyNot = String.Empty;
				return true;
			} catch (UnmixBehaviorException ume) {
				whyNot = ume.Message;
				return false;
			}
		}

		private void validateLibraryAndCube(AbstractSpectralLibrary library, ICubeInfo cubeInfo) {
			// Fails only when the library is neither compatible with the cube nor covers all of
			// its spectral segments.
			if (!library.IsCompatibleWith(cubeInfo) && !library.IsSupersetOf(cubeInfo.SpectralSegments)) {
				throw new UnmixBehaviorException("The tissue cube and spectral library are not compatible.");
			}
		}

		/// <summary>
		/// Get a list of the data types in which we can obtain unmixing results
		/// </summary>
		/// <returns>the list of available result types</returns>
		/// <param name="cubeInfo">Image information for the cube to be unmixed</param>
		public virtual List<EPixelUnitType> GetAvailableResultUnits(ICubeInfo cubeInfo) {
			var returnVal = new List<EPixelUnitType>();
			// A unit is offered when the cube converts to its base unit, so weight variants of one
			// base unit appear together.
			foreach (EPixelUnitType anUnit in Enum.GetValues(typeof(EPixelUnitType))) {
				if (HasConversionTo(cubeInfo, anUnit.BaseUnitType()))
					returnVal.Add(anUnit);
			}
			return returnVal;
		}

		/// <summary>
		/// Get scaling information necessary to unmix and scale results for the given result type
		/// </summary>
		/// <param name="library">Spectral library image</param>
		/// <param name="cubeInfo">Cube info</param>
		/// <param name="unmixUnit">[out] Units in which to unmix - may differ from output units</param>
		/// <param name="resultUnit">Type of the result image that will be produced</param>
		/// <param name="spectrumToUnmixScaling">[out] Scaling class to apply to the spectra in order to put them into unmix units</param>
		/// <param name="cubeToUnmixScaling">[out] Scaling class to apply to the tissue cube to put it into unmix units</param>
		public virtual void GetUnmixScalingInfo(AbstractSpectralLibrary library, ICubeInfo cubeInfo, EPixelUnitType resultUnit, out EPixelUnitType unmixUnit, out LinearScaleInfo<double>[] spectrumToUnmixScaling, out LinearScaleInfo<double> cubeToUnmixScaling) {
			unmixUnit = GetUnmixUnits(library, cubeInfo, resultUnit);
			// This trace message only explains a fallback from OD; the requested resultUnit itself
			// is not changed.
			if (cubeInfo.OD && resultUnit != EPixelUnitType.pu_OpticalDensity) {
				Log.TraceInformation(String.Format("We can't produce results in OD, so we will produce results in {0}.", MsiProperNames.PublicName(resultUnit)));
			}

			spectrumToUnmixScaling = MakeScalingInfoFor(library, unmixUnit);
			cubeToUnmixScaling = MakeScalingInfoFor(cubeInfo, unmixUnit);
		}

		/// <summary>
		/// Compute a lookup table that converts from results in resultUnits to results in toUnits
		/// </summary>
		/// <param name="libraryElement">The spectral library element being quantified</param>
		/// <param name="cubeInfo">The cube info for the SSI being unmixed</param>
		/// <param name="unmixUnits">Unit for unmixing results</param>
		/// <param name="resultUnits">Units for results</param>
		/// <param name="toUnits">Units to produce</param>
		public virtual UnitConversionTable GetUnitConversionTable(SpectralLibraryElement libraryElement, ICubeInfo cubeInfo, EPixelUnitType unmixUnits, EPixelUnitType resultUnits, IEnumerable<EPixelUnitType> toUnits) {
			PixelUnitHelpers.ValidateMeanWeight(unmixUnits);
			Dictionary<EPixelUnitType, double> convTable;
            var cubePixelsInUnmixUnits = libraryElement.Signal(unmixUnits);
            var pixelsInUnmixUnits = cubeInfo.ConversionToUnits(unmixUnits).Unwind(cubePixelsInUnmixUnits);
            // The return value of this Apply is not used.
            cubeInfo.ConversionToUnits(resultUnits.BaseUnitType()).Apply(pixelsInUnmixUnits);
            convTable = new Dictionary<EPixelUnitType, double>();
			foreach (var anUnit in toUnits) {
				var baseUnitType = anUnit.BaseUnitType();
				if (cubeInfo.ConversionToUnits(baseUnitType) != null) {
					// The unmix unit is the reference, so its factor is exactly 1. Other units are
					// measured relative to the mean of the signal in unmix units.
					if (anUnit == unmixUnits) {
						convTable[anUnit] = 1.0;
					}
					else {
						var rebasedCube = cubeInfo.ConversionToUnits(baseUnitType).Apply(pixelsInUnmixUnits);
						convTable[anUnit] = computeConversionFactor(anUnit, rebasedCube, unmixUnits, cubePixelsInUnmixUnits);
					}
				}
			}
			UnitConversionTable returnVal = new UnitConversionTable();
			foreach (var anUnit in convTable.Keys) {
				returnVal[anUnit] = new LinearScaleInfo<double>(0, new double[] { convTable[anUnit] / convTable[resultUnits] });
			}
			return returnVal;
		}

		/// <summary>
		/// Ratio of the rebased signal to the mean unmix-unit signal. Peak weight uses the rebased
		/// value at the unmix-unit maximum, total weight the sum, and any other weight the mean.
		/// Example: unmix pixels {1,3}, rebased {2,6} give a mean of 2, so peak=3, total=4, mean=2.
		/// A zero mean gives an infinite or NaN factor.
		/// </summary>
		private double computeConversionFactor(EPixelUnitType anUnit, double[] rebasedCube, EPixelUnitType unmixUnit, double[] cubePixelsInUnmixUnits) {
			var n = (double)cubePixelsInUnmixUnits.Length;
			var mean = cubePixelsInUnmixUnits.Sum() / n;
			if (anUnit.IsPeakWeight()) {
				var mi = cubePixelsInUnmixUnits.MaxIndex();
				return rebasedCube[mi] / mean;
			}
			var sum = rebasedCube.Sum();
			if (anUnit.IsTotalWeight()) {
				return sum / mean;
			}
			return sum / n / mean;
		}

		/// <summary>
		/// True if the unmixing rules allow generation of negative components
		/// Subclasses must override to allow negative components.
		/// </summary>
		/// <value><c>true</c> if allow negative components; otherwise, <c>false</c>.</value>
		public virtual bool AllowNegativeComponents { get { return false; } }

		/// <summary>
		/// Obtain the error weighting based on the property of the given cube info and our other properties
		/// </summary>
		public virtual double[] GetErrorWeighting(ICubeInfo info) {
			// Weights scale with the squared ratio of each exposure to the shortest one. Example:
			// exposures {10,20} give weights {1,4}. OD cubes, or cubes with mismatched or
			// non-positive exposure data, get uniform weights of 1.
			var spectralSegments = info.SpectralSegments.Wavelengths();
			var nWavelengths = spectralSegments.Length;
			var exposureTimes = info.SpectralSegments.ExposureTimes();
			var minExposureTime = (exposureTimes != null && exposureTimes.Length == nWavelengths)
				? exposureTimes.Min() : 0;

			if (minExposureTime > 0 && !info.OD) {
				return exposureTimes.Select(et => Math.Pow(et / minExposureTime, 2)).ToArray();
			}
			return Enumerable.Repeat(1.0, nWavelengths).ToArray();
		}

		#region internal class

		/// <summary>
		/// Determine if there is a valid conversion to the given product type.
		/// </summary>
		/// <returns><c>true</c>, if to was hased, <c>false</c> otherwise.</returns>
		/// <param name="cubeInfo">Cube info.</param>
		/// <param name="type">Type.</param>
		protected bool HasConversionTo(ICubeInfo cubeInfo, EPixelUnitType type) {
			return cubeInfo.ConversionToUnits(type) != null;
		}

		/// <summary>
		/// Determine if the library can convert to the given type
		/// </summary>
		/// <returns><c>true</c>, if of the specified type can be unmixed <c>false</c> otherwise.</returns>
		protected bool HasConversionTo(AbstractSpectralLibrary library, EPixelUnitType type) {
			// Unselected stains are ignored. An empty selection passes.
			return library.All(elt => !elt.Selected || HasConversionTo(elt, type));
		}

		/// <summary>
		/// Determine if the library can convert to the given type
		/// </summary>
		/// <returns><c>true</c>, if of the specified type can be unmixed <c>false</c> otherwise.</returns>
		protected bool HasConversionTo(SpectralLibraryElement elt, EPixelUnitType type) {
			return elt.ConversionToUnits(type) != null;
		}

		/// <summary>
		/// For the given library and unmix type, get the units in which to unmix.
		/// </summary>
		/// <returns>The unmix units.</returns>
		/// <param name="library">Library.</param>
		/// <param name="cubeInfo">Cube information.</param>
		/// <param name="targetUnits">Target units.</param>
		protected EPixelUnitType GetUnmixUnits(AbstractSpectralLibrary library, ICubeInfo cubeInfo, EPixelUnitType targetUnits) {
			return GetValidUnmixUnitsList(library, cubeUnitListFor(cubeInfo), cubeInfo.OD).First();
		}

		/// <summary>
		/// Obtain a list of the valid units in which can be unmixed.
		/// </summary>
		/// <returns>The valid unmix units list.</returns>
		/// <param name="library">Library.</param>
		/// <param name="isOD">If set to <c>true</c> is OD.</param>
		protected IEnumerable<EPixelUnitType> GetValidUnmixUnitsList(AbstractSpectralLibrary library, bool isOD) {
			return GetValidUnmixUnitsList(library, cubeUnitListFor(isOD), isOD);
		}
		private IEnumerable<EPixelUnitType> GetValidUnmixUnitsList(AbstractSpectralLibrary library, EPixelUnitType[] candidateUnmixTypes, bool isOD) {
			try {
				var validUnits = candidateUnmixTypes.Where(type => HasConversionTo(library, type));
				// Forces evaluation so that an empty result is turned into a descriptive
				// UnmixBehaviorException below.
				validUnits.First();                       // Will throw exception if enumerable is empty.
				return validUnits.ToArray();
			} catch (InvalidOperationException) {
				if (isOD)
					throw new UnmixBehaviorException("Cannot convert spectral library to OD - stains may have negative OD or may have zero-valued collection exposure times.");
				// If neither raw nor normalized counts are available, the cause is taken to be
				// missing exposure times; otherwise it is taken to be a wavelength range mismatch.
				if (!HasConversionTo(library, EPixelUnitType.pu_Raw) && !HasConversionTo(library, EPixelUnitType.pu_NormalizedCounts)) 
					throw new UnmixBehaviorException("The spectral library is missing exposure time data.");
				else 
					throw new UnmixBehaviorException("The spectral library is outside of the light wavelength range specified for the tissue cube.");
			}
		}
		private EPixelUnitType[] cubeUnitListFor(ICubeInfo cubeInfo) {
			return cubeUnitListFor(cubeInfo.OD).Where(type => HasConversionTo(cubeInfo, type)).ToArray();
		}
		/// <summary>
		/// Order is preference: normalized counts, then dark-mean-subtracted, then raw. OD cubes
		/// can only unmix in OD.
		/// </summary>
		private EPixelUnitType[] cubeUnitListFor(bool isOD) {
			return isOD
				? new [] { EPixelUnitType.pu_OpticalDensity }
			: new [] { EPixelUnitType.pu_NormalizedCounts, EPixelUnitType.pu_DarkMeanSubtract, EPixelUnitType.pu_Raw };
		}

		/// <summary>
		/// Create a LinearScaleInfo object containing the scaling factors and offset for the
		/// given unit type as defined for this stain.
		/// </summary>
		protected LinearScaleInfo<double> MakeScalingInfoFor(ICubeInfo cubeInfo, EPixelUnitType type) {
			return new SerializableLinearScaleInfo<double>(cubeInfo.ConversionToUnits(type));
		}

		/// <summary>
		/// Create a list of LinearScaleInfo objects from the scaling factors and offsets for the
		/// given unit type as defined for each stain.
		/// </summary>
		protected LinearScaleInfo<double>[] MakeScalingInfoFor(AbstractSpectralLibrary lib, EPixelUnitType type) {
			// One scaling is produced per individual stain of the selected elements. Its order
			// must match the order the unmix uses for those stains. A stain without this unit
			// passes null to the constructor.
			return lib.Elements.Where(elt => elt.Selected).Select(elt => elt.Stain)
				.ToIndividualStains().Select(s => (LinearScaleInfo<double>)new SerializableLinearScaleInfo<double>(s.UnitConversionTable[type])).ToArray();
		}

		#endregion
	}
}
