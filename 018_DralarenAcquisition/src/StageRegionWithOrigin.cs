namespace Dralaren.Acquisition
{
	public partial class StageRegionWithOrigin: Mango.Serialization.IMangoSerializable
	{
		#region Public methods

		/// <summary>
		/// Implementation of the Mango IMangoSerializable interface. Uses Mango serialization to write the
		/// RegionWithStageOrigin. Serializes the version number, the RegionStageOrigin, UserLimits, and the Type.
		/// </summary>
		/// <param name="ser">Mango Serializer</param>
		public void Serialize(Mango.Serialization.Serializer ser)
		{
			// Field order here (version, origin, limits, type) is the order Deserialize reads them
			// back; keep the two in step.
			ser.Serialize(1, V3_40);  //Version number
			ser.Serialize(RegionStageOrigin, RegionStageOriginSN);
			ser.Serialize(StageRegion.UserLimits, UserLimitsSN);
			ser.Serialize(StageRegion.Type, TypeSN);
		}

		/// <summary>
		/// Implementation of the Mango IMangoSerializable interface. Uses Mango serialization to
		/// read the current running version of the RegionWithOrigin. Deserializes the RegionStageOrigin, UserLimits, and the Type.
		/// </summary>
		/// <param name="ser">The Mango Serializer</param>
		public void Deserialize(Mango.Serialization.Serializer ser)
		{
			// The version is read first so an unknown layout fails before any field is touched.
			int i_Version = ser.Deserialize<int>(V3_40);
			if (i_Version == 1) 
			{ //current version
				RegionStageOrigin = ser.Deserialize<System.Drawing.Point>(RegionStageOriginSN);
				// A fresh StageRegion is built and assigned only after both fields are read, so
				// the existing region is left unchanged if a read throws.
				StageRegion region = new StageRegion();
				region.UserLimits = ser.Deserialize<System.Drawing.Rectangle>(UserLimitsSN);
				region.Type = ser.Deserialize<StageRegionType>(TypeSN);
				StageRegion = region;
			} 
			else 
			{  
				// Any version other than 1 throws, including versions newer than this code.
				throw Mango.Serialization.SerializerUtilities.MakeBadVersionException(this, i_Version, SerializedName);
			}
		}
		#endregion

		#region Public Properties

		/// <summary>
		/// The stage region: its user limits and its type.
		/// </summary>
		public StageRegion StageRegion
		{
			get
			{
				return _StageRegion;
			}
			set
			{
				_StageRegion = value;
			}
		}

		/// <summary>
		/// The user origin of the region. 
		/// </summary>
		public System.Drawing.Point RegionStageOrigin
		{
			get
			{
				return m_RegionStageOrigin;
			}
			set
			{
				m_RegionStageOrigin = value;
			}
		}
		#endregion

		#region Privates
		private StageRegion _StageRegion;
		private System.Drawing.Point m_RegionStageOrigin;
		#endregion 
	}
}
