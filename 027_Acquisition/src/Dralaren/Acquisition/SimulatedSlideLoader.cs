/*
 * Simulates a slide loader with four cassettes of fifty slots each and a single stage position,
 * keeping every slide as an object reference in memory. A cassette must be mapped before its slots
 * can be queried. Mapping fills it either with a generated pattern or with slides and barcodes
 * that a unit test configured beforehand. Those test arrays are used once and then cleared. Load
 * and Unload move one slide reference between a cassette slot and the stage, pausing briefly in
 * place of real motion. Serialization writes only a version number ahead of the base stage data,
 * and reading a version-1 stream also restores a stage COM port entry.
 */
using FenteRia;
using Mango.Data;
using Mango.Serialization;
using System;
using System.Threading;

namespace Dralaren.Acquisition
{
    [MangoSerialization(SerializeAs = "SimulatorSlideLoader")]
    public class SimulatedSlideLoader : SimulatedStage, ILoader<Slide>, ILoaderInfo<Slide>, IMangoSerializable, IDisposable, IComplexSetup, IManualArmMechanism
    {
        #region Private members
        /// <summary>
        /// Fixes the slot count of every cassette and the required length of every test array
        /// passed to the configure methods.
        /// </summary>
        private const int SlotsPerCassette = 50;

        /// <summary>
        /// Each entry is either a cassette or null, and null means no cassette is present; the
        /// array length of four sets the cassette index range.
        /// </summary>
        private Cassette<Slide>[] m_cassettes = new Cassette<Slide>[4];
        /// <summary>
        /// Runs in parallel with m_cassettes: a cassette's slots cannot be queried until its flag
        /// is true, and only mapping sets it.
        /// </summary>
        private bool[] m_isCassetteMapped = new bool[4];

        /// <summary>Slides to be used the next time a mapping is simulated</summary>
        private Slide[] m_slidesForTest = null;
        /// <summary>
        /// One-shot barcodes, indexed by slot. When non-null they replace the generated barcode
        /// text on the next mapping read or barcode scan, and are then cleared.
        /// </summary>
        private string[] m_barcodesForTest = null;

        /// <summary>
        /// The slide currently on the stage, or null when the stage is empty.
        /// </summary>
        private Slide m_slideOnStage = null;

        private event Action<int> m_cassettesPresentChangedEvent;

        // Tracks if the mock hardware is simulating having a slide ID reader installed
        private bool m_canReadMaterialId = false;
        #endregion

        public SimulatedSlideLoader()
            : base(default(SlideOrientation))
        {
            this.CanReadMaterialId = true;
            // Fills every empty cassette position and raises the presence event once for each
            // index.
            this.InitializeCassettes();
        }

        #region Public API
        public event Action<int> CassettesPresentChangedEvent
        {
            add { this.m_cassettesPresentChangedEvent += value; }
            remove { this.m_cassettesPresentChangedEvent -= value; }
        }

        /// <summary>
        /// Copies the delegate into a local before the null check, so a handler removed between the
        /// check and the call cannot cause a null invocation.
        /// </summary>
        private void InvokeCassettesPresentChangedEvent(int cassette)
        {
            var handler = this.m_cassettesPresentChangedEvent;

            if (handler != null)
            {
                handler(cassette);
            }
        }

        public bool CanReadMaterialId
        {
            get
            {
                return this.m_canReadMaterialId;
            }

            internal set
            {
                this.m_canReadMaterialId = value;
            }
        }

        public Range<int> CassetteIndexRange
        {
            get
            {
                // Built from 0 and the last valid index, so for four cassettes the bounds are 0
                // and 3.
                return new Range<int>(0, this.m_cassettes.Length - 1);
            }
        }

        public Range<int> SlideIndexRange
        {
            get
            {
                return new Range<int>(0, SlotsPerCassette - 1);
            }
        }

        public override bool SlideOnStage
        {
            get
            {
                return this.m_slideOnStage != null;
            }
        }

        public bool IsCassettePresent(int index)
        {
            // An index outside 0 to 3 throws IndexOutOfRangeException here, because nothing checks
            // the range first.
            return this.m_cassettes[index] != null;
        }

        public bool IsCassetteMapped(int index)
        {
            return this.m_isCassetteMapped[index];
        }

        public Cassette<Slide> GetCassetteAtLocation(int index)
        {
            return this.m_cassettes[index];
        }

        public string DefaultSlideId(int cassette, int slot)
        {
            // Converts the zero-based indices to one-based numbers, so cassette 0, slot 4 gives
            // Simulated_Scan_C1S5.
            return $"Simulated_Scan_C{cassette+1}S{slot+1}";
        }

        public string ReadMaterialId()
        {
            // Requires a slide on the stage, because it reads m_slideOnStage.SlideID directly.
            return $"Simulated_SlideOnStage_{this.m_slideOnStage.SlideID}";
        }

        /// <remarks>For unit testing purposes only. Returns the string that was read (which will also update the model).</remarks>
        /// <remarks>If the string returned is null, it's up to the caller to determine how to handle that situation.</remarks>
        public string ReadAndUpdateMaterialIdInCassette(int cassetteIndex, int slotIndex)
        {
            // The read text is the fixed prefix plus the slot's current SlideID, so the slot must
            // hold a slide.
            string idRead = this.ReadBarcodeInCassette(cassetteIndex, slotIndex);

            if (!string.IsNullOrEmpty(idRead))
            {
                // Only a non-empty read overwrites the stored ID; null or empty text leaves the
                // slide unchanged.
                this.m_cassettes[cassetteIndex][slotIndex].SlideID = idRead;
            }

            return idRead;
        }

        public void Load(int cassette, int slot)
        {
            // The presence check also validates the indices and throws if the cassette has not
            // been mapped.
            if (!this.IsMaterialPresent(cassette, slot))
            {
                throw new MaterialHandlingException("Tried to load a material that wasn't present");
            }

            Thread.Sleep(10);

            // The same Slide object moves to the stage, so any identity or barcode it carries goes
            // with it.
            this.m_slideOnStage = this.m_cassettes[cassette][slot];

            // Slide was removed from the cassette, but not removed from the stage arm
            this.m_cassettes[cassette][slot] = null;
        }

        public void Unload(int cassette, int slot)
        {
            CheckIndeciesInRange(cassette, slot);
            // Checks for a present cassette before the presence test; that test returns false for
            // a removed cassette, so without this check the slide would be written into a null
            // cassette.
            CheckCassetteDefined(cassette);

            if (this.IsMaterialPresent(cassette, slot))
            {
                throw new MaterialHandlingException($"A material is already at the specified location (cassette {cassette} slot {slot}), so unload failed");
            }

            Thread.Sleep(10);

            // Puts the stage slide into the now-empty slot and clears the stage.
            this.m_cassettes[cassette][slot] = this.m_slideOnStage;
            this.m_slideOnStage = null;
        }

        public void RecordMaterialMissing(int cassette, int slot)
        {
            CheckIndeciesInRange(cassette, slot);
            CheckCassetteDefined(cassette);

            // A removed cassette is left as it is; otherwise the slot is marked empty whether or
            // not it held a slide.
            if (this.m_cassettes[cassette] != null)
            {
                this.m_cassettes[cassette][slot] = null;
            }
        }


        public void RecordMaterialOnStageMissing()
        {
            this.m_slideOnStage = null;
        }

        public bool IsMaterialPresent(int cassette, int slot)
        {
            this.CheckIndeciesInRange(cassette, slot);

            // An unmapped cassette throws instead of returning false, so callers have to map it
            // first.
            if (!m_isCassetteMapped[cassette])
                throw new Exception($"Cassette {cassette} has not been mapped. Cannot know if a material is present.");

            // A removed cassette reports false here without throwing, as long as its mapped flag
            // is still set.
            return ((this.m_cassettes[cassette] != null) && (this.m_cassettes[cassette][slot] != null));
        }

        public void MapMaterialsInCassette(int index, bool readIdsInPlace)
        {
            Slide[] slides = null;
            if (this.m_slidesForTest == null)
            {
                slides = new Slide[SlotsPerCassette];
                // Generated pattern: slot i is filled when i is a multiple of index+1. Cassette 0
                // fills all 50 slots, cassette 1 fills slots 0, 2, 4 and so on (25 slides), and
                // cassette 3 fills 0, 4 and up to 48 (13 slides).
                for (int i = 0; i < slides.Length; i++)
                {
                    // Create for every (index+1)'th slide
                    slides[i] = (i % (index + 1) == 0)
                        ? new Slide("", $"Cassette{index + 1}_Slide{i + 1}")
                        : null;
                }
            }
            else
            {
                slides = this.m_slidesForTest;
            }

            // Expects a cassette to be present at index, since Populate is called on the stored
            // entry.
            this.m_cassettes[index].Populate(slides);
            this.m_isCassetteMapped[index] = true;

            if (readIdsInPlace)
            {
                // Read the barcode for each slide if there is one
                for (int i = 0; i < SlotsPerCassette; i++)
                {
                    var slide = this.m_cassettes[index][i];

                    if (slide != null)
                    {
                        // Test barcodes, when set, become the SlideID as they are. Otherwise the
                        // ID becomes the prefix plus the ID the slide was given, for example
                        // Simulated_SlideOnStage_ followed by Cassette2_Slide3.
                        slide.SlideID = this.m_barcodesForTest == null ? this.ReadBarcodeInCassette(index, i) : this.m_barcodesForTest[i];
                    }
                }
            }

            // Null out references to barcodes that have been used
            this.m_barcodesForTest = null;

            // Null out references to slides that have been used
            this.m_slidesForTest = null;
        }

        public void ScanBarcodesInCassette(int cassetteIndex)
        {
            for (int i = 0; i < SlotsPerCassette; i++)
            {
                // Read the barcode for each slide if there is one
                if (this.m_cassettes[cassetteIndex][i] != null)
                {
                    // Unlike mapping with reads, this sets Barcode rather than SlideID. It
                    // consumes only the test barcodes, so any test slides stay queued for the next
                    // mapping.
                    this.m_cassettes[cassetteIndex][i].Barcode = this.m_barcodesForTest == null ? this.ReadBarcodeInCassette(cassetteIndex, i) : this.m_barcodesForTest[i];
                }
            }

            // Null out references to barcodes that have been used
            this.m_barcodesForTest = null;
        }

        /// <summary>
        /// Recomputes the same pattern that mapping would use, or looks at the queued test slides,
        /// without changing any cassette or clearing the queue. For example, cassette 2, slot 5
        /// gives 5 % 3 = 1, which is false. The indices are not range-checked, so a slot past 49
        /// throws IndexOutOfRangeException.
        /// </summary>
        public bool ReinventoryAndCheckForMaterialPresence(int cassetteIndex, int slotIndex)
        {
            Slide[] slides = null;
            if (this.m_slidesForTest == null)
            {
                slides = new Slide[SlotsPerCassette];
                for (int i = 0; i < slides.Length; i++)
                {
                    // Create for every (index+1)'th slide
                    slides[i] = (i % (cassetteIndex + 1) == 0)
                        ? new Slide("", $"Cassette{cassetteIndex + 1}_Slide{i + 1}")
                        : null;
                }
            }
            else
            {
                slides = this.m_slidesForTest;
            }

            return slides[slotIndex] != null;
        }

        /// <summary>
        /// Both arm motions only wait 50 ms; their arguments are ignored.
        /// </summary>
        public void MoveArmRelative(int axis, double microns)
        {
            Thread.Sleep(50);
        }

        public void RetractArm()
        {
            Thread.Sleep(50);
        }
        #endregion

        #region Funcs for unit testing
        /// <remarks>For unit testing purposes only</remarks>
        /// <remarks>Array of slides to be used next time we simulate a mapping</remarks>
        /// <remarks>If slides == null, the next mapping will load all default slides, but the next barcode scan will still read from test barcodes</remarks>
        internal void ConfigureSlidesForTest(Slide[] slides, string[] barcodes)
        {
            // Either array may be null, but a non-null array must hold exactly 50 entries.
            if (slides != null && slides.Length != SlotsPerCassette)
            {
                throw new ArgumentException($"Only {SlotsPerCassette} positions are supported");
            }

            if (barcodes != null && barcodes.Length != SlotsPerCassette)
            {
                throw new ArgumentException($"Only {SlotsPerCassette} positions are supported");
            }

            // Array.Clone is shallow. The caller can reuse its own arrays afterwards, but the
            // Slide objects themselves are shared with the test. Passing null clears anything
            // queued before.
            this.m_slidesForTest = slides?.Clone() as Slide[];
            this.m_barcodesForTest = barcodes?.Clone() as string[];
        }

        /// <remarks>For unit testing purposes only</remarks>
        /// <remarks>Array of barcodes to be used next time we simulate reading slide IDs or barcodes</remarks>
        internal void ConfigureBarcodesForTest(string[] barcodes)
        {
            // Leaves any queued test slides untouched and replaces only the barcodes.
            if (barcodes != null && barcodes.Length != SlotsPerCassette)
            {
                throw new ArgumentException($"Only {SlotsPerCassette} positions are supported");
            }

            this.m_barcodesForTest = barcodes?.Clone() as string[];
        }

        /// <summary>For unit testing purposes only</summary>
        public void RemoveCassette(int index)
        {
            // Also clears the mapped flag, so later presence queries on this index throw as
            // unmapped rather than returning false; no presence event is raised.
            this.m_cassettes[index] = null;
            this.m_isCassetteMapped[index] = false;
        }

        /// <summary>For unit testing purposes only</summary>
        internal void ManualPlaceSlideOnStageForTest()
        {
            // Refuses to overwrite an existing stage slide, which mirrors the check in the removal
            // method below.
            if (this.m_slideOnStage != null)
            {
                throw new InvalidOperationException("Cannot place a slide on the stage. A slide is already there.");
            }

            this.m_slideOnStage = new Slide("", "TestSlideInLoader");
        }

        /// <summary>For unit testing purposes only</summary>
        internal void ManualRemoveSlideFromStageForTest()
        {
            if (this.m_slideOnStage == null)
            {
                throw new InvalidOperationException("Cannot remove a slide from the stage. No slide is there.");
            }

            this.m_slideOnStage = null;
        }

        /// <summary>Put mapped states and stacks back to their initial values</summary>
        internal void ResetContents()
        {
            // Replaces every cassette with a new empty one and marks all of them unmapped. The
            // stage is also cleared, which is why a mapping is needed before any slot can be
            // queried again.
            for (int i = 0; i < this.m_cassettes.Length; i++)
            {
                this.m_isCassetteMapped[i] = false;
                this.m_cassettes[i] = new Cassette<Slide>(SlotsPerCassette);
                this.m_slideOnStage = null;
            }
        }

        /// <summary>Common entry point to make sure cassette is valid prior to accessing items in its properties and union collections</summary>
        private void CheckCassetteDefined(int cassette)
        {
            // Throws a plain Exception, not MaterialHandlingException, when the cassette has been
            // removed.
            if (this.m_cassettes[cassette] == null)
            {
                throw new Exception($"Cassette {cassette} can't be null. Make sure cassettes were loaded properly");
            }
        }

        private void CheckIndeciesInRange(int cassette, int slot)
        {
            // Both indices are checked against the Range properties above, so this check follows
            // the array length and SlotsPerCassette.
            if (!this.CassetteIndexRange.Contains(cassette) || !this.SlideIndexRange.Contains(slot))
            {
                throw new Exception($"Cassette [{cassette}] or slot [{slot}] was out of range");
            }
        }
        #endregion

        private void InitializeCassettes()
        {
            for (int i = 0; i < 4; i++)
            {
                // Only empty positions get a new cassette, while the event still fires for all
                // four indices.
                if (this.m_cassettes[i] == null)
                {
                    this.m_cassettes[i] = new Cassette<Slide>(SlotsPerCassette);
                }

                this.InvokeCassettesPresentChangedEvent(i);
            }
        }

        private string ReadBarcodeInCassette(int cassetteIndex, int slotIndex)
        {
            CheckIndeciesInRange(cassetteIndex, slotIndex);
            CheckCassetteDefined(cassetteIndex);

            // Same text format as ReadMaterialId, but built from a cassette slot; an empty slot
            // has no SlideID to read.
            return $"Simulated_SlideOnStage_{this.m_cassettes[cassetteIndex][slotIndex].SlideID}";
        }

        // Serialization
        #region Data Version Constants
        private const int DATA_VERSION_PRE_2019 = 1;
        /// <summary>
        /// The version written by Serialize; Deserialize also accepts version 1.
        /// </summary>
        private const int DATA_VERSION_2019 = 2;
        private const string DATA_VERSION_ELEMENT_NAME = "DataVersion";
        #endregion  // Data Version Constants

        public override void Serialize(Serializer ser)
        {
            // The version is written before the base data, because Deserialize reads it first to
            // decide what comes after the base data.
            ser.Serialize(DATA_VERSION_2019, DATA_VERSION_ELEMENT_NAME);
            base.Serialize(ser);
        }

        public override void Deserialize(Serializer ser)
        {
            int dataVersion = ser.Deserialize<int>(DATA_VERSION_ELEMENT_NAME);

            // Base data is read before the version-specific fields, matching the order Serialize
            // writes them.
            base.Deserialize(ser);

            switch (dataVersion)
            {
                case DATA_VERSION_PRE_2019:
                    {
                        var portString = ser.Deserialize<string>("PortName");
                        // Version 1 carries a bare port name after the base data; it is turned
                        // into a stage RS232 entry in the inherited port list.
                        this.m_comPortInfos.Add(new ComPortInfo(portString, "Stage COM port", ComPortInfo.DeviceType.Stage, ComPortInfo.ComPortType.RS232, ""));
                    }
                    break;

                case DATA_VERSION_2019:
                    {
                        //  Nothing to do
                        break;
                    }
                default:
                    {
                        // Any other version throws only after the base data has already been read
                        // into this object.
                        throw new System.ArgumentOutOfRangeException("verison", $"Stage attempted to deserialize without a supported version ({dataVersion})");
                    }
            }
        }
    }
}
