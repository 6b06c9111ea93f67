/*
 * Tests an axis's event and signal bits while holding a lock on the axis object, scales motion
 * values into fixed-point integers, and turns error bits into an exception or a status string.
 */
using Scanner.Hardware;

namespace Scanner.Hardware
{
	public static class PMDUtils
	{
		/// <summary>
		/// Returns true only when every bit in value is set. For example, a two-bit mask with one
		/// of its bits set gives false.
		/// </summary>
		public static bool PMDMotionStatus( IMagellanAxis axis, PMDEventMask value )
		{
			lock ( axis )
			{
				return ( ( axis.EventStatus & value ) == value );
			}
		}

		public static bool PMDSignalStatus( IMagellanAxis axis, PMDSignalMask value )
		{
			lock (axis)
			{
				return ((axis.SignalStatus & value) == value);
			}
		}

		public static int PMDConvertVelocity(long v)
		{
			// For example, v = 3907 gives 65536 * 3907 / 3906.25, which is about 65548.6, and the
			// cast truncates it to 65548.
			return (int)( ( 1L << 16 ) * v * ( 1.0 / 3906.25 ) );
		}

		public static uint PMDConvertAcceleration(long a)
		{
			return (uint)( ( 1L << 16 ) * a * ( 1.0 / 3906.25 ) * ( 1.0 / 3906.25 ) );
		}

		public static uint PMDConvertJerk(long j)
		{
			return (uint)( ( 1L << 32 ) * j * ( 1.0 / 3906.25 ) * ( 1.0 / 3906.25 ) * ( 1.0 / 3906.25 ) );
		}

		/// <summary>
		/// Copies the status under the lock, then runs the check after the lock is released.
		/// </summary>
		public static void HandleErrors(IMagellanAxis axis )
		{
			PMDEventMask status;
			lock ( axis )
			{
				// Set the "event status" as the axis returns it from the DSP
				status = axis.EventStatus;
			}

			HandleErrors( axis, status );
		}

		public static void HandleErrors(IMagellanAxis axis, PMDEventMask mask )
		{
			// Any one of these four bits is enough to throw.
			if ( ( mask & PMDEventMask.InstructionError ) == PMDEventMask.InstructionError ||
				 ( mask & PMDEventMask.CurrentFoldback )  == PMDEventMask.CurrentFoldback ||
				 ( mask & PMDEventMask.DriveException )   == PMDEventMask.DriveException ||
				 ( mask & PMDEventMask.CommutationError ) == PMDEventMask.CommutationError )
			{
				throw new MotionAxisException( "MotionError", axis, mask );
			}
		}

		public static string GetAxisStatus(IMagellanAxis axis)
		{
			PMDEventMask mask;
			PMDInstructionError insErr = PMDInstructionError.NoError;

			lock (axis)
			{
				mask = axis.EventStatus;

				// This is read in the same lock as mask, so both values come from one locked read
				// of the axis.
				if ((mask & PMDEventMask.InstructionError) == PMDEventMask.InstructionError)
					insErr = axis.InstructionError;
			}

			return string.Format( "\r\nEVENT CODE: {0:x} {1}", 
				mask,
				(mask & PMDEventMask.InstructionError) == PMDEventMask.InstructionError ? insErr.ToString( ) : string.Empty );
		}
	}
}
