/*
 * Extends the read-only stage view with commands to move the stage and set its ports, joystick and
 * Z mechanism, raises an event on position changes, and adds the connect, initialize and dispose
 * lifecycle.
 */
using System;
using System.Collections.Generic;
using FenteRia;
using Mango.Serialization;

namespace Dralaren.Acquisition
{
   public interface IMotorizedStage : IStageInfo, IMangoSerializable, IComplexSetup, IDisposable
   {
      event Action<PointD_3D> StagePositionChangedEvent;

      IEnumerable<ComPortInfo> ComPortInfos { get; }
      bool JoystickEnabled { get; set; }

      void SetComPortInfos(IEnumerable<ComPortInfo> infos);
      void MakeCurrentZPositionNominal();
      void MoveToLoadPosition();
      void MoveToHomePosition();
      void MoveToRegionCenter(int slideIndex);
      void MoveToXYZ(PointD_3D p);
      void MoveToXY(PointD xy);
      void MoveToZ(double z);
      void SetZMechStatus(ZMechanismStatus mechanismStatus);
   }
}
