using FenteRia;
using Mango.Serialization;
using Dralaren.Acquisition;
using Scanner.Hardware;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Lego.Hardware {
    /// <summary>
    /// Represents an LegoStage (aka a terrapin-like), including an XYStage and Zstage.
    /// </summary>
    /// <remarks>
    /// At the moment, we are using a Magellan motion controller for this and <c>XYStage</c> is just a
    /// specialized Magellan axis subclass that does the necessary calculations for closed loop motion 
    /// of the stage.
    /// </remarks>
    [MangoSerialization(SerializeAs = "LegoStage")]
    public partial class LegoStage : XYZStage, IMangoSerializable, IZStageNominalInfo {
        #region Constructors
        /// <summary>
        /// Constructs a <c>LegoStage</c>
        /// </summary>
        public LegoStage() {
            Name = FusionScanner.Resources.GlobalResources.Stage_Hardware_LegoStage;
        }
        #endregion

        #region Properties
        /// <summary>
        /// The offset of the current focus plane from where we would like it to be, in mm
        /// </summary>
        public double ZOffsetMmFromIdealNominal {
            // Converts the Z mechanism's millimetres into stage millimetres. The scale is
            // negative, so the sign flips: a mechanism offset of 0.5 mm reads as -0.09 mm.
            get { return ((ZStage) m_zStage).MechanismMmFromIdealNominalFocus * ZMechanismScale; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Returns the <c>ZStage</c> component of this stage
        /// </summary>
        /// <returns>the <c>ZStage</c> component of this stage</returns>
        internal ZStage GetZStageForTests() {
            return m_zStage as ZStage;
        }

        /// <summary>
        /// Returns the <c>XYStage</c> component of this stage
        /// </summary>
        /// <returns>the <c>XYStage</c> component of this stage</returns>
        internal XYStage GetXStageForTests() {
            return m_xStage as XYStage;
        }

        /// <summary>
        /// Returns the <c>XYStage</c> component of this stage
        /// </summary>
        /// <returns>the <c>XYStage</c> component of this stage</returns>
        internal XYStage GetYStageForTests() {
            return m_yStage as XYStage;
        }
        
        /// <summary>
        /// Computes the Z count value corresponding to the nominal focus position
        /// </summary>
        /// <returns>the Z count at the nominal focus position</returns>
        protected override double ZCountsAtNominalFocus() {
            // Only the sign of the scale is applied here, not its size. This gives the count
            // offset the same direction that ZMechanismScale gives other Z values.
            var sign = Math.Sign(ZMechanismScale);
            var intervalOfIndexToFocus = sign * (m_zStage.NominalFocusMmFromIndex * 1000);
            // Example: a nominal focus 2 mm from index with 0.5 microns per count gives -2000 /
            // 0.5 = -4000 counts.
            return intervalOfIndexToFocus / m_zStage.MicronsPerCount;
        }

        /// <summary>
        /// Moves the stage to the load position before disconnecting, unless an emergency stop
        /// was reported.
        /// </summary>
        protected override void ShutdownBeforeDisconnectImpl() {
            // After an emergency stop the stage is left where it is rather than driven. An
            // uninitialized stage has no home reference, so it is not moved either.
            if (!m_emergencyReported) {
                if (IsInitialized) {
                    DoMoveToLoadPosition();
                }
            }
        }

        /// <summary>
        /// Sends a shutdown command to the stage when an emergency stop was reported.
        /// </summary>
        protected override void DoShutdown() {
            // The base shutdown command is sent only after an emergency stop; a normal shutdown
            // relies on the move to the load position instead.
            if (m_emergencyReported) {
                base.DoShutdown();
            }
        }

        /// <summary>
        /// Initiates the motion to the safe loading focus position
        /// </summary>
        protected override void DoMoveToLoadPosition() {
            // The status is set before any XY motion, so the focus mechanism is in instant-focus
            // mode by the time the stage arrives.
            m_zStage.ZMechanismStatus = ZMechanismStatus.ReadyForInstantFocus;
            SendToSelectedRegion();
        }

        private void SendToSelectedRegion() {
            // Unlike many other stages, we can simply go to the center of the whole first slide's
            // scan region in both X and Y. There's no trouble with strips sticking out in Y,
            // for example.
            var currentRegionIndex = FenteRia.ArrayUtil.FindIndex(Regions.ToArray(), e => e.Type == StageRegionType.FirstSlide);
            var regionStageOrigin = StageRegionsWithOrigins[currentRegionIndex].RegionStageOrigin;
            var firstSlideRegion = Regions[currentRegionIndex];

            // The center is the region's stage origin plus half the size of its user limits.
            var firstSlideCenter = regionStageOrigin + firstSlideRegion.UserLimits.Size.DivideBy(2);

            // Go to the center of the first slide unless it is already the selected region
            if (SelectedRegionIndex != currentRegionIndex) {
                // Y goes to 18500 first, then X, then the final Y. These are three separate
                // absolute moves in this order.
                DesiredMotionYV(18500);
                DesiredMotionXV(firstSlideCenter.X);
                DesiredMotionYV(firstSlideCenter.Y);
            }

            // This runs whether or not the three moves above were issued, so an already selected
            // region is still re-centered.
            MoveToRegionCenter(currentRegionIndex);
        }

        private void DesiredMotionYV(int desiredY) {
            var MotionYV = this.m_yStage;
            var desiredMotionYVMicronsInCounts = (double)desiredY;
            // The microns are divided by microns per count and truncated toward zero by the int
            // cast. Example: 18500 at 0.25 microns per count is 74000 counts.
            var MotionYVMicronsInCounts = desiredMotionYVMicronsInCounts / m_yStage.MicronsPerCount; // converts the unit
            MotionYV.MoveAbsolute(
                (int)MotionYVMicronsInCounts,
                m_yStage.DefaultMotionProfile,
                false);
        }

        private void DesiredMotionXV(int desiredX) {
            var MotionXV = this.m_xStage;
            var desiredMotionXVMicronsInCounts = (double)desiredX;
            // The value is converted and truncated the same way as for Y.
            var MotionXVMicronsInCounts = desiredMotionXVMicronsInCounts / m_xStage.MicronsPerCount; // converts the unit
            MotionXV.MoveAbsolute((int)MotionXVMicronsInCounts, m_xStage.DefaultMotionProfile, false);
        }

        /// <summary>
        /// This stage needs no special X servo configuration for strips
        /// </summary>
        public override void ConfigureXServoForStrip()
        {
        }

        /// <summary>
        /// Returns whether the stage is currently at a position where it's acceptable to be in
        /// some slide's region
        /// </summary>
        protected override bool InUserSlideRegion() {
            // Both bounds are inclusive.
            return SelectedRegionIndex >= FirstUserSlideRegionIndex && SelectedRegionIndex <= LastUserSlideRegionIndex;
        }

        /// <summary>
        /// Must make the stage safe before any automatic (e.g. commanded-by-software) initialization
        /// that affects the stage position
        /// </summary>
        protected override void MakeSafeToInitializeImpl() {
            // At least once per session, user may have mechanically unloaded the focus stage
            // or had a crash where the focus stage became mechanically dislodged. Rehome it
            // to clear this. Also, focus stage must be at extreme bottom position to home.
            m_zStage.CommutateMotor();
            ((ZStage)m_zStage).MoveToBottomBeforeHoming();
            // The focus stage has already been commutated and moved to its bottom position. Only
            // then are X and Y commutated and homed, in parallel with each other.
            var stageAxes = new XYAxis[] { m_xStage, m_yStage };
            Parallel.ForEach(stageAxes, e => {
                e.CommutateMotor();   
                e.Home();
            });

            // Once both axes have homed, the stage goes to the first slide, the same as in a
            // load-position move.
            SendToSelectedRegion();
        }
        
        /// <summary>
        /// This metod is called after we have connected to a stage.  Gets some initial values
        /// from the z mechanism
        /// </summary>
        protected override void InitializeAfterConnectImpl() {
            // Compute values to send to the axis state administrator
            var stepSizeX = m_xStage.MicronsPerCount;
            var stepSizeY = m_yStage.MicronsPerCount;
            // The Z step carries the signed mechanism scale, so it is negative while the X and Y
            // steps take the axes' own values.
            var stepSizeZ = ZMechanismScale * m_zStage.MicronsPerCount;

            // Send step sizes to the axis administrator
            StepSize = new PointD_3D(stepSizeX, stepSizeY, stepSizeZ);

            // First home the Z mechanism and switch to instant focus mode
            m_zStage.Home();
            // The status is set before the handler is subscribed, so this first change does not
            // reach OnZMechanismStatusChanged.
            m_zStage.ZMechanismStatus = ZMechanismStatus.ReadyForInstantFocus;
            m_zStage.ZMechanismStatusChangedEvent += OnZMechanismStatusChanged;
        }
        #endregion

        #region Data
        /// <summary>
        /// Signed scale applied to the z mechanism's values
        /// </summary>
        private const double ZMechanismScale = -0.18;
        #endregion

        #region Serialization
        /// <summary>
        /// Serializes this object to persistent storage using the provided serializer
        /// </summary>
        /// <param name="ser">serializer used to serialize this object</param>
        public override void Serialize(Serializer ser) {
            //version 1
            //	*INT32	version (=1)
            ser.Serialize(1, "LegoStage_Serialization_Version");

            base.Serialize(ser);
        }

        /// <summary>
        /// Serializes in an object from persistent storage using the provided serializer
        /// </summary>
        /// <param name="ser">serializer used to deserialize this object</param>
        public override void Deserialize(Serializer ser) {
            int version = ser.Deserialize<int>("LegoStage_Serialization_Version");
            // The base data is read before the version is checked, so a bad version throws only
            // after the whole record has been consumed.
            base.Deserialize(ser);
            if (version != 1) {
                throw SerializerUtilities.MakeBadVersionException(this, version, FusionScanner.Resources.GlobalResources.Stage_Hardware_LegoStage);
            }
        }
        #endregion
    }
}
