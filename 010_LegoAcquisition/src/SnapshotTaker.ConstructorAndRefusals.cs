using System;
using System.Collections.Generic;
using FenteRia;
using Dralaren.Acquisition;
using Scanner.Acquisition;
using Scanner.Data;

namespace Lego.Acquisition
{
    public partial class SnapshotTaker
    {
        /// <summary>Snapshot of the current field; fluorescence uses the scanner's LED power as the Codex scan does.</summary>
        public SnapshotTaker(ILegoSlideScanner scanner, SnapshotTaskItem task, string focusBandName, ArrayPool<byte> arrayPool)
            : base(scanner, task, focusBandName, FLPowerSelection.eNoAPF, arrayPool, "Snapshot", "Takes a snapshot of the current field.")
        {
        }

        /// <summary>This scanner has no multispectral region acquisition, so MSI snapshots are refused.</summary>
        protected override MsiAcquisitionImplBase<ILegoSlideScanner> CreateMsiHelper(MsiRegion region, string focusBandName, string barcodeText, out List<string> warnings)
        {
            throw new NotSupportedException("Multispectral snapshots are not supported on this scanner.");
        }

        /// <summary>Post-processing runs as separate tasks of the run, never inside a snapshot, so a snapshot asking for it is refused.</summary>
        protected override void PerformScanPostProcessing()
        {
            throw new NotSupportedException("Snapshots on this scanner cannot be post-processed.");
        }
    }
}
