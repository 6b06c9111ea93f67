/*
 * Tares a fluidics weight station and then checks the net bottle weights. Tare stores each
 * bottle's currently sensed voltage as its nominal voltage. UpdateWeights reads net weights into
 * the weight properties, and the in-range checks and AllInRange compare their size against a
 * configured limit. The layout version decides which bottles are used: buffer and waste always,
 * then water and DMSO for layout 1 or Cab1 and Cab2 for layout 2. Tare and UpdateWeights throw
 * ArgumentException for any other layout.
 */
using System;
using Prinera.Fluidics;
using FenteRia;

namespace AlignmentApp.Core
{
    public class WeightStationTareModel : BaseFluidicsModel
    {
        /// <summary>
        /// Read once at construction, so an existing model does not see a later change to the
        /// instrument's layout.
        /// </summary>
        private readonly int _layoutVersion;
        /// <summary>
        /// Largest absolute net weight still counted as in range, read from configuration with 100
        /// passed as the fallback value.
        /// </summary>
        private readonly int _valveForbidDrop = ConfigUtils.Get("weightStationTare_valveForbidFlow", 100);

        private double _weightBuffer;
        private double _weightDIWater;
        private double _weightDmso;
        private double _weightWaste;
        private double _weightCab1;
        private double _weightCab2;

        public WeightStationTareModel(IConfigurableInstrument instrument)
            : base(instrument)
        {
            _layoutVersion = instrument.LayoutVersion;
        }

        public int LayoutVersion => _layoutVersion;

        public double WeightBuffer
        {
            get => _weightBuffer;
            internal set => _weightBuffer = value;
        }

        public double WeightDIWater
        {
            get => _weightDIWater;
            internal set => _weightDIWater = value;
        }

        public double WeightDmso
        {
            get => _weightDmso;
            internal set => _weightDmso = value;
        }

        public double WeightWaste
        {
            get => _weightWaste;
            internal set => _weightWaste = value;
        }

        public double WeightCab1
        {
            get => _weightCab1;
            internal set => _weightCab1 = value;
        }

        public double WeightCab2
        {
            get => _weightCab2;
            internal set => _weightCab2 = value;
        }

        /// <summary>
        /// These use the absolute value, so a negative reading is judged the same as a positive
        /// one; with a limit of 100, -100 is in range and 100.5 is not.
        /// </summary>
        public bool IsBufferWeightInRange => Math.Abs(WeightBuffer) <= _valveForbidDrop;
        public bool IsDIWaterWeightInRange => Math.Abs(WeightDIWater) <= _valveForbidDrop;
        public bool IsDmsoWeightInRange => Math.Abs(WeightDmso) <= _valveForbidDrop;
        public bool IsWasteWeightInRange => Math.Abs(WeightWaste) <= _valveForbidDrop;
        public bool IsCab1WeightInRange => Math.Abs(WeightCab1) <= _valveForbidDrop;
        public bool IsCab2WeightInRange => Math.Abs(WeightCab2) <= _valveForbidDrop;

        public bool AllInRange
        {
            get
            {
                // Buffer and waste count for every layout. Any layout other than 1 is checked
                // against the Cab bottles here, although Tare and UpdateWeights throw for layouts
                // other than 1 and 2.
                var val = IsBufferWeightInRange && IsWasteWeightInRange;
                if (LayoutVersion == 1)
                    val = val && IsDIWaterWeightInRange && IsDmsoWeightInRange;
                else
                    val = val && IsCab1WeightInRange && IsCab2WeightInRange;
                return val;
            }
        }

        public void Tare()
        {
            Log.TraceInformation("WeightStationTare: Tare - Setting nominal voltage for all supply and non-supply bottles");

            // Buffer and waste are set before the layout switch, so with an invalid layout their
            // nominal voltages have already changed when the exception is thrown.
            FluidicsInstrument.SetNominalVoltage(FluidicsInstrument.BufferBottle, FluidicsInstrument.SensedVoltage(FluidicsInstrument.BufferBottle));
            FluidicsInstrument.SetNominalVoltage(FluidicsInstrument.WasteBottle, FluidicsInstrument.SensedVoltage(FluidicsInstrument.WasteBottle));
            switch (LayoutVersion)
            {
                case 1:
                    FluidicsInstrument.SetNominalVoltage(FluidicsInstrument.WaterBottle, FluidicsInstrument.SensedVoltage(FluidicsInstrument.WaterBottle));
                    FluidicsInstrument.SetNominalVoltage(FluidicsInstrument.DmsoBottle, FluidicsInstrument.SensedVoltage(FluidicsInstrument.DmsoBottle));
                    break;
                case 2:
                    FluidicsInstrument.SetNominalVoltage(FluidicsInstrument.Cab1Bottle, FluidicsInstrument.SensedVoltage(FluidicsInstrument.Cab1Bottle));
                    FluidicsInstrument.SetNominalVoltage(FluidicsInstrument.Cab2Bottle, FluidicsInstrument.SensedVoltage(FluidicsInstrument.Cab2Bottle));
                    break;
                default:
                    throw new ArgumentException($"Invalid Layout Version={LayoutVersion}");
            }
        }

        public void UpdateWeights()
        {
            // Only the bottles of the current layout are refreshed; the other pair keeps its last
            // value, which AllInRange ignores.
            WeightBuffer = FluidicsInstrument.NetWeight(FluidicsInstrument.BufferBottle);
            WeightWaste = FluidicsInstrument.NetWeight(FluidicsInstrument.WasteBottle);
            switch (LayoutVersion)
            {
                case 1:
                    WeightDIWater = FluidicsInstrument.NetWeight(FluidicsInstrument.WaterBottle);
                    WeightDmso = FluidicsInstrument.NetWeight(FluidicsInstrument.DmsoBottle);
                    break;
                case 2:
                    WeightCab1 = FluidicsInstrument.NetWeight(FluidicsInstrument.Cab1Bottle);
                    WeightCab2 = FluidicsInstrument.NetWeight(FluidicsInstrument.Cab2Bottle);
                    break;
                default:
                    throw new ArgumentException($"Invalid Layout Version={LayoutVersion}");
            }
        }

        public void InitializeAndHome()
        {
            // Initialize is skipped when the instrument already reports itself initialized, but
            // homing runs every time.
            if (!FluidicsInstrument.IsInitialized)
            {
                FluidicsInstrument.Initialize();
            }

            FluidicsInstrument.MoveToHome();
        }

        public void ShutdownInstrument()
        {
            FluidicsInstrument.Shutdown();
        }
    }
}
