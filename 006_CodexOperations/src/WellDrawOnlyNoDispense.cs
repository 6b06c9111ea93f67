using System;
using System.Linq;

using Prinera.Fluidics;

using FenteRia;

using Mango.Data;
using Mango.Serialization;

namespace CodexOperations
{
    /// <summary>
    /// A task that draws the amount of fluid from the well indicating no fluid dispensed, so it's discarded as waste.
    /// 
    /// Currently used to only draw extra reagent to wash a dispense tube.
    /// </summary>
    [MangoSerialization(SerializeAs = "WellPlateWithdrawer")]
    public partial class WellDrawOnlyNoDispense : AbstractFluidicsTask
    {
        #region -- members --

        /// <summary>
        /// Pump speed used for the draw; set from CavroPumpUtils.WellPlateDrawSpeed in the
        /// constructor and restored from "DrawSpeed" on load.
        /// </summary>
        private int m_drawSpeed;

        /// <summary>
        /// Wait after the draw, in milliseconds; it is added to the draw time and divided by 1000
        /// to give the estimate in seconds.
        /// </summary>
        private int m_drawWait;

        private Well m_well;

        #endregion

        #region -- constructors --

        /// <summary>
        /// Constructor
        /// </summary>
        public WellDrawOnlyNoDispense(IInstrument instrument, string taskName, string taskDesc, Well well, int drawAmountUl) : base(instrument, taskName, taskDesc)
        {
            // Only well plates are accepted, and a plate well is recognised solely by an
            // underscore in its name; a reservoir name without one is rejected.
            if (!well.Name.Contains("_"))
            {
                throw new ArgumentException("Can only accept Well Plates; i.e. PCR or RNASEP.");
            }

            m_well = well;
            // The draw amount is kept in the shared FluidDrawDictionary keyed by well ID rather
            // than in a field, so it goes through base.Serialize and not through the "DrawSpeed",
            // "DrawWait" or "Wellehch" items.
            FluidDrawDictionary[m_well.ID] = drawAmountUl;
            m_drawSpeed = CavroPumpUtils.WellPlateDrawSpeed;
            m_drawWait = CavroPumpUtils.WellPlateDrawWait;
        }
   
        #endregion


        #region -- public methods --------------

        /// <summary>
        /// Just a draw, then wait; draws fluid from the well plate and discards it, because no fluid is dispensed to the flowcell.
        /// </summary>
        protected override void ProcessImpl()
        {
            // Reads the amount back by well ID; the lookup fails if the dictionary has no entry
            // for this well after loading.
            int iNumUlToDraw = FluidDrawDictionary[m_well.ID];

            /*
             * This method draws the given amount of fluid from the given well at the specified speed, discards the fluid draw, and waits a specified time.
             * The well is the well plate, and the fluid draw is the reagent that is not translated into the flowcell - there is extra R1/R2/ etc for this.
             * 
             * So we are washing the dispense tube (Cannula) in the reagent here.
             */
            Log.TraceInformation($"Drawing {iNumUlToDraw} of {MICROLITERSTR} and discarding from {m_well.DisplayName}.");
            // Only a retrieve is issued and no dispense follows, so the drawn volume counts as
            // waste while the cannula is washed in the reagent.
            this.FluidicsInstrument.Retrieve(m_well, iNumUlToDraw, this.m_drawSpeed);
            // The wait honours the task's cancel token, so cancelling can end the step early.
            base.FluidicsInstrument.Sleep(this.m_drawWait, this.m_cancelToken);
        }

        /// <summary>
        /// Tries to approximate the time required for this task
        /// </summary>
        /// <returns>approx time in seconds</returns>
        protected override double CalculateEstimatedTimeSec()
        {
            // Example: if the draw takes 1500 ms and the wait is 2000 ms, the estimate is (1500 +
            // 2000) / 1000 = 3.5 seconds.
            return (EstimatedTimeCalculator.DrawOnlyTimeMsec(FluidDrawDictionary[m_well.ID], this.m_drawSpeed) + this.m_drawWait) / 1000.0;
        }

        #endregion

        #region -- Serialization --

        /// <summary>
        /// Save 'this' object as an XML file.
        /// </summary>
        /// <param name="fileName">Complete filename, including a path, to save 'this' object to.</param>
        internal void SaveToFile(string fileName)
        {
            // The root name passed here must match the one used by LoadFromFile, or a saved file
            // cannot be read back.
            Serializer.SerializeToFile(fileName, this, STRDOTNETVALUE);
        }

        /// <summary>
        /// Instantiate an object from an XML file.
        /// </summary>
        /// <param name="fileName">Complete filename, including a path, to an XML file containing the object being instantiated.</param>
        /// <returns>object made from deserializing the persisted file; null if file does not exist.</returns>
        internal static IFluidicsTask LoadFromFile(string fileName)
        {
            // Uses a parameterless constructor that is not declared in this file; it skips the
            // plate-name check, so a loaded well is never validated.
            WellDrawOnlyNoDispense instance = new WellDrawOnlyNoDispense();
            Serializer.DeserializeFromFile(fileName, instance, STRDOTNETVALUE);
            return instance;
        }

        /// <summary>
        /// Save 'this' object using a Serializer.
        /// </summary>
        /// <param name="ser"></param>
        public override void Serialize(Serializer ser)
        {
            // The version is written first so that Deserialize can read it before anything else;
            // the order of items must match Deserialize exactly.
            ser.Serialize(1, STRMANGOVALUE);
            base.Serialize(ser);
            ser.Serialize(this.m_drawSpeed, "DrawSpeed");
            ser.Serialize(this.m_drawWait, "DrawWait");
            // The item name "Wellehch" must stay as it is, or files saved earlier will no longer
            // load.
            ser.Serialize(this.m_well, "Wellehch");
        }

        /// <summary>
        /// Instantiate an object using a Deserializer.
        /// </summary>
        /// <param name="ser"></param>
        public override void Deserialize(Serializer ser)
        {
            // The version is read before the base data because Serialize wrote it first.
            int version = ser.Deserialize<int>(STRMANGOVALUE);
            base.Deserialize(ser);

            // Only version 1 is understood; any other number throws rather than loading partial
            // data.
            if (version == 1)
            {
                this.m_drawSpeed = ser.Deserialize<int>("DrawSpeed");
                this.m_drawWait = ser.Deserialize<int>("DrawWait");
                this.m_well = ser.Deserialize<Well>("Wellehch");
            }
            else
            {
                throw SerializerUtilities.MakeBadVersionException(this, version, STRDOTNETVALUE);
            }
        }

        #endregion

        #region For testing

        internal int DrawSpeedForTest { get { return this.m_drawSpeed; } }

        internal int DrawWaitForTest { get { return this.m_drawWait; } }


        #endregion
    }
}
