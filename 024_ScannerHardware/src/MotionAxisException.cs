/*
 * Builds a motion-axis exception that reads the axis's instruction error and drive fault status
 * once, at construction, and only for the event bits that are set. Message later lists one line
 * per flagged event, then the details read earlier. With the message-only constructor, Axis stays
 * null and Message is just the base text.
 */
using System;
using System.Collections.Generic;
using FenteRia;
#nullable enable
namespace Scanner.Hardware
{
  public class MotionAxisException : Exception
  {
    private PMDEventMask eventMask;
    private IMagellanAxis? axis;
    private PMDInstructionError instructionError;
    private PMDDriveFaultStatusMask driveFaultStatus;
    public MotionAxisException(string msg)
      : base(msg)
    {
    }
    public MotionAxisException(string msg, IMagellanAxis axis, PMDEventMask mask)
      : base(msg)
    {
      this.eventMask = mask;
      this.axis = axis;
      // The axis is read now, while its error state is current; without the InstructionError bit
      // the value is NoError.
      this.instructionError = (this.EventMask & PMDEventMask.InstructionError) == PMDEventMask.InstructionError ? this.Axis!.InstructionError : PMDInstructionError.NoError;
      // Without the DriveException bit, driveFaultStatus keeps its default value and is never
      // shown.
      if ((this.EventMask & PMDEventMask.DriveException) == PMDEventMask.DriveException)
        this.driveFaultStatus = this.Axis!.DriveFaultStatus;
    }
    public PMDEventMask EventMask
    {
      get
      {
        return this.eventMask;
      }
    }
    public IMagellanAxis? Axis
    {
      get
      {
        return this.axis;
      }
    }
    private PMDInstructionError InstructionError
    {
      get
      {
        return this.instructionError;
      }
    }
    private PMDDriveFaultStatusMask DriveFaultStatus
    {
      get
      {
        return this.driveFaultStatus;
      }
    }
    public override string Message
    {
      get
      {
        // Only the message-only constructor leaves Axis null, so the event mask is ignored here.
        if (this.Axis == null)
          return base.Message;
        List<string> messageLines = new List<string>() { base.Message };
        if ((this.EventMask & PMDEventMask.InstructionError) == PMDEventMask.InstructionError)
          messageLines.Add("Instruction Error");
        if ((this.EventMask & PMDEventMask.CurrentFoldback) == PMDEventMask.CurrentFoldback)
          messageLines.Add("Current Foldback");
        if ((this.EventMask & PMDEventMask.DriveException) == PMDEventMask.DriveException)
          messageLines.Add("Drive Exception");
        if ((this.EventMask & PMDEventMask.CommutationError) == PMDEventMask.CommutationError)
          messageLines.Add("Commutation Error");
        string message = string.Join("\n", messageLines);
        // Details follow all event names: with InstructionError and DriveException set, the order
        // is the base text, "Instruction Error", "Drive Exception", the instruction detail, then
        // the drive fault detail.
        if ((this.EventMask & PMDEventMask.InstructionError) == PMDEventMask.InstructionError)
          message = string.Format("{0}\n{1}", message, this.InstructionError.ToPresentationString());
        if ((this.EventMask & PMDEventMask.DriveException) == PMDEventMask.DriveException)
          message = string.Format("{0}\n{1}", message, this.DriveFaultStatus.ToPresentationString());
        return message;
      }
    }
  }
}
