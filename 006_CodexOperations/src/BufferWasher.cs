/*
 * Runs one task that pulls a volume from the instrument's buffer bottle and pushes the same volume
 * out of the waste port. The constructor stores that volume in the base draw and dispense
 * dictionaries under the bottle and port IDs, and copies the draw speed, draw wait and dispense
 * speed from CavroPumpUtils. ProcessImpl and CalculateEstimatedTimeSec read these back, and
 * Serialize and Deserialize carry the three pump settings under version 1.
 */
using Prinera.Fluidics;
using FenteRia;
using Mango.Serialization;
using System;

namespace CodexOperations
{
    /// <summary>
    /// Withdraw amount from buffer bottle and dispense to waste port
    /// </summary>
    [MangoSerialization(SerializeAs = "BufferWasher")]
    public partial class BufferWasher : AbstractFluidicsTask
    {
        private int m_drawSpeed;
        private int m_drawWait;
        private int m_dispenseSpeed;

        /// <summary>
        /// Constructor
        /// </summary>
        public BufferWasher(IInstrument instrument, string taskName, string taskDesc, int drawAmountUl) : 
                                                                 base(instrument, taskName, taskDesc)
        {
            // Both dictionaries get the same drawAmountUl, so draw and dispense volumes start out
            // equal.
            FluidDrawDictionary[FluidicsInstrument.BufferBottle.ID] = drawAmountUl;
            FluidDispenseDictionary[FluidicsInstrument.WastePort.ID] = drawAmountUl;

            // The values are copied now, so later changes to CavroPumpUtils or its config do not
            // reach this task.
            m_drawSpeed = CavroPumpUtils.BufferBottleDrawSpeed;
            m_drawWait = CavroPumpUtils.BufferBottleDrawWait;
            m_dispenseSpeed = CavroPumpUtils.WastePortDispenseSpeed;
        }

        protected override void ProcessImpl()
        {
            var drawAmountUl = FluidDrawDictionary[FluidicsInstrument.BufferBottle.ID];
            Log.TraceInformation(string.Format("Washer pump drawing {1} {2} from {0}.", "Buffer Bottle", drawAmountUl, MICROLITERSTR));
            FluidicsInstrument.RetrieveReagent(FluidicsInstrument.BufferBottle, drawAmountUl, m_drawSpeed);
            FluidicsInstrument.Sleep(m_drawWait, m_cancelToken);

            // The dispense reuses the drawn amount rather than the dispense dictionary entry.
            FluidicsInstrument.DisposeToWastePort(drawAmountUl, m_dispenseSpeed);
        }

        protected override double CalculateEstimatedTimeSec()
        {
            var drawAmountUl = FluidDrawDictionary[FluidicsInstrument.BufferBottle.ID];
            var dispenseAmountUl = FluidDispenseDictionary[FluidicsInstrument.WastePort.ID];

            // The draw wait is added in milliseconds before dividing by 1000; a wait of 3000 adds
            // 3 seconds.
            double totalTimeSec = EstimatedTimeCalculator.DrawAndDispenseTimeMsec(drawAmountUl,
                                                      m_drawSpeed, dispenseAmountUl, m_dispenseSpeed, true) + m_drawWait;
            totalTimeSec = totalTimeSec / 1000.0;
            return totalTimeSec;
        }

        internal void SaveToFile(string filename) 
                { Serializer.SerializeToFile(filename, this, VersionStr); }

        internal static IFluidicsTask LoadFromFile(string filename)
        {
            // Creates an empty instance and lets Deserialize fill it from the file.
            var local = new BufferWasher();
            Serializer.DeserializeFromFile(filename, local, VersionStr);
            return local;
        }

        public override void Serialize(Serializer ser)
        {
            const int VER = 1;
            // The version is written first and base fields before the three settings; Deserialize
            // reads in that same order and throws for any version other than 1.
            ser.Serialize(VER, VersionStr);
            base.Serialize(ser);

            ser.Serialize(m_drawSpeed, "DrawSpeed");
            ser.Serialize(m_drawWait, "DrawWait");
            ser.Serialize(m_dispenseSpeed, "DispenseSpeed");
        }

        public override void Deserialize(Serializer ser)
        {
            int loader = ser.Deserialize<int>(VersionStr);
            base.Deserialize(ser);
            if (loader == 1)
            {
                m_drawSpeed = ser.Deserialize<int>("DrawSpeed");
                m_drawWait = ser.Deserialize<int>("DrawWait");
                m_dispenseSpeed = ser.Deserialize<int>("DispenseSpeed");
            }
            else
            {
                throw SerializerUtilities.MakeBadVersionException(this, loader, VersionStr);
            }
        }

        internal int DrawSpeedForTest => m_drawSpeed;
        internal int DrawWaitForTest => m_drawWait;
        internal int DispenseSpeedForTest => m_dispenseSpeed;
    }
}
