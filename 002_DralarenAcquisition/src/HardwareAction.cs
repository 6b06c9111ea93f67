namespace Dralaren.Acquisition
{
   /// <summary>
   /// Kinds of physical change to the instrument.
   /// </summary>
   public enum HardwareAction
   {
      ObjectiveChange,
      LoadOrUnload,
      DoorOpen,
      CondenserChange
   }
}
