/*
 * Groups of plain public value-type fields with no logic; each struct is copied by value, and any
 * unset field defaults to zero.
 */
using System;

namespace Scanner.Hardware.AtlasImpl
{
	public struct TrackAndSettlePars
	{
		public UInt16 TrackingWindow;
		public Int32 SettleTimeMs;
		public UInt16 SettleWindow;
		public UInt32 PositionErrorLimit;
	}

	public struct CurrentFoldbackPars
	{
		public double ContinuousCurrentLimit;
		public double EnergyLimit;
	}

	/// <summary>
	/// These gains are unsigned 16-bit, unlike the signed 32-bit gains in PositionLoopPars, so
	/// negative values cannot be stored.
	/// </summary>
	public struct ServoLoopPars
	{
		public UInt16 ProportionalGain;
		public UInt16 IntegralGain;
		public UInt16 IntegralSumLimit;
	}

	public struct PositionLoopPars
	{
		public Int32 ProportionalGain;
		public Int32 IntegralGain;
		public Int32 IntegralSumLimit;
		public Int32 DerivativeGain;
		public Int32 DerivativeTime;
		public Int32 OutputGain;
	}

	public struct FeedForwardPars
	{
		public Int32 Velocity;
		public Int32 Acceleration;
	}

}
