/*
 * Identifies a slide by a carrier location and a slot, both fixed at construction, plus a
 * container ID that stays null until assigned.
 */
namespace Scanner.Data
{
	public class SlideLocation
	{
		public SlideLocation(int cassetteLoc, int slot)
		{
			this.SetCarrierLocation(cassetteLoc);
			this.SetSlot(slot);
		}

		public string ContainerID
		{
			get
			{
				return this.m_containerID;
			}
			set
			{
				this.m_containerID = value;
			}
		}

		public int CarrierLocation
		{
			get
			{
				return this.m_carrierLocation;
			}
		}

		private void SetCarrierLocation(int value)
		{
			this.m_carrierLocation = value;
		}

		/// <summary>
		/// The display properties add one, so carrier location 0 and slot 0 both show as 1.
		/// </summary>
		public int CarrierLocationForDisplay
		{
			get
			{
				return this.CarrierLocation + 1;
			}
		}

		public int Slot
		{
			get
			{
				return this.m_slot;
			}
		}

		private void SetSlot(int value)
		{
			this.m_slot = value;
		}

		public int SlotForDisplay
		{
			get
			{
				return this.Slot + 1;
			}
		}

		private string m_containerID;

		private int m_carrierLocation;

		private int m_slot;
	}
}
