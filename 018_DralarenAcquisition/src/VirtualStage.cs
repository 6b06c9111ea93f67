/*
 * Simulates a stage with no hardware: every move only rewrites a cached position, which DoGetXYZ
 * returns, so position reads reflect the last move. Connection, startup, shutdown and polling
 * hooks do nothing, while homing, stage-count moves and setting user limits throw
 * NotImplementedException. The constructor sets one region with one origin and a starting
 * position.
 */
using System;
using System.Drawing;

using FenteRia;
using Dralaren.Acquisition.Impl;

namespace Dralaren.Acquisition
{
	public class VirtualStage : Stage
	{

		/// <summary>
		/// Shared zero-to-zero range passed as all four motion parameter limits in the constructor.
		/// </summary>
		static FenteRia.Range<double> unused = new FenteRia.Range<double>(0, 0);

		public VirtualStage()
			: base(new MotionParameterLimits(unused,unused,unused,unused), SlideOrientation.A1ToA2ByA3ToA4)
		{
			// Region spans X from -5000 to 80000 and Y from -5000 to 30000 (corner plus width and
			// height).
			Rectangle rectRange = new Rectangle(-5000, -5000, 85000, 35000);
			Point[] userPoints = new Point[]{new Point(20000, 2500)};
			SetRegionWithOrigins(RegionsFromLegacy(userPoints,rectRange));

			// Starting position, X 37500 and Y 12500, is the centre of that rectangle, with Z at
			// 0.
			CachedUserPosition = new PointD_3D(37500,12500,0);
		}

		public override bool SlideOnStage{get{return false;}}

		#region Support for Stage virtual functions

		public override bool JoystickEnabled
		{
			get{return false;}
			// Setting is ignored, so the getter stays false.
			set{}
		}

		//
		// Main Stage connection/initialization functions
		//
		protected override void ConnectImpl(){}
		protected override void MakeSafeToInitializeImpl(){}
		protected override void InitializeAfterConnectImpl(){}
		protected override void ShutdownBeforeDisconnectImpl(){}
		protected override void DisconnectImpl(){}

		#endregion

		#region Stage Impl functions

		public override void SetUserLimitsXY(Rectangle limits )
		{
			throw new NotImplementedException();
		}

		protected override PointD_3D DoGetXYZ(){return CachedUserPosition;}
		protected override void DoHomeStage()
		{
			throw new NotImplementedException();
		}
		protected override void DoMakeCurrentPositionHome()
		{
			throw new NotImplementedException();
		}
		protected override void DoMakeCurrentZPositionNominal()
		{
			throw new NotImplementedException();
		}

		protected override void DoMoveToLoadPosition() {}
		/// <summary>
		/// XY replaces the cached X and Y, like DoMoveXYZ, and Z is kept.
		/// </summary>
		protected override void DoMoveXY(PointD XY)
		{
			CachedUserPosition = new PointD_3D(XY, CachedUserPosition.Z);
		}
		protected override void DoMoveXYZ(PointD_3D XYZ)
		{
			CachedUserPosition = XYZ;
		}
		/// <summary>
		/// Keeps the cached XY and replaces only Z.
		/// </summary>
		protected override void DoMoveZ(double Z)
		{
			CachedUserPosition = new PointD_3D(CachedUserPosition.XY, Z);
		}

		protected override void DoShutdown(){}
		protected override void DoStartUp(){}

		protected override PointD_3D GetCurrentPositionInStageCounts()
		{
			throw new NotImplementedException();
		}

		protected override void MoveToStageCountsXY(PointD counts)
		{
			throw new NotImplementedException();
		}


		#endregion

		#region Stage Impl.

		protected override void PollingTask() {}
		protected override void ValidateConfiguration() {}
		protected override void ValidateMotionParameters() {}
       
		#endregion
	}
}
