using Prinera.Fluidics;
using static Prinera.Fluidics.Instrument;
using FenteRia;

namespace AlignmentApp.Core
{
   /// <summary>
   /// Model class for a view that controls the lock state of the fluidics module's slide carrier door.
   /// </summary>
   public class DoorLockModel : BaseFluidicsModel
   {
      public DoorLockModel(IConfigurableInstrument instrument)
         : base(instrument)
      {
      }

      /// <summary>
      /// Gets whether the door is open or closed.
      /// </summary>
      public DoorState DoorState => FluidicsInstrument.DoorStatus;

      /// <summary>
      /// Unlocks the instrument's slide carrier door
      /// </summary>
      public void UnlockDoor()
      {
         Log.TraceInformation("Unlocking door");
         // Passing false releases the latch; this only unlocks and does not open the door.
         FluidicsInstrument.LatchDoor(false);
      }

      /// <summary>
      /// Locks the instrument's slide carrier door.
      /// </summary>
      public void LockDoor()
      {
         Log.TraceInformation("Locking door");
         // Passing true engages the latch.
         FluidicsInstrument.LatchDoor(true);
      }
   }
}
