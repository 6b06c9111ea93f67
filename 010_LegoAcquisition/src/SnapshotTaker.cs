/*
 * Supplies the raster acquirers for snapshot imaging. The BF acquirer passes the focus info,
 * protocol, mask, overview and label straight through. The FL acquirer picks its output type and
 * target signal counts from the task's word-format setting, the same rule slide scans use, and
 * both acquirers share ArrayPool.
 */
using System;
using Mango.Data;
using Dralaren.Acquisition;
using Scanner.Acquisition;
using Scanner.Data;

namespace Lego.Acquisition
{
    public partial class SnapshotTaker : SnapshotTakerBase<ILegoSlideScanner>
    {
        protected override IRasterAcquirer MakeRasterAcquirerBF(FocusInfo focusInfo, Scanner.Data.Protocol protocol, MonoImageWithExtent<Byte> sampleMask, RgbImageWithExtent overview, RgbImageWithExtent label)
        {
            return new RasterColAcquirerBF(
                scanner: m_scanner,
                focusInfo: focusInfo,
                protocol: protocol,
                sampleMask: sampleMask,
                overview: overview,
                label: label,
                arrayPool: ArrayPool);
        }

        protected override IRasterAcquirer MakeRasterAcquirerFL(FocusInfo focusInfo, Scanner.Data.Protocol protocol, MonoImageWithExtent<byte> sampleMask, RgbImageWithExtent overview, RgbImageWithExtent label)
        {
            // Word format gives 16-bit raw output, otherwise bytes.
            var rawImageType = Scanner.Data.TaskUtilities.SaveFLScanInWordFormat(this.m_task)
                ? TypeCode.UInt16
                : TypeCode.Byte;
            // Byte output passes a target signal count of 4095; word output passes null.
            var withMaxUntilScan =
                !Scanner.Data.TaskUtilities.SaveFLScanInWordFormat(this.m_task)
                    ? (ushort?)4095
                    : null;
            // Unlike slide scans, no scan profile is set here.
            return new RasterColAcquirerFL(
                scanner: m_scanner,
                focus: focusInfo,
                protocol: protocol,
                scanMask: sampleMask,
                overviewImage: overview,
                labelImage: label,
                outputDataType: rawImageType,
                targetSignalCounts: withMaxUntilScan,
                omitHashFromQptiff: false,
                arrayPool: ArrayPool);
        }
    }
}
