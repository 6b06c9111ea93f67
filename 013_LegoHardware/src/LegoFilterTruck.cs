/*
 * A serializable filter truck named "TF" that starts in the FL position. It drives a
 * FilterTruckMechanism built for SlideScannerUtils.LctfTruckEndPoint, which receives its DSP
 * connection through AttachConnection. Loading and saving pass the same type setting from the
 * application settings to the serializer.
 */
using Lego.Data;
using Lego.Hardware.Communication;
using Mango.Serialization;
using Dralaren.Acquisition;
using Scanner.Acquisition;
using Scanner.Hardware;

namespace Lego.Hardware
{
	[MangoSerialization(SerializeAs = "LegoFilterTruck")]
	public class LegoFilterTruck : VectorizedFilterTruckBase<FilterTruckMechanism>, ILegoTunableFilterTruckControl
	{
		#region CONSTRUCTION
		public LegoFilterTruck()
		{
			Name = "TF";
			m_currentPosition = TunableFilterPosition.FL;
            m_filterTruckMechanism = new FilterTruckMechanism(SlideScannerUtils.LctfTruckEndPoint);
		}
		#endregion

		#region METHODS

		#region -- PUBLIC --
		public bool AtHome
		{
			get
			{
				// Each read enables the sensor and queries the hardware, so the value is never
				// cached.
				return m_filterTruckMechanism.EnableSensorAndReadAtHome();
			}
		}
		
		public void AttachConnection(DspController dsp)
		{
			m_filterTruckMechanism.AttachConnection(dsp);
		}
		public static LegoFilterTruck LoadFromFile(string path)
		{
            // Uses the same settings type as SaveToFile, so saved files can be read back.
            return Serializer.DeserializeFromFile<LegoFilterTruck>(path, BFOnLineEditor.Lego.SlideScanner.Properties.Settings.Default.Hardware_LegoFilterTruckType);
		}

		public void SaveToFile(string path)
		{
			Serializer.SerializeToFile(path, this, BFOnLineEditor.Lego.SlideScanner.Properties.Settings.Default.Hardware_LegoFilterTruckType);
		}
		#endregion
		#region -- PROTECTED --
		#endregion
		#region -- PRIVATE --
		#endregion
		#endregion
	}
}
