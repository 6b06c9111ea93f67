/*
 * Draws one CAB 2 volume into the pump and delivers it to a sample chamber as N dispenses: a first
 * volume, then N-1 equal later volumes, each followed by an incubation sleep. Only the total draw,
 * first volume, count and incubation are stored. The later volume is recomputed from them whenever
 * it is needed. CalculateEstimatedTimeSec builds the same dispense-and-wait sequence that
 * ProcessImpl runs. Serialization writes version 2, and version-1 data, which lacks incubation and
 * first volume, gets defaults after loading.
 */
using System;
using System.Collections.Generic;
using Prinera.Fluidics;
using FenteRia;
#pragma warning disable 0618
namespace CodexOperations
{

    /// <summary>
    ///  Draw from cab bottle in one step and dispense first user-specified volume and  (N-1) * residual dispenses in total N dispenses 
    /// </summary>
    using Mango.Serialization;
    [MangoSerialization(SerializeAs = "TransferCAB2ToSample")]
    public partial class TransferCAB2ToSample : AbstractFluidicsTask
    {
        private int m_drawSpeed;
        private int m_drawWait;
        private int m_dispenseSpeed;
        /// <summary>
        /// The constructor requires at least 1. The count minus one is the divisor for the later
        /// volume and the number of incubation sleeps.
        /// </summary>
        private int m_numDispenses;
        /// <summary>
        /// Held in seconds and multiplied by 1000 wherever Sleep or the estimate needs
        /// milliseconds.
        /// </summary>
        private int m_incubationSec;
        /// <summary>
        /// Volume of the first dispense, which is not followed by an incubation sleep.
        /// </summary>
        private int m_initDispense;
        private SampleChamber m_sampleChamber;

        /// <summary>
        /// The volumes must add up exactly: a draw of 250 with a first volume of 100, later volumes
        /// of 50 and 4 dispenses passes, since 100 + 50 × 3 = 250, while a draw of 260 throws.
        /// </summary>
        public TransferCAB2ToSample(IInstrument instrument, string taskName, string taskDesc, int drawVolumeUl, int firstDispenseVolumeUl,
                                    int subsequentDispenseVolumeUl, int numDispenses, int incubationSec, SampleChamber sampleChamber)
          : base(instrument, taskName, taskDesc)
        {
            if (numDispenses <= 0)
                throw new ArgumentOutOfRangeException("Set number of dispenses to at least 1");
            if (incubationSec < 0)
                throw new ArgumentOutOfRangeException("Set incubation time to nonnegative");
            if (drawVolumeUl != firstDispenseVolumeUl + subsequentDispenseVolumeUl * (numDispenses - 1))
                throw new ArgumentOutOfRangeException("The draw volume for a varied dispensing" +
                                                      " has to equal exactly the first dispense volume plus" +
                                                      " additional dispense time number of dispenses");

            m_initDispense = firstDispenseVolumeUl;
            m_incubationSec = incubationSec;

            this.FluidDrawDictionary[FluidicsInstrument.Cab2Bottle.ID] = drawVolumeUl;
            // By the check above this equals drawVolumeUl. The later volume itself is not kept,
            // only this total.
            this.FluidDispenseDictionary[sampleChamber.ID] = firstDispenseVolumeUl +
                                                                     subsequentDispenseVolumeUl * (numDispenses - 1);
            m_sampleChamber = sampleChamber;
            m_drawSpeed = CavroPumpUtils.CABDrawSpeed;
            m_drawWait = CavroPumpUtils.CAB2DrawWait;
            m_dispenseSpeed = CavroPumpUtils.SampleDispenseSpeed;
            m_numDispenses = numDispenses;
        }

        /// <summary>
        /// Returns the whole draw volume stored for the CAB 2 bottle, which is used as the single
        /// draw.
        /// </summary>
        private int SubsequentDispenseVol_ul()
        { return FluidDrawDictionary[FluidicsInstrument.Cab2Bottle.ID]; }

        /// <summary>
        /// Recovers the later volume from the stored totals with integer division: (250 - 100) / (4
        /// - 1) = 50. With one dispense it returns 0 and never divides. With constructor-checked
        /// values the division is exact.
        /// </summary>
        private int CalcSubsequentDispenseVolUl()
        {
            int subDraw = 0;
            if (m_numDispenses > 1)
            {
                int drawVol = SubsequentDispenseVol_ul();
                subDraw = (drawVol - m_initDispense) / (m_numDispenses - 1);
            }
            return subDraw;
        }

        /// <summary>
        /// The log line gives the whole draw, the first volume and, for more than one dispense, the
        /// later volume, its count and the incubation.
        /// </summary>
        protected override void ProcessImpl()
        {
            string message = string.Format(("Transfer {0} {1} {2} from"),
                                           ("CAB 2 Reagent"), SubsequentDispenseVol_ul(), MICROLITERSTR) +
            FluidicsInstrument.Cab2Bottle.DisplayName + " to " + string.Format(("{0} {1} to {2}")
                                                                              , m_initDispense, MICROLITERSTR,
                                                                              m_sampleChamber.DisplayName);
            if (m_numDispenses > 1)
            {
                message += string.Format((" and then residual {0} {1}"), CalcSubsequentDispenseVolUl(), MICROLITERSTR) +
                           string.Format((" for {0} additions"), (m_numDispenses - 1)) +
                           string.Format((" with {0} sec incubation between."), m_incubationSec);
            }
            else
                message += ".";
            Log.TraceInformation(message);

            // The full volume is drawn once, before any dispense.
            FluidicsInstrument.RetrieveReagent(FluidicsInstrument.Cab2Bottle,
                                               SubsequentDispenseVol_ul(), m_drawSpeed);
            FluidicsInstrument.Sleep(m_drawWait, m_cancelToken);
            for (int i = 0; i < m_numDispenses; i++)
            {
                // Cancellation is checked before every dispense, and the incubation Sleeps also
                // take the token.
                CancelIfRequested();
                if (i == 0)
                    FluidicsInstrument.Dispense(m_sampleChamber, m_initDispense, m_dispenseSpeed);
                else
                {
                    FluidicsInstrument.Dispense(m_sampleChamber, CalcSubsequentDispenseVolUl(), m_dispenseSpeed);
                    // The sleep follows every later dispense, including the last one, so 4
                    // dispenses with 30 s incubation add 90 s of waiting.
                    FluidicsInstrument.Sleep(m_incubationSec * 1000, m_cancelToken);
                }
            }
        }

        /// <summary>
        /// Mirrors ProcessImpl: the first entry has no wait, and each later entry carries the
        /// incubation. For the 250/100/4/30 s example the list is (100, 0) followed by three (50,
        /// 30000) entries, and the draw wait is then added before converting to seconds.
        /// </summary>
        protected override double CalculateEstimatedTimeSec()
        {
            var volAndWaitAfterMsec = new List<(int volUl, int waitAfterMsec)>();

            int msecStandby = m_incubationSec * 1000;

            volAndWaitAfterMsec.Add((m_initDispense, 0));
            for (int i = 1; i < m_numDispenses; i++)
            {
                volAndWaitAfterMsec.Add((CalcSubsequentDispenseVolUl(), msecStandby));
            }
            double est = (EstimatedTimeCalculator.DrawAndVaryDispenseTimeMsec(SubsequentDispenseVol_ul(),
                                                                              m_drawSpeed,
                                                                              volAndWaitAfterMsec,
                                                                              m_dispenseSpeed) +
                                                                       m_drawWait) / 1000.0;
            return est;
        }

        internal void SaveToFile(string filepath)
        {
            Serializer.SerializeToFile(filepath, this, ("TransferCAB2ToSample"));
        }

        internal static IFluidicsTask LoadFromFile(string filepath)
        {
            var obj = new TransferCAB2ToSample();
            Serializer.DeserializeFromFile(filepath, obj, ("TransferCAB2ToSample"));
            return obj;
        }
        /// <summary>
        /// The version-2-only keys are written right after the base data, matching where
        /// Deserialize reads them inside its version branch.
        /// </summary>
        public override void Serialize(Serializer ser)
        {
            ser.Serialize(2, ("Version"));
            base.Serialize(ser);
            ser.Serialize(m_incubationSec, ("IncubationSec"));
            ser.Serialize(m_initDispense, ("InitDispense"));
            ser.Serialize(m_drawSpeed, ("DrawSpeed"));
            ser.Serialize(m_drawWait, ("DrawWait"));
            ser.Serialize(m_numDispenses, ("NumDispenses"));
            ser.Serialize(m_dispenseSpeed, ("DispenseSpeed"));
            ser.Serialize(m_sampleChamber, ("SampleChamber"));
        }
        /// <summary>
        /// Version 1 data has no IncubationSec or InitDispense keys, so that branch reads nothing
        /// extra.
        /// </summary>
        public override void Deserialize(Serializer ser)
        {
            int version = ser.Deserialize<int>("Version");
            base.Deserialize(ser);

            // Version 1 deserialization
            if (version == 1)
            { }
            // Version 2 deserialization 
            else if (version == 2)
            {
                m_incubationSec = ser.Deserialize<int>("IncubationSec");
                m_initDispense = ser.Deserialize<int>("InitDispense");
            }
            // Throw when the version is not known
            else
            {
                throw SerializerUtilities.MakeBadVersionException(
                    this, version, ("TransferCAB2ToSample"));
            }

            // These keys exist in both versions and are read after the branch. The version-1
            // defaults below come last because they need the count and chamber loaded here.
            m_drawSpeed = ser.Deserialize<int>("DrawSpeed");
            m_drawWait = ser.Deserialize<int>("DrawWait");
            m_numDispenses = ser.Deserialize<int>("NumDispenses");
            m_dispenseSpeed = ser.Deserialize<int>("DispenseSpeed");
            m_sampleChamber = ser.Deserialize<SampleChamber>("SampleChamber");

            // For version 1, provide default values that match the original behavior:
            // No incubation and the volume from 'subsequent dispense' equal the initial dispense
            if (version == 1)
            {
                m_incubationSec = 0; /// no incubation
                // The guard keeps a zero count from dividing by zero, and in that case
                // m_initDispense is left as it was.
                if (m_numDispenses >= 1)
                {
                    // An even split is assumed: for example, 300 over 3 dispenses gives a first
                    // volume of 100, and the later volume then also works out to (300 - 100) / 2 =
                    // 100. With a single dispense the first volume is the whole volume.
                    m_initDispense = FluidDispenseDictionary[m_sampleChamber.ID] / m_numDispenses;
                }
            }
        }

        internal int DrawSpeedForTest { get => m_drawSpeed; }
        internal int DrawWaitForTest { get => m_drawWait; }
        internal int DispenseSpeedForTest { get => m_dispenseSpeed; }
        internal int NumDispensesForTest { get => m_numDispenses; }
        internal int InitialDispenseForTest { get => m_initDispense; }
        internal int IncubationMsecForTest { get => m_incubationSec; }
        internal SampleChamber SampleChamberForTest { get => m_sampleChamber; }
        /// <summary>
        /// Computed on each call from the stored totals, not read from a field.
        /// </summary>
        internal int SubsequentDispenseVolUlForTest { get => CalcSubsequentDispenseVolUl(); }
    }
}
