/*
 * Builds the volume-tracking maps that fluidics tasks key by location ID, one for sources drawn
 * from and one for destinations dispensed to, each starting every entry at zero microliters. Which
 * keys exist depends on the instrument's LayoutVersion: fixed bottles and chambers are added
 * first, then the reservoir wells from GetReservoirWells, and for drawing also every Plate96 well.
 * The reservoir helpers each return a fresh list of that reservoir's wells, and GetReservoirWells
 * joins them by layout.
 */
using System;
using System.Collections.Generic;

using Prinera.Fluidics;

namespace CodexOperations
{
    /// <summary>
    /// Contains utility helper methods for tracking fluid volumes drawn from and dispensed to instrument locations.
    /// </summary>
    public static class FluidicsTrackingUtil
    {
        #region Tracking Methods

        /// <summary>
        /// Create drawing dictionary.
        /// </summary>
        public static Dictionary<string, int> CreateDrawDictionary(IInstrument instrument)
        {
            // The collection initializer calls Add, so if the water and buffer bottles shared an
            // ID this would throw ArgumentException rather than merge them.
            var d = new Dictionary<string, int>
            {
                { instrument.WaterBottle.ID, 0 },
                { instrument.BufferBottle.ID, 0 },
            };
            // Layout 1 adds the DMSO bottle and layout 2 adds three other bottles instead, so the
            // DMSO bottle key exists only under layout 1; any other layout throws before any well
            // is added.
            if (instrument.LayoutVersion == 1)
            {
                d.Add(instrument.DmsoBottle.ID, 0);
            }
            else if (instrument.LayoutVersion == 2)
            {
                d.Add(instrument.Cab1Bottle.ID, 0);
                d.Add(instrument.Cab2Bottle.ID, 0);
                d.Add(instrument.ACDBufferBottle.ID, 0);
            }
            else
            {
                throw new System.ApplicationException("Invalid instrument configuration.");
            }
            // Each well is added with Add, so every well ID must differ from the bottle IDs and
            // from each other, or construction fails with ArgumentException.
            foreach (Well well in GetReservoirWells(instrument))
            {
                d.Add(well.ID, 0);
            }
            foreach (Well well in GetPlate96Wells(instrument))
            {
                d.Add(well.ID, 0);
            }
            return d;
        }

        /// <summary>
        /// Create dispense dictionary.
        /// </summary>
        public static Dictionary<string, int> CreateDispenseDictionary(IInstrument instrument)
        {
            var d = new Dictionary<string, int>
            {
                { instrument.WastePort.ID, 0 },
                { instrument.SampleChamber.ID, 0 },
            };
            // Unlike the draw map, an unknown layout does not throw here; it just leaves out the
            // second sample chamber.
            if (instrument.LayoutVersion == 2)
            {
                d.Add(instrument.SampleChamber2.ID, 0);
            }
            // Reservoir wells are keys in both maps, so their volumes can be tracked going in and
            // out, while plate wells appear only in the draw map.
            foreach (Well well in GetReservoirWells(instrument))
            {
                d.Add(well.ID, 0);
            }
            return d;
        }

        /// <summary>
        /// Gets all well across all reservoirs.
        /// </summary>
        public static IEnumerable<Well> GetReservoirWells(IInstrument instrument)
        {
            List<Well> wells = new List<Well>();
            wells.AddRange(GetReservoir0Wells(instrument));
            // Reservoir 0 is always included; layout 1 then gives 3 + 3 = 6 wells, layout 2 gives
            // 3 + 3 + 2 = 8, and any other layout only the 3 of reservoir 0.
            if (instrument.LayoutVersion == 1)
            {
                wells.AddRange(GetReservoir1Wells(instrument));
            }
            if (instrument.LayoutVersion == 2)
            {
                wells.AddRange(GetReservoir3Wells(instrument));
                wells.AddRange(GetRightReservoir0Wells(instrument));
            }
            return wells;
        }

        /// <summary>
        /// Gets all well across of the Plate96.
        /// </summary>
        public static IEnumerable<Well> GetPlate96Wells(IInstrument instrument)
        {
            int rows = WellTypeHelper.RowCount(Plate96.WellType);
            int columns = WellTypeHelper.ColCount(Plate96.WellType);
            List<Well> wells = new List<Well>();
            Plate96 plate = instrument.Plate96;
            // Wells are listed row by row: every column of row 0 first, then row 1, and so on.
            for (int row = 0; row < rows; ++row)
            {
                for (int col = 0; col < columns; ++col)
                {
                    wells.Add(plate.GetWell(row, col));
                }
            }
            return wells;
        }

        /// <summary>
        /// Gets all wells across reservoir 0.
        /// </summary>
        public static IEnumerable<Well> GetReservoir0Wells(IInstrument instrument)
        {
            List<Well> wells = new List<Well>();
            wells.Add(instrument.ReservoirLeftA1);
            wells.Add(instrument.ReservoirLeftB1);
            wells.Add(instrument.ReservoirLeftC1);
            return wells;
        }

        /// <summary>
        /// Gets all wells across reservoir 1.
        /// </summary>
        public static IEnumerable<Well> GetReservoir1Wells(IInstrument instrument)
        {
            List<Well> wells = new List<Well>();
            wells.Add(instrument.ReservoirLeftA2);
            wells.Add(instrument.ReservoirLeftB2);
            wells.Add(instrument.ReservoirLeftC2);
            return wells;
        }

        /// <summary>
        /// Gets all wells across reservoir 3.
        /// </summary>
        public static IEnumerable<Well> GetReservoir3Wells(IInstrument instrument)
        {
            List<Well> wells = new List<Well>();
            wells.Add(instrument.ReservoirLeftA4);
            wells.Add(instrument.ReservoirLeftB4);
            wells.Add(instrument.ReservoirLeftC4);
            return wells;
        }

        /// <summary>
        /// Gets all wells across right reservoir 0.
        /// </summary>
        public static IEnumerable<Well> GetRightReservoir0Wells(IInstrument instrument)
        {
            List<Well> wells = new List<Well>();
            wells.Add(instrument.ReservoirRightA1);
            wells.Add(instrument.ReservoirRightB1);
            return wells;
        }
        #endregion
    }
}
