using System;
using System.Collections.Generic;

using Mango.Serialization;

namespace Mango.Data
{
	/// <summary>
	/// A small container class to track the state of a Field image.
	/// </summary>
	[MangoSerializationAttribute(SerializeAs="ReviewInfo")]
	public class ReviewInfo : IMangoSerializable
	{
		/// <summary>
		/// The possible states of an image.
		/// </summary>
		public enum Status
		{
			Unreviewed,
			Accepted,
			Rejected
		}

		/// <summary>
		/// The Id of the reviewer of the Field.
		/// </summary>
		public string ReviewerId;

		/// <summary>
		/// The machine where the field was reviewed last.
		/// </summary>
		public string MachineName;

		/// <summary>
		/// The date that the Field was last modified
		/// </summary>
		public DateTime Date;
		
		/// <summary>
		/// The status of each Field.
		/// </summary>
		public Dictionary<HPFInfo, Status> FieldStatus = new Dictionary<HPFInfo, Status>();

		/// <summary>
		/// Constructs a non-gauranteed valid ReviewInfo. 
		/// </summary>
		public ReviewInfo() {}

		/// <summary>
		/// Returns a shallow copy of a ReviewInfo.
		/// </summary>
		/// <param name="info"></param>
		/// <returns></returns> 
		public static ReviewInfo ShallowCopy(ReviewInfo info) 
		{
			// FieldStatus gets its own dictionary, so adding or removing entries in the copy
			// leaves the original unchanged, but the HPFInfo keys are shared.
			if (info == null)
				return null;
			ReviewInfo retVal = new ReviewInfo();
			retVal.Date = info.Date;
			retVal.FieldStatus = new Dictionary<HPFInfo, Status>(info.FieldStatus);
			retVal.MachineName = info.MachineName;
			retVal.ReviewerId = info.ReviewerId;

			return retVal;
		}

		public void Serialize(Serializer ser)
		{
			// Version 2 added "machine"; the remaining fields are written in the same order as
			// version 1.
			ser.Serialize(2, "Version");			
			ser.Serialize(MachineName, "machine");			
			ser.Serialize(this.ReviewerId, "reviewer");
			ser.Serialize(this.Date, "date");
			ser.Serialize(FieldStatus, "fstatus");
		}

		public void Deserialize (Serializer ser)
		{		
			int version = ser.Deserialize<int>("Version");

			switch (version) 
			{
				case 1:
					// Version 1 data has no machine entry, so MachineName keeps whatever value it
					// had before.
					break;
				case 2:
					MachineName = ser.Deserialize<String>("machine");
					break;
				default:
					throw new ArgumentOutOfRangeException("Version", String.Format("Version {0} not recognized", version));
			}
			ReviewerId  = ser.Deserialize<String>("reviewer");
			Date = ser.Deserialize<DateTime>("date");
			FieldStatus = ser.Deserialize<Dictionary<HPFInfo, Status>>("fstatus");
		}

	}
}
