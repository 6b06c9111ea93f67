internal sealed partial class ImageScaling2
{
	internal abstract partial class BinSpec<T>
	{
		/// <summary>
		/// The bins are laid out over the range by the subclass.
		/// </summary>
		protected BinSpec(Mango.Data.SerializableRange<decimal> range)
		{
			this.InitializeBins(range);
		}
	}
	internal sealed partial class UShortBinSpec
	{
		public UShortBinSpec(Mango.Data.SerializableRange<decimal> range)
			: base(range)
		{
		}
	}
	internal sealed partial class ByteBinSpec
	{
		public ByteBinSpec(Mango.Data.SerializableRange<decimal> range)
			: base(range)
		{
		}
	}
	internal sealed partial class SingleBinSpec
	{
		public SingleBinSpec(Mango.Data.SerializableRange<decimal> range)
			: base(range)
		{
		}
	}
}
