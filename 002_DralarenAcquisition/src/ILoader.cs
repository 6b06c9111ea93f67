using System;
using FenteRia;
using Mango.Data;
using Mango.Serialization;

namespace Dralaren.Acquisition
{
   /// <summary>
   /// Represents the stage loading equipment and is used to provide read
   /// access to state of the locations whence slides may be loaded
   /// onto the stage.
   /// </summary>
   public interface ILoader<TMaterial> : ILoaderInfo<TMaterial>, IMangoSerializable, IDisposable, IComplexSetup where TMaterial : class
   {
      /// <summary>
      /// Raised with an int argument when cassette presence changes.
      /// </summary>
      event Action<int> CassettesPresentChangedEvent;

      /// <summary>
      /// Returns true if the loader automatically reads material ids.
      /// </summary>
      bool CanReadMaterialId { get; }

      /// <summary>
      /// Performs a read of the material id on the stage. The answer will be the ID, or null if none was found.
      /// </summary>
      string ReadMaterialId();

      /// <summary>
      /// Provides the material id that was read during carriage mapping, in place on the stage.
      /// The GetMaterialIdAtXY method of the cassette does not trigger a read and so if called after 
      /// a call to a loader with a carriage/cassette argument, the value will be null in the case
      /// of a loader that can scan ids in place.
      /// In this case, the value returned by this method must be used to determine that the
      /// currently loaded material is the correct one.
      /// </summary>
      /// <param name="cassetteIndex">Index of the cassette.</param>
      /// <param name="slotIndex">Index of the slot.</param>
      string ReadAndUpdateMaterialIdInCassette(int cassetteIndex, int slotIndex);

      /// <summary>
      /// Loads the specified cassette index.
      /// </summary>
      /// <param name="cassetteIndex">Index of the cassette.</param>
      /// <param name="slot">The slot.</param>
      void Load(int cassetteIndex, int slot);

      /// <summary>
      /// Unloads the specified cassette index.
      /// </summary>
      /// <param name="cassetteIndex">Index of the cassette.</param>
      /// <param name="slot">The slot.</param>
      void Unload(int cassetteIndex, int slot);

      /// <summary>
      /// Provides an indication that the cassette slot (aka Slide Holder) should contain a slide or
      /// tuning plate but there currently is none in that cassette at that slot.
      /// </summary>
      /// <param name="cassette">The cassette.</param>
      /// <param name="slot">The slot.</param>
      void RecordMaterialMissing(int cassette, int slot);

      /// <summary>
      /// Records that the material expected on the stage was not found there.
      /// </summary>
      void RecordMaterialOnStageMissing();

      /// <summary>
      /// Determines whether the material is present at the specified cassette/slot.
      /// </summary>
      /// <param name="cassette">The cassette index.</param>
      /// <param name="slot">The slot index.</param>
      /// <returns>
      ///   <c>true</c> if material is present at the specified cassette/slot; otherwise, <c>false</c>.
      /// </returns>
      bool IsMaterialPresent(int cassette, int slot);

      /// <summary>
      /// Performs the scan to inventory the contents of a cassette and to determine where any
      /// tuning plates happen to be located.  Optionally performs the id reading (for loaders capable).
      /// </summary>
      /// <param name="cassette">The index of the cassette to be mapped.</param>
      /// <param name="readIdsInPlace">Set to slide and tuning plate ids to be read in place if true; 
      /// otherwise, read slide id only if ScanBarcodesInCassette is subsequently called.</param>
      void MapMaterialsInCassette(int cassette, bool readIdsInPlace);

      /// <summary>
      /// Scans the barcodes of the slides in the mapped cassette.  We expect this to be a relatively
      /// fast process, as the slides are presented to the barcode scanner on the way out of the cassette.
      /// </summary>
      /// <param name="cassetteIndex">Index of the cassette.</param>
      /// <exception cref="InvalidOperationException">Thrown if MapMaterialsInCassette has not been called for this cassette.</exception>
      void ScanBarcodesInCassette(int cassetteIndex);

      /// <summary>
      /// Used to look for misplaced material on the stage or a missing slide after loading
      /// or unloading a material to see what is still in the cassette.
      /// </summary>
      /// <param name="cassetteIndex">Index of the cassette.</param>
      /// <param name="slotIndex">Index of the slot.</param>
      /// <returns>
      ///   <c>true</c> if [is material in that name/slot].
      /// </returns>
      bool ReinventoryAndCheckForMaterialPresence(int cassetteIndex, int slotIndex);
   }

}
