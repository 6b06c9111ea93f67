namespace Dralaren.Acquisition.Impl
{
	/// <summary>
	/// One slot of the native frame-buffer table HamamatsuSensor hands to DCAM (the driver takes the
	/// table as void**): the address of one frame buffer.
	/// </summary>
	internal unsafe struct FrameBufferSlot
	{
		public void* Frame;
	}
}
