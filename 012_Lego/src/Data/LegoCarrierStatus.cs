/*
 * Pairs a carrier's processing status with its detected carrier type; Empty gives the starting
 * value of a Missing carrier with no task.
 */
using Scanner.Data;

namespace Lego.Data
{
    public struct LegoCarrierStatus
    {
        CarrierStatus.TaskStatus m_status;
        LegoCarrierType m_carrierType;

        public static LegoCarrierStatus Empty
        {
            get
            {
                LegoCarrierStatus status = new LegoCarrierStatus
                {
                    CarrierType = LegoCarrierType.Missing,
                    ProcessingStatus = CarrierStatus.TaskStatus.None,
                };
                return status;
            }
        }

        public CarrierStatus.TaskStatus ProcessingStatus
        {
            get { return m_status; }
            set { m_status = value; }
        }

        public LegoCarrierType CarrierType
        {
            get { return m_carrierType; }
            set { m_carrierType = value; }
        }

        /// <summary>
        /// Stored as ushort with implicit numbering from Missing = 0, so NotSeated is 1 and
        /// Default_W300 is 12; inserting a member shifts every value after it.
        /// </summary>
        public enum LegoCarrierType : ushort
        {
            Missing = 0,
            NotSeated,   //not present / not seated correctly
            Codex,
            Slide,
            FlowCellCarrierL2FloatV1,
            FlowCellCarrierL2FixedV1,
            FlowCellCarrierL2FixedV2,
            GlassSlideCarrierV1,
            Lego25x75Carrier,
            ClipAdapter_Four_Slide,
            CODEX_REFERENCEDVDSLIDEGJB,
            LipSoakTrough,
            Default_W300,
        }
        /// <summary>
        /// Version1 and Version2 reuse the values of Single and Dual, so ToString on 1 or 2 may
        /// return either name and Version1 compares equal to Single.
        /// </summary>
        public enum FlowCellCarrierType
        {
            None = 0,
            Single = 1,
            Dual = 2,
            /// <summary>Flow-cell layout versions 1 and 2, as the carrier reports them.</summary>
            Version1 = 1,
            Version2 = 2
        }
    }
}
