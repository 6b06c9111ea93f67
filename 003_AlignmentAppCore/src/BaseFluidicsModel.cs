using Prinera.Fluidics;

namespace AlignmentApp.Core
{
   /// <summary>
   /// Common base for the fluidics part of the AlignmentApp.
   /// </summary>
   public class BaseFluidicsModel
   {
      #region Construction

      /// <summary><inheritdoc cref="BaseFluidicsModel"/></summary>
      /// <param name="instrument"><inheritdoc cref="IConfigurableInstrument"/></param>
      public BaseFluidicsModel(IConfigurableInstrument instrument)
      {
         // Every derived fluidics model talks to the hardware through this one instance.
         FluidicsInstrument = instrument;
      }
      #endregion Construction

      /// <summary>
      /// Get the fluidics instrument through which all communication will be done.
      /// </summary>
      protected IConfigurableInstrument FluidicsInstrument { get; }
   }
}
