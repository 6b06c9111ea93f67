using System;
using System.Linq;

using Prinera.Fluidics;

using FenteRia;

using Mango.Data;
using Mango.Serialization;

namespace CodexOperations
{
    /// <summary>
    /// Defines a fluidics task that will zero the pump by going to the Reservoir
    /// </summary>
    [MangoSerialization(SerializeAs = "ZeroPumpToReservoirTask")]
    public partial class ZeroPumpToReservoirTask : AbstractFluidicsTask
    {
        #region -- Members --
        /// <summary>
        /// Well or other location of the reservoir to move the pump to
        /// </summary>
        private Well m_reservoirWell;

        /// <summary>
        /// The ID of the backfill vessel to be attached
        /// </summary>
        private string m_backfillBottleID;

        // IMangoSerialization member names
        private readonly string ITEM_RESERVOIR_WELL = "ResWell";
        /// <summary>
        /// Item names are part of the file format; renaming one breaks files saved earlier.
        /// </summary>
        private readonly string ITEM_BOTTLE_ID = "BottleID";
        #endregion

        #region -- Constructors --
        /// <summary>
        /// Initializes a new instance of the <see cref="ZeroPumpToReservoirTask"/> class.
        /// </summary>
        /// <param name="instrument">The instrument interface.</param>
        /// <param name="resWell">Well which has the location to move the pump to.</param>
        /// <param name="backfillBottleID">The ID of the backfill vessel to be attached.</param>
        public ZeroPumpToReservoirTask(IInstrument instrument, Well resWell, string backfillBottleID) :
            base(instrument, "Priming", $"Prime: From pump to {resWell}")
        {
            // A reservoir is recognised only by "RESERVOIR" in its name, and the check is
            // case-sensitive.
            if (!resWell.Name.Contains("RESERVOIR"))
            {
                throw new ArgumentException("Must be a reservoir");
            }
            // The backfill bottle ID is stored unchecked and may be null.
            this.m_reservoirWell = resWell;
            this.m_backfillBottleID = backfillBottleID;
        }
        /// <summary>
        /// Instantiate for [de]serialization.
        /// </summary>
        private ZeroPumpToReservoirTask() { }
        #endregion

        #region -- methods --
        /// <summary>
        /// Move the pump to the given well.
        /// </summary>
        protected override void ProcessImpl()
        {
            // The name is logged rather than the description, which embeds resWell through its
            // ToString.
            Log.TraceInformation("ZeroPump to " + this.m_reservoirWell.Name);
            // Zeroing uses the reservoir well together with the backfill bottle ID.
            this.FluidicsInstrument.ZeroPump(this.m_reservoirWell, this.m_backfillBottleID);
        }

        /// <summary>
        /// Tries to approximate the time required for this task
        /// </summary>
        /// <returns>approx time in seconds</returns>
        protected override double CalculateEstimatedTimeSec()
        {
            // The estimate passes the reservoir well to the calculator, unlike the waste variant,
            // which does not.
            return EstimatedTimeCalculator.ZeroPumpTimeMsec(this.FluidicsInstrument, this.m_reservoirWell) / 1000.0;
        }
        #endregion

        #region Serialization

        /// <summary>
        /// Save 'this' object as an XML file.
        /// </summary>
        /// <param name="fileName">Complete filename, including a path, to save 'this' object to.</param>
        internal void SaveToFile(string fileName)
        {
            // Unlike the well-draw task, the root name here is the class name written as a
            // literal.
            Serializer.SerializeToFile(fileName, this, "ZeroPumpToReservoirTask");
        }

        /// <summary>
        /// Instantiate an object from an XML file.
        /// </summary>
        /// <param name="fileName">Complete filename, including a path, to an XML file containing the object being instantiated.</param>
        /// <returns>object made from deserializing the persisted file; null if file does not exist.</returns>
        internal static IFluidicsTask LoadFromFile(string fileName)
        {
            // The private constructor skips the reservoir-name check, so a loaded well is not
            // validated.
            ZeroPumpToReservoirTask instance = new ZeroPumpToReservoirTask();
            Serializer.DeserializeFromFile(fileName, instance, "ZeroPumpToReservoirTask");
            return instance;
        }

        /// <summary>
        /// Save 'this' object using a Serializer.
        /// </summary>
        /// <param name="ser"></param>
        public override void Serialize(Serializer ser)
        {
            // The order of items must mirror Deserialize: version, then base data, then the well
            // and the bottle ID.
            ser.Serialize(1, STRMANGOVALUE);
            base.Serialize(ser);
            ser.Serialize(this.m_reservoirWell, this.ITEM_RESERVOIR_WELL);
            ser.Serialize(this.m_backfillBottleID, this.ITEM_BOTTLE_ID);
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

            // Only version 1 is understood; any other version throws.
            if (version == 1)
            {
                this.m_reservoirWell = ser.Deserialize<Well>(this.ITEM_RESERVOIR_WELL);
                this.m_backfillBottleID = ser.Deserialize<string>(this.ITEM_BOTTLE_ID);
            }
            else
            {
                throw SerializerUtilities.MakeBadVersionException(this, version, "ZeroPumpToReservoirTask");
            }
        }
        #endregion
    }
    /// <summary>
    /// Defines a fluidics task that will zero the pump by going to the Waste
    /// </summary>
    [MangoSerialization(SerializeAs = "ZeroPumpToWasteTask")]
    public partial class ZeroPumpToWasteTask : AbstractFluidicsTask
    {
        #region -- Members --
        /// <summary>
        /// The ID of the backfill vessel to be attached
        /// </summary>
        private string m_backfillBottleID;

        // IMangoSerialization member names
        private readonly string ITEM_BOTTLE_ID = "BottleID";
        #endregion

        #region -- Constructors --
        /// <summary>
        /// Initializes a new instance of the <see cref="ZeroPumpToWasteTask"/> class.
        /// </summary>
        /// <param name="instrument">The instrument interface.</param>
        /// <param name="backfillBottleID">The ID of the backfill vessel to be attached.</param>
        public ZeroPumpToWasteTask(IInstrument instrument, string backfillBottleID) :
            base(instrument, "Priming", "Move Pump to WASTE")
        {
            // No location is stored; the waste port is taken from the instrument when the step
            // runs.
            this.m_backfillBottleID = backfillBottleID;
        }
        /// <summary>
        /// Instantiate for [de]serialization.
        /// </summary>
        private ZeroPumpToWasteTask() { }
        #endregion

        #region -- methods --
        /// <summary>
        /// Move the pump to the waste port.
        /// </summary>
        protected override void ProcessImpl()
        {
            Log.TraceInformation("ZeroPump to WASTE");
            // The instrument's WastePort is read at run time, so the saved task does not record
            // which port is used.
            this.FluidicsInstrument.ZeroPump(this.FluidicsInstrument.WastePort, this.m_backfillBottleID);
        }

        /// <summary>
        /// Tries to approximate the time required for this task
        /// </summary>
        /// <returns>approx time in seconds</returns>
        protected override double CalculateEstimatedTimeSec()
        {
            // The calculator is called without a well, which is the waste form of the estimate.
            return EstimatedTimeCalculator.ZeroPumpTimeMsec(this.FluidicsInstrument) / 1000.0;
        }
        #endregion

        #region Serialization

        /// <summary>
        /// Save 'this' object as an XML file.
        /// </summary>
        /// <param name="fileName">Complete filename, including a path, to save 'this' object to.</param>
        internal void SaveToFile(string fileName)
        {
            // The root name must match the one in LoadFromFile.
            Serializer.SerializeToFile(fileName, this, "ZeroPumpToWasteTask");
        }

        /// <summary>
        /// Instantiate an object from an XML file.
        /// </summary>
        /// <param name="fileName">Complete filename, including a path, to an XML file containing the object being instantiated.</param>
        /// <returns>object made from deserializing the persisted file; null if file does not exist.</returns>
        internal static IFluidicsTask LoadFromFile(string fileName)
        {
            // The private constructor leaves the bottle ID unset until Deserialize fills it.
            ZeroPumpToWasteTask instance = new ZeroPumpToWasteTask();
            Serializer.DeserializeFromFile(fileName, instance, "ZeroPumpToWasteTask");
            return instance;
        }

        /// <summary>
        /// Save 'this' object using a Serializer.
        /// </summary>
        /// <param name="ser"></param>
        public override void Serialize(Serializer ser)
        {
            // The version is written first, then the base data, then the bottle ID; Deserialize
            // reads them in the same order.
            ser.Serialize(1, STRMANGOVALUE);
            base.Serialize(ser);
            ser.Serialize(this.m_backfillBottleID, this.ITEM_BOTTLE_ID);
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

            // Only version 1 is understood; any other version throws.
            if (version == 1)
            {
                this.m_backfillBottleID = ser.Deserialize<string>(this.ITEM_BOTTLE_ID);
            }
            else
            {
                throw SerializerUtilities.MakeBadVersionException(this, version, "ZeroPumpToWasteTask");
            }
        }
        #endregion
    }
}
