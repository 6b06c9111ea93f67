/*
 * Tracks a carrier's reported type and raises a parameterless change event each time Presence is
 * set.
 */
using System;
using Scanner.Data;

namespace Lego.Data
{
    public class LegoCarrierInfo : CarrierInfoBase
    {
        Action m_event;
        LegoCarrierStatus m_status = LegoCarrierStatus.Empty;

        public LegoCarrierInfo()
        {
        }

        /// <summary>
        /// Handlers are stored in m_event so the overridden FireCarrierChangedEvent can invoke
        /// them.
        /// </summary>
        public event Action CarrierStatusChangedEvent
        {
            add { m_event += value; }
            remove { m_event -= value; }
        }

        protected override void FireCarrierChangedEvent()
        {
            if (m_event == null)
            {
                return;
            }
            m_event();
        }

        public new LegoCarrierStatus.LegoCarrierType Presence
        {
            // Fires on every set, even if the type is unchanged; this Presence hides the base
            // member and has no getter.
            set
            {
                m_status.CarrierType = value;
                FireCarrierChangedEvent();
            }
        }
    }
}
