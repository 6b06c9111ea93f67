/*
 * Turns an experiment description file into the AcdRNA cycle sequence: a blank DAPI cycle, a
 * merged cycle for each of the illuminate, hybridize, sequencing and cleaving clone groups that
 * has sub-cycles, and a closing blank cycle. The constructor fills the new cycle list,
 * ExposureTable and ReportersWells one entry per cycle so all three stay index-aligned, then
 * derives MarkerTable and replaces Cycles. SSPE cycles are set aside: all but the last become
 * CleavingWells, the last SetupCleavingWell.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FenteRia;

namespace Lego.Core
{
    public class AcdRnaExperimentDescription : ExperimentDescription
    {
        public AcdRnaExperimentDescription(string descriptionFilePath) : base(descriptionFilePath)
        {
            var raw = new List<CycleDescription>();
            ExposureTable = new List<Dictionary<string, float>>();

            ReportersWells = new Dictionary<int, List<string>>();
            CleavingWells = new List<CycleDescription>();

            // At least one SSPE cycle is required; with none, indexing the last element throws.
            var normalCycles = Cycles.Where(e => e.Markers.Any(es => es.InventoryItemType.Contains("SSPE"))).ToList();

            var lastCycle = normalCycles[normalCycles.Count - 1];
            SetupCleavingWell = lastCycle;
            CleavingWells = normalCycles.Take(normalCycles.Count - 1).ToList();

            var blankCycle = Cycles.Single(e => e.Type == CycleType.Blank);
            if (blankCycle == null)
                throw new ArgumentException("Missing black cycle, blank cycle is required for AcdRNA");
            DapiWellName = blankCycle.WellName;
            // Channel exposures of the DAPI well, reused for both the opening and closing blank
            // entries of ExposureTable.
            var dapiRef = ActiveWells.Single(e => e.wellName == DapiWellName).items.ToDictionary(e => e.channel, e => (float)e.exposure);

            ExposureTable.Add(dapiRef);

            this.AddCycle(blankCycle, raw);
            this.CreateCycle(Constants.IlluminateCycle, raw);
            this.CreateCycle(Constants.HybridizeCycle, raw);
            this.CreateCycle(Constants.SequencingCycle, raw);
            this.CreateCycle(Constants.CleavingCycle, raw);

            // For example 3 SSPE cycles give 2 cleaving wells, so exactly 2 Normal entries are
            // expected in the built list.
            if (raw.Select(e => e).Where(e => e.Type == CycleType.Normal).Count() != CleavingWells.Count)
                throw new IndexOutOfRangeException("Missing items when generating cycles descriptions");

            this.AddCycle(blankCycle, raw);

            ExposureTable.Add(dapiRef);
            // Each cycle keeps its first four markers keyed by channel name; a repeated channel
            // among them makes ToDictionary throw.
            MarkerTable = raw.Select(e => e.Markers.Take(4).ToDictionary(es => es.ChannelName, es => es)).ToList();

            Cycles = raw.ToArray();

            // First throws when every reporter entry is null, meaning no clone group produced
            // sub-cycles.
            FirstCycleReportWell = ReportersWells.First(e => e.Value != null).Value;
        }

        public string DapiWellName { get; private set; }
        public List<CycleDescription> CleavingWells { get; private set; }
        public CycleDescription SetupCleavingWell { get; private set; }

        public List<string> FirstCycleReportWell { get; private set; }

        public Dictionary<int, List<string>> ReportersWells { get; private set; }

        private void AddCycle(CycleDescription cycleDescription, List<CycleDescription> cyclesList)
        {
            // some other code is relying on this assignment being done so lets do it here
            this.ReportersWells[ReportersWells.Count] = null;

            var dapiPackage = DapiWellName;
            cyclesList.Add(new CycleDescription(dapiPackage, CollectMarkers(new List<CycleDescription> { cycleDescription })));
        }

        private void CreateCycle(string name, List<CycleDescription> cyclesList)
        {
            // Sub-cycles are Normal cycles with a marker whose clone contains the group name and
            // that has a reporter; all matching wells merge into one cycle.
            var subCycles = Cycles.Where(e => e.Type == CycleType.Normal
                && e.Markers.Any(es => es.Clone.Contains(name) && !string.IsNullOrEmpty(es.Reporter))).ToList();
            if (!subCycles.NonNull())
                return;

            // Add exposure and set up reporter wells
            this.AddAExposureAndSetUpReporterWells(subCycles);

            cyclesList.Add(new CycleDescription(name, CollectMarkers(subCycles)));
        }

        private List<Marker> CollectMarkers(List<CycleDescription> cycles)
        {
            CycleDescription cycle = null;
            var markers = new List<Marker>();
            foreach (var e in cycles)
            {
                cycle = e;
                markers.AddRange(cycle.Markers);
            }
            return markers;
        }

        private void AddAExposureAndSetUpReporterWells(List<CycleDescription> cycles)
        {
            Dictionary<string, float> dictionary = new Dictionary<string, float>();
            // When exposures differ between sub-cycles the description is rejected, since the cycle
            // would have no exposure entry or reporter slot and table indexes would stop matching.
            if (!CheckExposureAndSetDictionary(cycles, out dictionary))
                throw new ArgumentException("Exposures differ between sub-cycles of a cycle");  // the exposures are not the same for all the subCycles

            ExposureTable.Add(dictionary);

            var wells = cycles.Select(e => e.WellName).ToList();
            // The key equals the current count, so this slot shares its index with the exposure
            // just added and the cycle appended next.
            ReportersWells[ReportersWells.Count] = wells;
        }

        private bool CheckExposureAndSetDictionary(List<CycleDescription> cycles, out Dictionary<string, float> dictionary)
        {
            dictionary = new Dictionary<string, float>();
            foreach (var cycle in cycles)
            {
                Dictionary<string, float> expDic = ActiveWells.Single(e => e.wellName == cycle.WellName).items.ToDictionary(e => e.channel, e => (float)e.exposure);
                // Each well is compared with the previous one on that well's channels only; a
                // channel missing from the current well throws on lookup. For example FITC 100
                // then 100 passes, 100 then 200 returns false.
                if (dictionary.Count != 0)
                {
                    foreach (var key in dictionary.Keys)// the keys are FITC, cy3 etc
                    {
                        if (dictionary[key] != expDic[key])
                            return false;
                    }
                }
                dictionary = expDic;
            }
            return true;
        }
    }
}
