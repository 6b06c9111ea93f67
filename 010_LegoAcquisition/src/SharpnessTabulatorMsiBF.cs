/*
 * Scores focus for multispectral brightfield. The filter rules given at construction go straight
 * to the scanner's multispectral brightfield Z series, with each step scored by the base class's
 * CalculateSharpness.
 */
using FenteRia;
using Lego.Data;
using Mango.Data;
using Scanner.Acquisition;
using Scanner.Data;
using static Scanner.Data.AutoFocusBase;
using System.Collections.Generic;

namespace Lego.Acquisition
{
	internal class SharpnessTabulatorMsiBF : SharpnessTabulatorBase<ILegoSlideScanner>
	{
		private readonly SpectralSegmentRules m_filter;

		public SharpnessTabulatorMsiBF(ILegoSlideScanner scanner, AcqResolution resolution, SpectralSegmentRules filter)
			: base(scanner, resolution)
		{
			m_filter = filter;
		}

		public override IEnumerable<SharpnessReading> GetSharpnessReadings(PointD centerOfRegion, double focusStart, double focusStep, int focusNumSteps)
		{
			return m_scanner.TakeBFHpMsiZSeries(centerOfRegion, m_filter, focusStart, focusStep, focusNumSteps, m_resolution, CalculateSharpness);
		}
	}
}
