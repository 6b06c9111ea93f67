/*
 * Scores focus for brightfield. GetSharpnessReadings resolves the colour filter named at
 * construction, then requests a brightfield Z series at the region centre, scoring each step with
 * the base class's CalculateSharpness.
 */
using FenteRia;
using Lego.Data;
using Mango.Data;
using Dralaren.Acquisition;
using Scanner.Acquisition;
using Scanner.Acquisition.Impl;
using Scanner.Data;
using static Scanner.Data.AutoFocusBase;
using System.Collections.Generic;

namespace Lego.Acquisition
{
	internal partial class SharpnessTabulatorBF : SharpnessTabulatorBase<ILegoSlideScanner>
	{
		private readonly string m_excitedBand;

		public SharpnessTabulatorBF(ILegoSlideScanner scanner, AcqResolution resolution, string excitedBand)
			: base(scanner, resolution)
		{
			m_excitedBand = excitedBand;
		}

		public override IEnumerable<SharpnessReading> GetSharpnessReadings(PointD centerOfRegion, double focusStart, double focusStep, int focusNumSteps)
		{
			// The name lookup is repeated on every call rather than once at construction.
			ColorWheelColor filter = DataUtilitiesBase.GetColorByName(m_excitedBand);
			return m_scanner.TakeBFHpZSeries(centerOfRegion, filter, focusStart, focusStep, focusNumSteps, m_resolution, CalculateSharpness);
		}
	}
}
