/*
 * Contract for a disposable, progress-reporting raster acquirer that takes slide metadata and an
 * output path before processing, then exposes warnings and an image ID.
 */
using Mango.Data;

using System;
using System.Collections.Generic;

namespace Scanner.Acquisition
{
  public interface IRasterAcquirer : IInstrumentTaskWithProgress, IDisposable
  {
    void SetupForProcessing(string slideId, string studyName, string sampleDescription, string barCode, string path, string altMessage = "");
    List<string> Warnings { get; }
    Guid ImageID { get; }
  }
}
