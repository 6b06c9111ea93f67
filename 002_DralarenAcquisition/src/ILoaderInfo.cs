using FenteRia;
using Mango.Data;

namespace Dralaren.Acquisition
{
   /// <summary>
   /// Read-only view of the loader's cassettes and slots, where indices must fall within the two
   /// ranges given below.
   /// </summary>
   public interface ILoaderInfo<TSample> where TSample : class
   {
      /// <summary>
      /// The range of cassette indices accepted by the loader (e.g., [1, 2] for a dual-cassette loader).
      /// </summary>
      Range<int> CassetteIndexRange { get; }

      /// <summary>
      /// The range of slide indices within a cassette accepted by the loader (e.g., [1, 25]
      /// for a typical 25-slide cassette).
      /// </summary>
      Range<int> SlideIndexRange { get; }

      /// <summary>
      /// Cassette indices passed here are expected to lie within CassetteIndexRange.
      /// </summary>
      bool IsCassettePresent(int cassetteIndex);
      bool IsCassetteMapped(int cassetteIndex);

      /// <summary>
      /// Returns the cassette at the given location index.
      /// </summary>
      Cassette<TSample> GetCassetteAtLocation(int index);
   }
}
