using Scanner.Data;

namespace Lego.Data
{
    public struct LegoCarrierStatus
    {
        CarrierStatus.TaskStatus m_status;
        LegoCarrierType m_carrierType;

        /// <summary>
        /// A fresh value each time: no carrier and no processing data. It is the default state of
        /// LegoCarrierInfo.
        /// </summary>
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
        /// Backed by ushort; Missing is 0, so a default-initialized status reads as Missing.
        /// </summary>
        public enum LegoCarrierType : ushort
        {
            Missing = 0,
            NotSeated,   //not present / not seated correctly
            Codex,
            Slide
        }
        public enum FlowCellCarrierType
        {
            None = 0,
            Single = 1,
            Dual = 2
        }
    }
}
