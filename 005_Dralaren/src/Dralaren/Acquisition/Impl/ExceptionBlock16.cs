namespace Dralaren.Acquisition.Impl
{
	/// <summary>
	/// One slot of the native frame-buffer table HamamatsuSensor hands to DCAM (the driver takes the
	/// table as void**): the address of one frame buffer. The machine-generated name is the one the
	/// sensor code uses.
	/// </summary>
	internal unsafe struct ExceptionBlock16
	{
		public void* Frame;
	}
}
