/*
 * Lists hardware action names as plain enum values with no behavior attached.
 */
namespace Dralaren.Acquisition
{
   public enum HardwareAction
   {
      haChangeObjective,
      haLoadUnload,
      haOpenDoor,
      haChangeCondenser,
      ActionAutoFocus,
      LoadNewSlide,
      Low,
      ProteinFlowcellOverview,
      ReturnToSafety,
      SlideExchange
   }
}
