/*
 * Extends the shared scanner DSP controller contract with Lego calls for the filter truck and BF
 * shutter opto enables, BF shutter motion, slide carrier status, BF lamp intensity and raw
 * ShovelUCBMCommand word arrays.
 */
using Scanner.Hardware.Communication;

namespace Lego.Hardware.Communication
{
    /// <summary>
    /// Interface for the DSP controller used as hardware for Lego.
    /// </summary>
    public interface IDspController : Scanner.Hardware.Communication.IDspController
    {
       void SetFilterTruckOptoEnable(ushort enableVal); 
       ushort GetFilterTruckOptoEnable();	
	   void SetBFShutterOptoEnable(ushort enableVal);
       ushort GetBFShutterOptoEnable();
	   ushort GetBFShutterOptoState();
       /// <summary>
       /// Takes a command as an array of ushort words and returns an array of ushort words.
       /// </summary>
       ushort[] ShovelUCBMCommand(ushort[] command);
       void StartBFShutterMotion(ushort direction, ushort steps);
       ushort GetBFShutterMotionStatus();
	   ushort GetSlideCarrierStatus();
       void SetBFLampIntensity( ushort brightness );

	}
}
