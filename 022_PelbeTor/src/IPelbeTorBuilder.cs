/*
 * Contract for a disposable builder that targets a Tiff and directory numbers, runs via Initialize
 * and Run or Build, and exposes per-level info and temporary paths.
 */
using System;
using System.Collections.Generic;
using FenteRia;
using Mango.Tiff;

namespace PelbeTor
{
   public interface IPelbeTorBuilder : IDisposable
   {
      void Initialize(Tiff output, List<int> dirNums);
      void Run();

      PelbeTorInfo ThumbnailInfo { get; }

      List<PelbeTorInfo> Infos { get; }

      List<TempFile> SpecialPaths { get; }

      List<TempFile> TiledPaths { get; }

      int LevelCount { get; }
      void Build(Tiff output = null, List<int> dirNums = null);
   }
}
