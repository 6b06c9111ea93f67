using System.Collections.Generic;
using System.Linq;
using FenteRia;

namespace Mango.Data
{
	/// <summary>
	/// The factory-defined filter cubes that old files and the whole-slide unmixing rules refer to:
	/// their part numbers, band names, band counts and wavelength ranges.
	/// </summary>
	public static class FilterFileMakerHelper
	{
		private const string Semrock = "Semrock";

		private static FilterPair Make(string partNumber, (string name, float min, float max)[] excitation, (string name, float min, float max)[] emission)
		{
			var exFixed = new FixedFilter(partNumber + " excitation", Semrock, partNumber + "-EX",
				excitation.Select(b => new Range<float>(b.min, b.max)).ToArray());
			var emFixed = new FixedFilter(partNumber + " emission", Semrock, partNumber + "-EM",
				emission.Select(b => new Range<float>(b.min, b.max)).ToArray());
			var bands = emission.Select(b => Home(b.min, b.max)).Zip(emission, (home, b) => new Band(home, new WavelengthGroup(TunableFilterBandwidth.Unknown, new[] { home }), AutoExposeType.Enabled, b.name, true));
			return new FilterPair(new ExcitationFilter(exFixed, excitation.Select(b => b.name)), new EmissionFilter(emFixed, bands), true);
		}

		/// <summary>Centre of a band, on the 10 nm grid that image wavelengths use.</summary>
		private static float Home(float min, float max) => (float)(System.Math.Round((min + max) / 20) * 10);

		/// <summary>Transmitted light: no excitation band; blue, green and red emission.</summary>
		public static FilterPair BrightfieldFilterPair => Make("Brightfield", new (string, float, float)[0],
			new[] { ("Blue", 420f, 490f), ("Green", 500f, 570f), ("Red", 580f, 680f) });

		public static FilterPair PatternedHsoFilter => Make("PatternedHso", new[] { ("HSO", 620f, 640f) }, new[] { ("HSO", 650f, 700f) });
		public static FilterPair SemrockCALI0423 => Make("CALI0423", new[] { ("FITC", 470f, 490f), ("Cy5", 620f, 640f) }, new[] { ("FITC", 510f, 540f), ("Cy5", 660f, 720f) });
		public static FilterPair SemrockCALI0428 => Make("CALI0428", new[] { ("DAPI", 380f, 400f), ("ATTO 550", 540f, 560f), ("AF750", 730f, 750f) }, new[] { ("DAPI", 430f, 470f), ("ATTO 550", 570f, 610f), ("AF750", 770f, 820f) });
		public static FilterPair SemrockCALI0359 => Make("CALI0359",
			new[] { ("DAPI", 380f, 400f), ("FITC", 470f, 490f), ("Red", 550f, 570f) },
			new[] { ("DAPI", 430f, 470f), ("FITC", 510f, 540f), ("Red", 590f, 640f) });
		public static FilterPair SemrockCALI0359AsDAPI => Make("CALI0359-DAPI",
			new[] { ("DAPI", 380f, 400f) }, new[] { ("DAPI", 430f, 470f) });

		public static FilterPair SemrockCALI0360 => Make("CALI0360",
			new[] { ("DAPI", 380f, 400f), ("Cy5", 620f, 640f) },
			new[] { ("DAPI", 430f, 470f), ("Cy5", 660f, 720f) });
		public static FilterPair SemrockCALI0360AsCy5 => Make("CALI0360-Cy5",
			new[] { ("Cy5", 620f, 640f) }, new[] { ("Cy5", 660f, 720f) });

		public static FilterPair SemrockCALI0361 => Make("CALI0361",
			new[] { ("DAPI", 380f, 400f), ("Opal 570", 540f, 560f), ("Opal 690", 660f, 680f) },
			new[] { ("DAPI", 430f, 470f), ("Opal 570", 570f, 600f), ("Opal 690", 690f, 740f) });
		public static FilterPair SemrockCALI0361AsOpal570 => Make("CALI0361-Opal570",
			new[] { ("Opal 570", 540f, 560f) }, new[] { ("Opal 570", 570f, 600f) });

		public static FilterPair SemrockCALI0362 => Make("CALI0362",
			new[] { ("Opal 480", 440f, 460f), ("Opal 620", 590f, 610f), ("Opal 780", 740f, 760f) },
			new[] { ("Opal 480", 470f, 500f), ("Opal 620", 620f, 650f), ("Opal 780", 770f, 820f) });
		public static FilterPair SemrockCALI0362AsOpal620 => Make("CALI0362-Opal620",
			new[] { ("Opal 620", 590f, 610f) }, new[] { ("Opal 620", 620f, 650f) });

		public static FilterPair SemrockCALI0363 => Make("CALI0363",
			new[] { ("Opal 520", 490f, 505f) }, new[] { ("Opal 520", 515f, 545f) });

		public static FilterPair SemrockCALI0374 => Make("CALI0374",
			new[] { ("Autofluorescence", 380f, 420f) }, new[] { ("Autofluorescence", 440f, 720f) });

		public static ExcitationFilter CALI0372Excitation =>
			new ExcitationFilter(new FixedFilter("CALI0372 excitation", Semrock, "CALI0372", new[] { new Range<float>(380f, 400f) }));

		public static EmissionFilter CALI0364Emission =>
			new EmissionFilter(new FixedFilter("CALI0364 emission", Semrock, "CALI0364", new[] { new Range<float>(430f, 720f) }), new Band[0]);

		/// <summary>The excited-filter ID under which old files stored Opal 520 data, and the one
		/// that replaces it.</summary>
		public static string LegacyOpal520ExcitedFilterID => new ExcitedFilterPair(SemrockCALI0363AsLegacyOpal520, 0).IDString;
		public static string ReplacementOpal520ExcitedFilterID => new ExcitedFilterPair(SemrockCALI0363, 0).IDString;

		/// <summary>Single-band filters of the MSI and protocol defaults.</summary>
		public static FilterPair Chroma49012ETFITCEGFP => Make("49012ET-FITC-EGFP",
			new[] { ("FITC", 460f, 500f) }, new[] { ("FITC", 510f, 560f) });
		public static FilterPair Chroma48032SPRPlus91018 => Make("48032-SpR-91018",
			new[] { ("SpectrumRed", 540f, 580f) }, new[] { ("SpectrumRed", 600f, 660f) });
		public static FilterPair SemrockmCherry22BPAOMFZero => Make("mCherry-B-000",
			new[] { ("mCherry", 542f, 582f) }, new[] { ("mCherry", 604f, 679f) });
		/// <summary>Named after its band, which protocols look the DAPI scan band up by.</summary>
		public static FilterPair SemrockDAPI5060C
		{
			get
			{
				var pair = Make("DAPI-5060C", new[] { ("DAPI", 352f, 402f) }, new[] { ("DAPI", 417f, 477f) });
				pair.DisplayName = "DAPI";
				return pair;
			}
		}
		/// <summary>Transmitted light through one narrow green band.</summary>
		public static FilterPair Bandpass5054 => Make("Bandpass505-4", new (string, float, float)[0],
			new[] { ("Bandpass", 503f, 507f) });

		/// <summary>Excited band names of the Codex channels that the FFPE and the fresh-frozen
		/// channel sets leave out.</summary>
		public static string TrnBackgroundFluorophoreBandString => "AF750";
		public static string TrnAutofluorescenceFluorophoreBandString => "FITC";

		private static FilterPair SemrockCALI0363AsLegacyOpal520 => Make("CALI0363-Opal520",
			new[] { ("Opal 520", 490f, 505f) }, new[] { ("Opal 520", 515f, 545f) });
	}
}
