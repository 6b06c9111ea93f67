using Mango.Data;

namespace Dralaren.Acquisition
{
   /// <summary>
   /// Note: Needed to add this interface because Mango.FilterPair is not an interface.
   /// </summary>
   public interface IObjectiveTunableFilterPair
   {
      /// <summary>
      /// Lets a filter pair be handled per objective through an interface.
      /// </summary>
      Objective Objective { get; }

      bool TunableFilterEngaged { get; }

      string DisplayName { get; }

      /// <summary>
      /// Redeclared so that ToString appears as part of this contract.
      /// </summary>
      string ToString();
   }

}
