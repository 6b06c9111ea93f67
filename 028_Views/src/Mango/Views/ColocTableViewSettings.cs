/*
 * Holds seven on/off switches for a colocalization table view, on top of the inherited quant-table
 * settings. Every setter goes through _SetField, which stores the value and sends one omnibus
 * table-settings change only when the value differs. SelectAllFields turns on both these switches
 * and the inherited ones. Serialize writes a revision number, then the base data, then the seven
 * flags, and Deserialize reads them back in that same order.
 */
using System;
using Mango.Serialization;
using Mango.Data;
using System.Windows.Forms;

namespace Mango.Views
{
	[MangoSerialization(SerializeAs="ColocTableViewSettings")]
	public class ColocTableViewSettings : QuantTableViewSettings, IMangoSerializable
	{
		public ColocTableViewSettings()
			: base()
		{
		}
		
		#region Settings
		public bool ShowColocTable
		{
			get { return m_ShowColocTable; }
			set { _SetField(ref m_ShowColocTable, value); }
		}
		private bool m_ShowColocTable = true;
		
		public bool ShowColocPercent
		{
			get { return m_ShowColocPercent; }
			set { _SetField(ref m_ShowColocPercent, value); }
		}
		private bool m_ShowColocPercent = true;
		
		public bool ShowColocPixels
		{
			get { return m_ShowColocPixels; }
			set { _SetField(ref m_ShowColocPixels, value); }
		}
		private bool m_ShowColocPixels = true;
		
		public bool ShowInChannelTable
		{
			get { return m_ShowInChannelTable; }
			set { _SetField(ref m_ShowInChannelTable, value); }
		}
		private bool m_ShowInChannelTable = true;
		
		public bool ShowInChannelPercent
		{
			get { return m_ShowInChannelPercent; }
			set { _SetField(ref m_ShowInChannelPercent, value); }
		}
		private bool m_ShowInChannelPercent = true;
		
		public bool ShowInChannelPixels
		{
			get { return m_ShowInChannelPixels; }
			set { _SetField(ref m_ShowInChannelPixels, value); }
		}
		private bool m_ShowInChannelPixels = true;
		
		public bool ShowColocQuantTable
		{
			get { return m_ShowColocQuant; }
			set { _SetField(ref m_ShowColocQuant, value); }
		}
		private bool m_ShowColocQuant = true;
		
		#endregion

		#region IViewSetting Members

		public override void SelectAllFields()
		{
			ShowColocTable = true;
			ShowColocPercent = true;
			ShowColocPixels = true;
			ShowInChannelTable = true;
			ShowInChannelPercent = true;
			ShowInChannelPixels = true;
			ShowColocQuantTable = true;

			ShowTmaInformation = true;
			ShowSlideInformation = true;
			ShowAnnotationID = true;

			// Clone gives each selection its own array, so later changes to the selected entries
			// leave the available lists untouched.
			SelectedComponentStats = (string[])AvailableComponentStats.Clone();
			SelectedShapeStats = (string[])AvailableShapeStats.Clone();
			SelectedPositionStats = (string[])AvailablePositionStats.Clone();
		}

		/// <summary>
		/// Returns true for any data, including null, without looking at it.
		/// </summary>
		public override bool CompatibleWith(FieldVan data)
		{
			return true;
		}

		#endregion

		#region ICloneable Members

		public override ObjectTableViewSettings DeepCopy()
		{
			return (ObjectTableViewSettings)Serializer.DeepCopyOf(this);
		}

		#endregion
		#region Custom setter complements
		/// <summary>
		/// Comparing before assigning means a setter that receives the current value sends nothing.
		/// For example, SelectAllFields on an object whose seven flags are already true raises no
		/// event for those flags.
		/// </summary>
		private void _SetField(ref bool field, bool val)
		{
			if (field != val)
			{
				field = val;
				SendViewSettingsChanged(this, ViewChangeInfo.evci_TableSettingsChangedOmnibus);
			}
		}
		#endregion

		#region IMangoSerializable Members

		public override void Serialize(Serializer ser)
		{
			// Rev is written first so Deserialize can read it before anything else. A change to
			// the field list needs a new revision number and a matching case in Deserialize.
			const int kCurrRev = 1;
			ser.Serialize(kCurrRev, "Rev");
			// Base data sits between Rev and this class's flags, and Deserialize must read it in
			// exactly this order.
			base.Serialize(ser);
				
			ser.Serialize(ShowColocTable, "ShowColocTable");
			ser.Serialize(ShowColocPercent, "ShowColocPercent");
			ser.Serialize(ShowColocPixels, "ShowColocPixels");
			ser.Serialize(ShowInChannelTable, "ShowInChannelTable");
			ser.Serialize(ShowInChannelPercent, "ShowInChannelPercent");
			ser.Serialize(ShowInChannelPixels, "ShowInChannelPixels");
			ser.Serialize(ShowColocQuantTable, "ShowColocQuantTable");
		}

		public override void Deserialize(Serializer ser)
		{
			int rev = ser.Deserialize<int>("Rev");
			// The base is restored before the revision is checked, so an unknown revision throws
			// after the base fields have already been applied.
			base.Deserialize(ser);
			switch (rev)
			{
				case 1:
					// Loading goes through the properties, so each flag that differs from its
					// current value raises a change notification.
					ShowColocTable = ser.Deserialize<Boolean>("ShowColocTable");
					ShowColocPercent = ser.Deserialize<Boolean>("ShowColocPercent");
					ShowColocPixels = ser.Deserialize<Boolean>("ShowColocPixels");
					ShowInChannelTable = ser.Deserialize<Boolean>("ShowInChannelTable");
					ShowInChannelPercent = ser.Deserialize<Boolean>("ShowInChannelPercent");
					ShowInChannelPixels = ser.Deserialize<Boolean>("ShowInChannelPixels");
					ShowColocQuantTable = ser.Deserialize<Boolean>("ShowColocQuantTable");					
					break;
				
				default:
					throw new ArgumentOutOfRangeException("Rev", String.Format("{0} is not a recognized revision of ColocTableViewSettings", rev));
			}
		}

		#endregion
	}
}
