/*
 * Contract for a progress-reporting task that acquires MSI regions of a whole-slide scan and
 * collects warnings.
 */
using Mango.Data;

using System.Collections.Generic;

using Scanner.Data;

namespace Scanner.Acquisition
{
  public interface IMsiRegionAcquirer : IInstrumentTaskWithProgress
  {
    void SetupForProcessing(TaskItem task, WholeSlideScan scan);
    List<string> Warnings { get; }
  }
}
