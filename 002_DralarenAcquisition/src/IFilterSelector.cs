/*
 * Splits filter selection into a read-only view of the excitation and emission filter lists and a
 * Mango-serializable control interface that sets and defines filters.
 */
using Mango.Data;
using Mango.Serialization;

namespace Dralaren.Acquisition
{
   public interface IFilterSelector
   {
      bool IsFilterSelectorAutomated { get; }
      bool FiltersMustShareIndex { get; }

      ExcitationFilter[] ExcitationFilters { get; }
      EmissionFilter[] EmissionFilters { get; }
   }


   public interface IFilterSelectorControl : IFilterSelector, IMangoSerializable
   {
      void SetCurrentFilterPair(FilterPair filterPair);
      void DefineFilterPair(FilterPair filterPair);

      void SetExcitationFilters(ExcitationFilter[] filters);
      void SetEmissionFilters(EmissionFilter[] filters);

   }
}
