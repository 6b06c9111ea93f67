/*
 * Contract for a progress-reporting task that is set up with a task plus overview and label
 * images, then produces a whole-slide scan and warnings.
 */
using Mango.Data;

using System.Collections.Generic;

using Scanner.Data;

namespace Scanner.Acquisition
{
  public interface IScanAcquirer : IInstrumentTaskWithProgress
  {
    void SetupForProcessing(TaskItem task, RgbImageWithExtent bfOverview, RgbImageWithExtent labelImage);
    WholeSlideScan Scan { get; }
    List<string> Warnings { get; }
    bool SkipPostProcessingForTest { get; }
  }
}
