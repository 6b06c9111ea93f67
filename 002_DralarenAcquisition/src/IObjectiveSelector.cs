/*
 * Separates reading the available and current objectives from a serializable control interface
 * that selects or defines objectives.
 */
using Mango.Data;
using Mango.Serialization;

namespace Dralaren.Acquisition
{
   public interface IObjectiveSelector
   {
      bool IsObjectiveSelectorAutomated { get; }
      Objective[] AvailableObjectives { get; set; }
      Objective CurrentObjective { get; }
   }

   public interface IObjectiveSelectorControl : IObjectiveSelector, IMangoSerializable
   {
      void SetCurrentObjective(Objective selection);
      void DefineObjective(Objective objective);
   }
}
