/*
 * Supplies per-sensor tables of response coefficients and picks single values out of them. Spectra
 * maps the instrument's camera sensor type to one of two static nested tables. Response then
 * indexes the chosen table first by the fluor's name, then by the filter's excitation part number,
 * and wraps the value in a one-element array. Both tables share the same eight outer keys and the
 * same eight inner keys, so any key pair that works on one works on the other. The tables are
 * public mutable statics returned by reference, so a change made through either is seen by every
 * later lookup.
 */
using FenteRia;
using System.Collections.Generic;

namespace Mango.Data.Synthetic
{
    public static partial class MotifResponse
    {
        /// <summary>
        /// Table returned for both MultiCAMS sensor types. In each row exactly one inner key holds
        /// a value within about 0.001 of 1.0, and that key differs from row to row. Most other
        /// entries are small, a few are slightly negative, and the last row has three entries well
        /// above 1. Values pass through Response unchanged, negatives included.
        /// </summary>
        public static Dictionary<string, Dictionary<string, double>> SpectraC11440 = new Dictionary<string, Dictionary<string, double>>
        {
            // BL 470nm
            { "snnb10004206" /* 470_20 */, new Dictionary<string, double> { { "xbm4388", 0.9999979d },  { "emp71410", 0.0100016d },  { "snnb7100053", 0.0000018d }, { "snnb10002990", 0.000004d },  { "snnb8090004", 0.0000005d }, { "snnb11470037", 0.0d },        { "snnb10004885", 0.0000015d }, { "sne124661", -0.0000009d } } },
            // BL 525nm
            { "snnb10004205" /* 525_20 */, new Dictionary<string, double> { { "xbm4388", 0.0550324d },    { "emp71410", 1.0000331d }, { "snnb7100053", 0.0599954d },  { "snnb10002990", 0.0000031d }, { "snnb8090004", 0.0000076d }, { "snnb11470037", 0.0000006d }, { "snnb10004885", 0.0001494d },  { "sne124661", 0.0100015d } } },
            // BL 595nm
            { "snnb10004204" /* 595_20 */, new Dictionary<string, double> { { "xbm4388", 0.0249981d },    { "emp71410", 0.039998d },  { "snnb7100053", 0.9999985d },  { "snnb10002990", 0.0099988d },  { "snnb8090004", 0.000002d },  { "snnb11470037", 0.000001d },  { "snnb10004885", -0.0000024d },  { "sne124661", 0.000003d } } },
            // BL 625nm
            { "snnb10004203" /* 625_20 */, new Dictionary<string, double> { { "xbm4388", 0.0900295d },    { "emp71410", 0.0650365d }, { "snnb7100053", 0.0000031d }, { "snnb10002990", 0.9999976d },  { "snnb8090004", 0.0450077d },  { "snnb11470037", 0.0000019d }, { "snnb10004885", 0.0001501d },  { "sne124661", 0.0099987 } } },
            // BL 632.8nm LP
            { "snnb10004484" /* 632.8_LP */, new Dictionary<string, double> { { "xbm4388", 0.0851167d },   { "emp71410", 0.2001253d }, { "snnb7100053", -0.0000037d }, { "snnb10002990", 0.0400041d },  { "snnb8090004", 1.0000142d },  { "snnb11470037", 0.0200007d },  { "snnb10004885", 0.0005996d },  { "sne124661", 0.0399939d } } },
            // BL 660 nm
            { "snnb10004202" /* 660_20 */, new Dictionary<string, double> { { "xbm4388", 0.0300797d },    { "emp71410", 0.0000637d }, { "snnb7100053", 0.0000026d },  { "snnb10002990", 0.0149986d },  { "snnb8090004", 0.0099837d },  { "snnb11470037", 0.9999965d },  { "snnb10004885", 0.0501544d },  { "sne124661", 0.0149334d } } },
            // BL 685 nm
            { "snnb10004485" /* 685_20 */, new Dictionary<string, double> { { "xbm4388", 0.1999572d },    { "emp71410", 0.2150346d }, { "snnb7100053", 7e-7d },       { "snnb10002990", -1e-7d },     { "snnb8090004", 0.0300018d },  { "snnb11470037", 0.0000011d }, { "snnb10004885", 1.0001492d },  { "sne124661", 0.0099946d } } },
            // BL 780 nm
            { "snnb10004200" /* 780_20 */, new Dictionary<string, double> { { "xbm4388", 8.1557284d },    { "emp71410", 12.7424603d },{ "snnb7100053", 2.8449552d },  { "snnb10002990", 0.7250348d },  { "snnb8090004", 0.460634d },  { "snnb11470037", 0.5150062d }, { "snnb10004885", 0.0123175d },  { "sne124661", 0.9997055d } } }
        };


        /// <summary>
        /// Table returned for the IMX421 sensor, keyed like SpectraC11440. Each row has exactly one
        /// entry equal to 1.0, at the same inner key as the near-1 entry in the matching
        /// SpectraC11440 row. There are many exact zeros, no negatives, and the last row again has
        /// three entries above 1.
        /// </summary>
        public static Dictionary<string, Dictionary<string, double>> SpectraIMX421 = new Dictionary<string, Dictionary<string, double>>
        {
            // BL 470nm
            { "snnb10004206" /* 470_20 */, new Dictionary<string, double> { { "xbm4388", 1.0d },  { "emp71410", 0.01229d },  { "snnb7100053", 0.0d}, { "snnb10002990", 0.0d},  { "snnb8090004", 0.0d}, { "snnb11470037", 0.0d}, { "snnb10004885", 0.0d},  { "sne124661", 0.00129d } } },
            // BL 525nm
            { "snnb10004205" /* 525_20 */, new Dictionary<string, double> { { "xbm4388", 0.08943d},    { "emp71410", 1.0d},  { "snnb7100053", 0.04696d},  { "snnb10002990", 0.0d}, { "snnb8090004", 0.0d}, { "snnb11470037", 0.0d}, { "snnb10004885", 0.0d},  { "sne124661", 0.00620d } } },
            // BL 595nm
            { "snnb10004204" /* 595_20 */, new Dictionary<string, double> { { "xbm4388", 0.11191d},    { "emp71410", 0.11716d},  { "snnb7100053", 1.0d},  { "snnb10002990", 0.01378d},  { "snnb8090004", 0.0d}, { "snnb11470037", 0.0d}, { "snnb10004885", 0.0d},  { "sne124661", 0.01289d } } },
            // BL 625nm
            { "snnb10004203" /* 625_20 */, new Dictionary<string, double> { { "xbm4388", 0.27413d},    { "emp71410", 0.10245d},  { "snnb7100053", 0.0d}, { "snnb10002990", 1.0d},  { "snnb8090004", 0.06156d},  { "snnb11470037", 0.0d}, { "snnb10004885", 0.0d},  { "sne124661", 0.01412 } } },
            // BL 632.8nm LP
            { "snnb10004484" /* 632.8_LP */, new Dictionary<string, double> { { "xbm4388", 0.2384d},   { "emp71410", 0.28937d}, { "snnb7100053",  0.0d}, { "snnb10002990", 0.04645d},  { "snnb8090004", 1.0d},  { "snnb11470037", 0.02626d},  { "snnb10004885", 0.00071d},  { "sne124661", 0.05662d } } },
            // BL 660 nm
            { "snnb10004202" /* 660_20 */, new Dictionary<string, double> { { "xbm4388", 0.31997d},    { "emp71410", 0.0d}, { "snnb7100053", 0.0d},  { "snnb10002990", 0.02657d},  { "snnb8090004", 0.02805d},  { "snnb11470037", 1.0d},  { "snnb10004885", 0.07797d},  { "sne124661", 0.03972d } } },
            // BL 685 nm
            { "snnb10004485" /* 685_20 */, new Dictionary<string, double> { { "xbm4388", 0.37663d},    { "emp71410", 0.38293d}, { "snnb7100053",  0.0d}, { "snnb10002990",  0.0d},  { "snnb8090004", 0.07131d},  { "snnb11470037", 0.00430d}, { "snnb10004885", 1.0d},  { "sne124661", 0.0053d } } },
            // BL 780 nm
            { "snnb10004200" /* 780_20 */, new Dictionary<string, double> { { "xbm4388", 9.96583d},    { "emp71410", 13.40892d},{ "snnb7100053", 2.26109d},  { "snnb10002990", 0.35580d},  { "snnb8090004", 0.16254d},  { "snnb11470037", 0.07149d}, { "snnb10004885", 0.01657d},  { "sne124661", 1.0d } } }
        };

        /// <summary>
        /// Chooses the table by config.CameraSensorType alone. For any sensor type without a case,
        /// a new empty dictionary is returned on each call, so every key lookup on it fails.
        /// </summary>
        public static
            Dictionary<string, Dictionary<string, double>>
        Spectra(InstrumentConfiguration config)
        {
            SensorType sType = config.CameraSensorType;

            switch (sType)
            {
                case SensorType.MultiCAMS6100:
                case SensorType.MultiCAMS9000S:
                    return SpectraC11440;

                case SensorType.IMX421:
                    return SpectraIMX421;

                default:
                    return new Dictionary<string, Dictionary<string, double>>();
            }
        }

        /// <summary>
        /// Example: with an IMX421 config, fluor.Name "snnb10004205" and filter.ExcitationPartNo
        /// "emp71410" give [1.0]; the same pair under a MultiCAMS6100 config gives [1.0000331].
        /// </summary>
        public static
            double[]
        Response(Fluor fluor, Filter filter, InstrumentConfiguration config)
        {
            var spectraForSensor = Spectra(config);

            // The dictionary indexers throw KeyNotFoundException when the fluor name or part
            // number is absent, and always throw for the empty table of an unlisted sensor type.
            double Rj = spectraForSensor[fluor.Name][filter.ExcitationPartNo];

            return new double[] { Rj };
        }

    }
}
