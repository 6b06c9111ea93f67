using System;
using System.Linq;
using FenteRia;
using Mango.Data;

namespace Dralaren.Acquisition
{
    public abstract partial class SlideScannerBase<TScope, TStage, TLoader, TMaterial>
    {
        /// <summary>
        /// Overrides put the hardware in a state where the objective turret can turn.
        /// </summary>
        protected virtual void MakeSafeForObjectiveChange()
        {
        }

        /// <summary>
        /// Selects the mounted objective with the given name, making the hardware safe first when
        /// the objective actually changes. Throws ConfigurationException when no mounted objective
        /// has that name.
        /// </summary>
        public void SelectObjective(string objectiveName)
        {
            var objective = ScopeInfo.Objectives.FirstOrDefault(p => NameHelpers.NamesMatch(p.Name, objectiveName));
            if (objective == null)
            {
                throw new ConfigurationException(string.Format("Objective {0} is not installed on the scope", objectiveName));
            }
            if (!objective.Equals(ScopeInfo.CurrentObjective))
            {
                MakeSafeForObjectiveChange();
                Scope.SelectObjective(objective);
            }
        }

        public void SetFLShutterState(ShutterState state)
        {
            Scope.SetFLShutterState(state);
            ConfigureForFLShutterState(state);
        }

        /// <summary>
        /// Passes the emergency on to every device; one device failing to take it does not keep
        /// it from the others.
        /// </summary>
        public void ReportEmergency()
        {
            Log.TraceError("Emergency reported to the slide scanner.");
            foreach (var dev in ComplexSetupDevices)
            {
                try
                {
                    dev.ReportEmergency();
                }
                catch (Exception e)
                {
                    Log.TraceError("A device failed to take the emergency report", e);
                }
            }
        }
    }
}
