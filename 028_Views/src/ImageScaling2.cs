/*
 * Turns a list of 2-D or 3-D pixel arrays of byte, ushort or float into one byte[,,] display
 * image, either by linear stretching between per-layer ranges or by histogram equalization, and
 * computes those ranges from the data. ScaleImages and CalculateRanges read the rank and element
 * type of the first array and dispatch through static dictionaries to one ScalerBase<T> subclass
 * per element type. The scaler clones and prepares the ranges (optional global union, widening of
 * zero-width ranges), then either stretches each layer itself or hands off to its
 * HistogramBuilder<T>. The builder bins every layer with a BinSpec<T>, turns the histograms into
 * byte lookup maps and labels the pixels through them. Output layers follow input order: each
 * plane, or each layer of each cube in turn, takes the next depth index, and the i-th range
 * belongs to the i-th output layer.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Cyvirel.ImageMath;
using FenteRia;
using Mango.Data;

#pragma warning disable 1591 

internal sealed partial class ImageScaling2
{
	/// <summary>
	/// One instance per supported element type, created once in the static constructor and shared
	/// by every call; each instance holds its own histogram builder.
	/// </summary>
	private static readonly ByteScaler byteScaler;
	private static readonly UShortScaler ushortScaler;
	private static readonly SingleScaler singleScaler;
	/// <summary>
	/// Keyed by the element type of the input arrays. Only Byte, UInt16 and Single are registered,
	/// so any other element type makes the dictionary indexer throw KeyNotFoundException.
	/// </summary>
	private static readonly System.Collections.Generic.Dictionary<System.TypeCode,ScalingInvoker> planeScalers;
	private static readonly System.Collections.Generic.Dictionary<System.TypeCode,ScalingInvoker> cubeScalers;
	private static readonly System.Collections.Generic.Dictionary<System.TypeCode,RangeCalculator> planeRangeCalculators;
	private static readonly System.Collections.Generic.Dictionary<System.TypeCode,RangeCalculator> cubeRangeCalculators;
	/// <summary>
	/// Binds each scaler's four entry points into the dispatch tables; the plane tables serve
	/// rank-2 input and the cube tables serve rank-3 input.
	/// </summary>
	static ImageScaling2()
	{
		byteScaler = new ByteScaler( );
		ushortScaler = new UShortScaler( );
		singleScaler = new SingleScaler( );
		cubeScalers = new System.Collections.Generic.Dictionary<System.TypeCode,ScalingInvoker>( );
		cubeScalers[System.TypeCode.Byte] = new ScalingInvoker(byteScaler.ScaleCubes);
		cubeScalers[System.TypeCode.UInt16] = new ScalingInvoker(ushortScaler.ScaleCubes);
		cubeScalers[System.TypeCode.Single] = new ScalingInvoker(singleScaler.ScaleCubes);
		planeScalers = new System.Collections.Generic.Dictionary<System.TypeCode,ScalingInvoker>( );
		planeScalers[System.TypeCode.Byte] = new ScalingInvoker(byteScaler.ScalePlanes);
		planeScalers[System.TypeCode.UInt16] = new ScalingInvoker(ushortScaler.ScalePlanes);
		planeScalers[System.TypeCode.Single] = new ScalingInvoker(singleScaler.ScalePlanes);
		planeRangeCalculators = new System.Collections.Generic.Dictionary<System.TypeCode,RangeCalculator>( );
		planeRangeCalculators[System.TypeCode.Byte] = new RangeCalculator(byteScaler.PlaneRanges);
		planeRangeCalculators[System.TypeCode.UInt16] = new RangeCalculator(ushortScaler.PlaneRanges);
		planeRangeCalculators[System.TypeCode.Single] = new RangeCalculator(singleScaler.PlaneRanges);
		cubeRangeCalculators = new System.Collections.Generic.Dictionary<System.TypeCode,RangeCalculator>( );
		cubeRangeCalculators[System.TypeCode.Byte] = new RangeCalculator(byteScaler.CubeRanges);
		cubeRangeCalculators[System.TypeCode.UInt16] = new RangeCalculator(ushortScaler.CubeRanges);
		cubeRangeCalculators[System.TypeCode.Single] = new RangeCalculator(singleScaler.CubeRanges);
	}
	/// <summary>
	/// Returns a result with null ranges and null image for null or empty input. Otherwise the
	/// first array decides both rank and element type for the whole list; later arrays are cast to
	/// that element type inside the scaler, where an array of another type becomes null.
	/// </summary>
	internal static Mango.Views.ImageScalingResult ScaleImages(System.Collections.Generic.List<System.Array> images,Mango.Views.ScalingType scaling,bool global,Mango.Data.SerializableRange<decimal>[] ranges)
	{
		if( images==null||images.Count( )==0)
			return new Mango.Views.ImageScalingResult(null,null);
		int rank = GetRank(images);
		System.TypeCode typeCode = System.Type.GetTypeCode(images[0].GetType( ).GetElementType( ));
		switch(rank)
		{
			case 2:
				return planeScalers[typeCode](images,scaling,global,ranges);
			// GetRank only lets ranks 2 and 3 through, so this branch handles rank-3 cubes.
			default:
				return cubeScalers[typeCode](images,scaling,global,ranges);
		}
	}
	/// <summary>
	/// Same dispatch as ScaleImages but only computes ranges; it returns null rather than an empty
	/// result for null or empty input, and est_Raw throws inside the scaler.
	/// </summary>
	internal static Mango.Data.SerializableRange<decimal>[] CalculateRanges(System.Collections.Generic.List<System.Array> images,Mango.Views.ScalingType scaling)
	{
		if( images==null||images.Count( )==0)
			return null;
		int rank = GetRank(images);
		System.TypeCode typeCode = System.Type.GetTypeCode(images[0].GetType( ).GetElementType( ));
		switch(rank)
		{
			case 2:
				return planeRangeCalculators[typeCode](images,scaling);
			default:
				return cubeRangeCalculators[typeCode](images,scaling);
		}
	}
	/// <summary>
	/// Throws if the first array is not 2-D or 3-D, or if any array's rank differs from the first.
	/// Reads images[0] without a check, relying on both callers rejecting empty lists first.
	/// </summary>
	private static int GetRank(System.Collections.Generic.List<System.Array> images)
	{
		int rank = images[0].Rank;
		if(rank<2||rank>3)
			throw new System.ArgumentOutOfRangeException("Unknown array dimensionality.");
		if(!images.All(image=>image.Rank==rank))
		{
			throw new System.ArgumentException("All arrays in an image must have the same rank.");
		}
		return rank;
	}
	/// <summary>
	/// Byte specialization: the image library reports limits as bytes, which are widened to
	/// decimal, and histogram equalization goes through ByteHistogramBuilder.
	/// </summary>
	protected sealed class ByteScaler:ScalerBase<byte>
	{
		public ByteScaler()
		{
			// Histogram Builder Initializations
			this.Builder = new ByteHistogramBuilder();
		}
		protected override System.Decimal[] ComputeMinMax(System.Byte[,] plane)
		{
			byte[] limits = null;
			Cyvirel.ImageMath.Inspect.MinMax(ref limits,plane);
			// PlaneRangesFrom reads entry 0 of this array as the range minimum and entry 1 as the
			// maximum.
			return limits.Select<byte,decimal>(value=>value).ToArray( );
		}
		protected override System.Decimal[,] ComputeMinMaxCube(System.Byte[,,] cube)
		{
			byte[,] limits = null;
			Cyvirel.ImageMath.Inspect.MinMaxCube(ref limits,cube);
			return FenteRia.ArrayUtil.ToDecimal(limits);
		}
		protected override System.Decimal[] ComputePopulationLimits(System.Byte[,] plane)
		{
			byte[] limits = null;
			Cyvirel.ImageMath.Inspect.PopulationLimits(ref limits,plane,LowerQuantile,UpperQuantile);
			return limits.Select<byte,decimal>(value=>value).ToArray( );
		}
		protected override System.Decimal[,] ComputePopulationLimitsCube(System.Byte[,,] cube)
		{
			byte[,] limits = null;
			Cyvirel.ImageMath.Inspect.PopulationLimits(ref limits,cube,LowerQuantile,UpperQuantile);
			return FenteRia.ArrayUtil.ToDecimal(limits);
		}
		/// <summary>
		/// Stretches each plane linearly from its own range onto 0..255 and writes it at the next
		/// depth index, so ranges[i] governs plane i and the output depth equals ranges.Length. The
		/// decimal bounds are cast to byte; an explicit decimal-to-byte conversion throws
		/// OverflowException outside 0..255.
		/// </summary>
		protected override void StretchPlanes(ref byte[,,] output,System.Collections.Generic.IEnumerable<System.Byte[ , ]> planes,Mango.Data.SerializableRange<decimal>[] ranges)
		{
			byte[,] stretched = null;
			int layer = 0;
			int layerCount = ranges.Length;
			foreach(byte[,] plane in planes)
			{
				Cyvirel.ImageMath.Transform.StretchDouble(ref stretched,plane,(byte)0,(byte)255,(byte)ranges[layer].Min,(byte)ranges[layer].Max,true);
				// AppendPlane allocates the output on the first plane and replaces it, losing
				// layers already written, whenever a plane's size differs, so all planes are
				// expected to share one size.
				this.AppendPlane(ref output,stretched,layerCount);
				Cyvirel.ImageMath.General.InsertPlane(ref output,stretched,(layer++));
			}
		}
		/// <summary>
		/// Each cube is stretched into a scratch cube, then copied layer by layer into the output.
		/// outputLayer counts layers written so far and is also the offset into ranges: a 3-layer
		/// cube following a 2-layer cube uses ranges[2] to ranges[4].
		/// </summary>
		protected override void StretchCubes(ref byte[,,] output,System.Collections.Generic.IEnumerable<System.Byte[ , , ]> cubes,Mango.Data.SerializableRange<decimal>[] ranges)
		{
			byte[,,] stretchedCube = null;
			byte[,] plane = null;
			int layer,outputLayer = 0;
			int layerCount = ranges.Length;
			foreach(byte[,,] cube in cubes)
			{
				// Stretch
				this.StretchCube(ref stretchedCube,cube,0,255,ranges,outputLayer);
				// The scratch cube has this cube's layer count; each of its layers moves to the
				// next free output depth.
				for(layer = 0;layer<FenteRia.ArrayUtil.Layers(cube);layer++)
				{
					Cyvirel.ImageMath.General.ExtractPlane(ref plane,stretchedCube,layer);
					// Resize
					this.AppendPlane(ref output,plane,layerCount);
					// Move plane
					Cyvirel.ImageMath.General.InsertPlane(ref output,plane,(outputLayer++));
				}
			}
		}
		/// <summary>
		/// Stretches every layer of one cube into output, which is sized or resized to this cube's
		/// layer count. offset shifts the range index so the cube's first layer uses
		/// ranges[offset].
		/// </summary>
		private void StretchCube(ref byte[,,] output,byte[,,] cube,byte lower,byte upper,Mango.Data.SerializableRange<decimal>[] ranges,int offset)
		{
			FenteRia.ArrayUtil.Layers(cube);
			byte[,] stretched = null, plane = null;
			for(int layer = 0;layer<FenteRia.ArrayUtil.Layers(cube);layer++)
			{
				Cyvirel.ImageMath.General.ExtractPlane(ref plane,cube,layer);
				Cyvirel.ImageMath.Transform.StretchDouble(ref stretched,plane,lower,upper,(byte)ranges[layer+offset].Min,(byte)ranges[layer+offset].Max,true);
				this.AppendPlane(ref output,stretched,FenteRia.ArrayUtil.Layers(cube));
				Cyvirel.ImageMath.General.InsertPlane(ref output,stretched,layer);
			}
		}
	}
	internal sealed partial class UShortBinSpec:BinSpec<ushort>
	{
		/// <summary>
		/// Spreads the range over about 4096 bins with an integer step of at least 1. For
		/// 10000..20000 the step is 10000/4095 = 2, Min stays 10000, Count is (20000+1-10000)/2+1 =
		/// 5001 and Max is 20000, so Count is not capped at 4096. For 100..1000 the step is 1;
		/// since 1000 is not above 1*4095, bins start at 0, giving Count 1001 and Max 1000.
		/// </summary>
		protected override void InitializeBins(Mango.Data.SerializableRange<decimal> range)
		{
			int binCount = 4096;
			this.Step = (ushort)Math.Max(1,(int)(range.Max-range.Min)/(binCount-1));
			// Bins start at range.Min only when range.Max lies beyond what step times 4095 reaches
			// from 0; otherwise they start at 0 and values below range.Min get bins of their own.
			this.Min = range.Max>(decimal)(this.Step*(binCount-1))?(ushort)range.Min:(ushort)0;
			// Adding Step-1 rounds the span up to whole steps before the final bin is counted, so
			// the last bin's lower edge is at or above range.Max.
			this.Count = ((ushort)range.Max+(this.Step-1)-this.Min)/this.Step+1;
			// Max is the lower edge of the last bin, so it is not always range.Max. Example: Min
			// 0, step 16, Count 4097 gives 65536, which is held at 65535 rather than wrapping to 0.
			this.Max = (ushort)Math.Min(ushort.MaxValue,this.Min+(this.Count-1)*this.Step);
		}
	}
	internal sealed partial class ByteBinSpec:BinSpec<byte>
	{
		/// <summary>
		/// Byte bins are fixed: one bin per value from 0 with step 1, and range.Min is ignored. A
		/// range of 10..200 gives Min 0, Max 200 and Count 201.
		/// </summary>
		protected override void InitializeBins(Mango.Data.SerializableRange<decimal> range)
		{
			this.Min = 0;
			this.Max = Math.Min((byte)255,(byte)range.Max);
			this.Step = 1;
			this.Count = this.Max-this.Min+1;
		}
	}
	/// <summary>
	/// Shared logic for one element type: range calculation and preparation, linear stretching
	/// through the subclass's abstract limit and stretch methods, and hand-off to Builder for
	/// histogram equalization. Subclass constructors must assign Builder before est_HistoEq is
	/// requested.
	/// </summary>
	protected abstract class ScalerBase<T>
		where T:System.IEquatable<T>
	{
		/// <summary>
		/// Set by each subclass constructor and used only for est_HistoEq.
		/// </summary>
		protected HistogramBuilder<T> Builder;
		protected abstract System.Decimal[] ComputeMinMax(T[,] plane);
		protected abstract System.Decimal[,] ComputeMinMaxCube(T[,,] cube);
		protected abstract System.Decimal[] ComputePopulationLimits(T[,] plane);
		protected abstract System.Decimal[,] ComputePopulationLimitsCube(T[,,] cube);
		protected abstract void StretchPlanes(ref byte[,,] output,System.Collections.Generic.IEnumerable<T[ , ]> planes,Mango.Data.SerializableRange<decimal>[] ranges);
		protected abstract void StretchCubes(ref byte[,,] output,System.Collections.Generic.IEnumerable<T[ , , ]> cubes,Mango.Data.SerializableRange<decimal>[] ranges);
		/// <summary>
		/// Fractions passed to the library's PopulationLimits for the clip-stretch style ranges, in
		/// contrast to the absolute minimum and maximum used for est_MinMax.
		/// </summary>
		protected static readonly float LowerQuantile = 0.0001f;
		protected static readonly float UpperQuantile = 0.9999f;
		/// <summary>
		/// The as-cast yields null for an array of another element type or rank. The sequence is
		/// lazy, so each later enumeration repeats the casts.
		/// </summary>
		public Mango.Views.ImageScalingResult ScalePlanes(System.Collections.Generic.IEnumerable<System.Array> images,Mango.Views.ScalingType scaling,bool global,Mango.Data.SerializableRange<decimal>[] ranges)
		{
			return this.ScalePlaneData(images.Select<System.Array,T[,]>(image=>image as T[,]),scaling,global,ranges);
		}
		public Mango.Views.ImageScalingResult ScaleCubes(System.Collections.Generic.IEnumerable<System.Array> images,Mango.Views.ScalingType scaling,bool global,Mango.Data.SerializableRange<decimal>[] ranges)
		{
			return this.ScaleCubeData(images.Select<System.Array,T[,,]>(image=>image as T[,,]),scaling,global,ranges);
		}
		public Mango.Data.SerializableRange<decimal>[] PlaneRanges(System.Collections.Generic.IEnumerable<System.Array> images,Mango.Views.ScalingType scaling)
		{
			return this.GetPlaneRanges(images.Select<System.Array,T[,]>(image=>image as T[,]),scaling);
		}
		public Mango.Data.SerializableRange<decimal>[] CubeRanges(System.Collections.Generic.IEnumerable<System.Array> images,Mango.Views.ScalingType scaling)
		{
			return this.GetCubeRanges(images.Select<System.Array,T[,,]>(image=>image as T[,,]),scaling);
		}
		private Mango.Views.ImageScalingResult ScalePlaneData(System.Collections.Generic.IEnumerable<T[ , ]> planes,Mango.Views.ScalingType scaling,bool global,Mango.Data.SerializableRange<decimal>[] ranges)
		{
			// Works on a shallow copy, so the entries PrepareRanges replaces are written only to
			// the copy and the caller's array keeps its own entries; the prepared copy is what the
			// result carries.
			Mango.Data.SerializableRange<decimal>[] scalingRanges = ranges.Clone( ) as Mango.Data.SerializableRange<decimal>[];
			this.PrepareRanges(scalingRanges,global);
			// Histogram equalization bins and labels all layers itself; every other scaling type,
			// est_Raw included, takes the linear stretch below.
			if(scaling==Mango.Views.ScalingType.est_HistoEq)
				return this.Builder.Build(planes,scalingRanges,global);
			byte[,,] output = null;
			this.StretchPlanes(ref output,planes,scalingRanges);
			return new Mango.Views.ImageScalingResult(scalingRanges,output);
		}
		private Mango.Views.ImageScalingResult ScaleCubeData(System.Collections.Generic.IEnumerable<T[ , , ]> cubes,Mango.Views.ScalingType scaling,bool global,Mango.Data.SerializableRange<decimal>[] ranges)
		{
			Mango.Data.SerializableRange<decimal>[] scalingRanges = ranges.Clone( ) as Mango.Data.SerializableRange<decimal>[];
			this.PrepareRanges(scalingRanges,global);
			if(scaling==Mango.Views.ScalingType.est_HistoEq)
				return this.Builder.Build(cubes,scalingRanges,global);
			byte[,,] output = null;
			this.StretchCubes(ref output,cubes,scalingRanges);
			return new Mango.Views.ImageScalingResult(scalingRanges,output);
		}
		/// <summary>
		/// Yields one range per non-null plane, in order. For population limits of -3..200,
		/// est_ClipStretchNonNeg and est_ZeroMax both give 0..200; for 5..200 they give 5..200 and
		/// 0..200. est_ZeroMax starts from the population limits, not the absolute maximum.
		/// </summary>
		private Mango.Data.SerializableRange<decimal>[] GetPlaneRanges(System.Collections.Generic.IEnumerable<T[ , ]> planes,Mango.Views.ScalingType scaling)
		{
			switch(scaling)
			{
				case Mango.Views.ScalingType.est_Raw:
					throw new System.ArgumentException("Cannot get limits generically for raw data.");
				case Mango.Views.ScalingType.est_ClipStretch:
				case Mango.Views.ScalingType.est_HistoEq:
					return this.PopulationRanges(planes);
				case Mango.Views.ScalingType.est_ClipStretchNonNeg:
					// Max(0,Min) to Max(0,Max)
					Mango.Data.SerializableRange<decimal>[] nonNegRanges = this.PopulationRanges(planes);
					return nonNegRanges.Select<Mango.Data.SerializableRange<decimal>,Mango.Data.SerializableRange<decimal>>(range=>new Mango.Data.SerializableRange<decimal>(Math.Max(decimal.Zero,range.Min),
																	Math.Max(decimal.Zero,range.Max))).ToArray( );
				case Mango.Views.ScalingType.est_MinMax:
					// Min,Max to Min,Max
					return this.MinMaxRanges(planes);
				case Mango.Views.ScalingType.est_ZeroMax:
					// 0 to Max(0,Max)
					Mango.Data.SerializableRange<decimal>[] zeroRanges = this.PopulationRanges(planes);
					return zeroRanges.Select<Mango.Data.SerializableRange<decimal>,Mango.Data.SerializableRange<decimal>>(range=>new Mango.Data.SerializableRange<decimal>(decimal.Zero,
															Math.Max(decimal.Zero,range.Max))).ToArray( );
				default:
					throw new ArgumentOutOfRangeException(string.Format("Unknown scaling type {0}.",scaling.ToPresentationString( )));
			}
		}
		/// <summary>
		/// Cube counterpart of GetPlaneRanges: each layer of each cube yields one range, in cube
		/// order.
		/// </summary>
		private Mango.Data.SerializableRange<decimal>[] GetCubeRanges(System.Collections.Generic.IEnumerable<T[ , , ]> cubes,Mango.Views.ScalingType scaling)
		{
			switch(scaling)
			{
				case Mango.Views.ScalingType.est_Raw:
					throw new System.ArgumentException("Cannot get limits generically for raw data.");
				case Mango.Views.ScalingType.est_ClipStretch:
				case Mango.Views.ScalingType.est_HistoEq:
					return this.PopulationRanges(cubes);
				case Mango.Views.ScalingType.est_ClipStretchNonNeg:
					// Max(0,Min) to Max(0,Max)
					Mango.Data.SerializableRange<decimal>[] nonNegRanges = this.PopulationRanges(cubes);
					return nonNegRanges.Select<Mango.Data.SerializableRange<decimal>,Mango.Data.SerializableRange<decimal>>(range=>new Mango.Data.SerializableRange<decimal>(Math.Max(decimal.Zero,range.Min),
																	Math.Max(decimal.Zero,range.Max))).ToArray( );
				case Mango.Views.ScalingType.est_MinMax:
					// Min,Max to Min,Max
					return this.MinMaxRanges(cubes);
				case Mango.Views.ScalingType.est_ZeroMax:
					// 0 to Max(0,Max)
					Mango.Data.SerializableRange<decimal>[] zeroRanges = this.PopulationRanges(cubes);
					return zeroRanges.Select<Mango.Data.SerializableRange<decimal>,Mango.Data.SerializableRange<decimal>>(range=>new Mango.Data.SerializableRange<decimal>(decimal.Zero,
															Math.Max(decimal.Zero,range.Max))).ToArray( );
				default:
					throw new ArgumentOutOfRangeException(string.Format("Unknown scaling type {0}.",scaling.ToPresentationString( )));
			}
		}
		/// <summary>
		/// Throws for null, then optionally replaces every range with the union of all of them,
		/// then widens zero-width ranges. Because the union comes first, it is widened only when
		/// every range was one and the same value.
		/// </summary>
		private void PrepareRanges(Mango.Data.SerializableRange<decimal>[] ranges,bool global)
		{
			if(ranges==null)
				throw new ArgumentNullException("Scaling range cannot be null.");
			if(global)
			{
				ApplyGlobalRange(ranges);
			}
			for(int index = 0;index<ranges.Length;index++)
			{
				if(IsDegenerate(ranges[index]))
				{
					ranges[index] = WidenRange(ranges[index]);
				}
			}
		}
		/// <summary>
		/// For 0..100 and 20..300 every entry becomes 0..300. An empty array makes Min throw
		/// InvalidOperationException.
		/// </summary>
		private void ApplyGlobalRange(Mango.Data.SerializableRange<decimal>[] ranges)
		{
			decimal min = ranges.Select<Mango.Data.SerializableRange<decimal>,decimal>(range=>range.Min).Min();
			decimal max = ranges.Select<Mango.Data.SerializableRange<decimal>,decimal>(range=>range.Max).Max();
			for(int index = 0;index<ranges.Length;index++)
			{
				ranges[index] = new Mango.Data.SerializableRange<decimal>(min,max);
			}
		}
		private bool IsDegenerate(Mango.Data.SerializableRange<decimal> range)
		{
			return range.Min==range.Max;
		}
		/// <summary>
		/// Gives a zero-width range a width of one, growing upward when the value is 0 or below and
		/// downward otherwise: 0..0 becomes 0..1, -5..-5 becomes -5..-4, and 255..255 becomes
		/// 254..255, which still fits the byte cast in the stretch methods.
		/// </summary>
		private Mango.Data.SerializableRange<decimal> WidenRange(Mango.Data.SerializableRange<decimal> range)
		{
			return range.Min<=0M?new Mango.Data.SerializableRange<decimal>(range.Min,range.Min+Decimal.One):
					new Mango.Data.SerializableRange<decimal>(range.Max-Decimal.One,range.Max);
		}
		protected Mango.Data.SerializableRange<decimal>[] MinMaxRanges(System.Collections.Generic.IEnumerable<T[ , , ]> cubes)
		{
			// Get limits for each layer in each array.
			return this.CubeRangesFrom(cubes,new CubeRangeFunc(this.ComputeMinMaxCube));
		}
		protected Mango.Data.SerializableRange<decimal>[] MinMaxRanges(System.Collections.Generic.IEnumerable<T[ , ]> planes)
		{
			// Get limits for each layer in each array.
			return this.PlaneRangesFrom(planes,new PlaneRangeFunc(this.ComputeMinMax));
		}
		protected Mango.Data.SerializableRange<decimal>[] PopulationRanges(System.Collections.Generic.IEnumerable<T[ , , ]> cubes)
		{
			// Get limits for each layer in each array.
			return this.CubeRangesFrom(cubes,new CubeRangeFunc(this.ComputePopulationLimitsCube));
		}
		internal Mango.Data.SerializableRange<decimal>[] PopulationRanges(System.Collections.Generic.IEnumerable<T[ , ]> planes)
		{
			// Get limits for each layer in each array.
			return this.PlaneRangesFrom(planes,new PlaneRangeFunc(this.ComputePopulationLimits));
		}
		/// <summary>
		/// Skips null planes, so a plane whose cast failed yields no range and the result can be
		/// shorter than the input list.
		/// </summary>
		protected Mango.Data.SerializableRange<decimal>[] PlaneRangesFrom(System.Collections.Generic.IEnumerable<T[ , ]> planes,PlaneRangeFunc limitsFunc)
		{
			System.Collections.Generic.List<Mango.Data.SerializableRange<decimal>> ranges = new System.Collections.Generic.List<Mango.Data.SerializableRange<decimal>>( );
			foreach(T[,] plane in planes)
			{
				if(plane==null)
					continue;
				decimal[] limits = limitsFunc(plane);
				ranges.Add(new Mango.Data.SerializableRange<decimal>(limits[0],limits[1]));
			}
			return ranges.ToArray( );
		}
		/// <summary>
		/// Null cubes and cubes with no layers are skipped. Each row of the limits table becomes
		/// one range, column 0 as minimum and column 1 as maximum.
		/// </summary>
		protected Mango.Data.SerializableRange<decimal>[] CubeRangesFrom(System.Collections.Generic.IEnumerable<T[ , , ]> cubes,CubeRangeFunc limitsFunc)
		{
			// Get limits for each layer in each array.
			System.Collections.Generic.List<Mango.Data.SerializableRange<decimal>> ranges = new System.Collections.Generic.List<Mango.Data.SerializableRange<decimal>>( );
			foreach(T[,,] cube in cubes)
			{
				if(cube==null||FenteRia.ArrayUtil.Layers(cube)<1)
					continue;
				decimal[,] limits = limitsFunc(cube);
				int layerOfArr = 0;
				while(layerOfArr<limits.GetLength(0))
				{
					ranges.Add(new Mango.Data.SerializableRange<decimal>(limits[layerOfArr,0],limits[layerOfArr,1]));
					layerOfArr+=1;
				}
			}
			return ranges.ToArray( );
		}
		/// <summary>
		/// Only guarantees an output of the plane's size and the requested depth. A matching output
		/// is kept with its contents; otherwise a new zero-filled array replaces it and nothing is
		/// copied over.
		/// </summary>
		protected void AppendPlane(ref byte[,,] output,byte[,] plane,int layerCount)
		{
			if(output==null||FenteRia.ArrayUtil.Size(output)!=FenteRia.ArrayUtil.Size(plane)||FenteRia.ArrayUtil.Layers(output)!=layerCount)
			{
				output = new byte[plane.GetLength(0),plane.GetLength(1),layerCount];
			}
		}
		protected delegate decimal[] PlaneRangeFunc(T[,] plane);
		protected delegate decimal[,] CubeRangeFunc(T[,,] cube);
	}
	/// <summary>
	/// Byte histograms cover the value range up to 255 regardless of the bin spec, whose limits are
	/// used only when labelling.
	/// </summary>
	protected sealed class ByteHistogramBuilder:HistogramBuilder<byte>
	{
		protected override BinSpec<byte> CreateBinSpec(Mango.Data.SerializableRange<decimal> range)
		{
			return new ByteBinSpec(range);
		}
		/// <summary>
		/// One maximum of 255 per layer, so the array length follows the bins array, which both
		/// callers size to the cube's layer count.
		/// </summary>
		protected override int[][] ComputeCubeHistograms(System.Byte[,,] cube,BinSpec<byte>[] bins)
		{
			byte[] maxValues = FenteRia.ArrayUtil.CreateSameSizeInitializedArray<BinSpec<byte>,byte>(bins,(byte)255);
			int[,] histograms = null;
			Cyvirel.ImageMath.Inspect.Histogram(ref histograms,cube,maxValues);
			return FenteRia.ArrayUtil.ToJagged(histograms);
		}
		protected override int[] ComputePlaneHistogram(System.Byte[,] plane,BinSpec<byte> bin)
		{
			int[] histogram = null;
			Cyvirel.ImageMath.Inspect.Histogram(ref histogram,plane,(byte)255);
			return histogram;
		}
		protected override void ApplyCubeLabels(System.Byte[,,] output,System.Byte[,,] cube,byte[][] maps,BinSpec<byte>[] bins,int offset)
		{
			byte[,] plane = null;
			for(int layer = 0;layer<FenteRia.ArrayUtil.Layers(cube);layer++)
			{
				Cyvirel.ImageMath.General.ExtractPlane(ref plane,cube,layer);
				this.ApplyPlaneLabels(output,plane,maps[layer],bins[layer],layer+offset);
			}
		}
		/// <summary>
		/// Turns pixel values into bin indices, then into map entries. Values above the last bin
		/// are clipped into it, so with a bin Count of 201 every pixel above 200 gets the map entry
		/// for 200.
		/// </summary>
		protected override void ApplyPlaneLabels(byte[,,] output,byte[,] plane,byte[] map,BinSpec<byte> bin,int layer)
		{
			byte[,] labeled = null;
			byte[,] clipped = null;
			// Shifts values down by the bin start, saturating at 0, so bin indices begin at 0.
			if(bin.GetMin( )!=0)
			{
				// Set base level to 0.
				Cyvirel.ImageMath.Transform.Subtract(ref clipped,plane,bin.GetMin( ),(byte)0,(byte)255);
				plane = clipped;
			}
			Cyvirel.ImageMath.Transform.Clip(ref clipped,plane,(byte)0,(byte)(bin.GetCount( )-1));
			byte label = 0;
			// The post-increment in the key selector numbers the map entries in order, so key i
			// holds map[i] and the lookup turns a bin index into its equalized output value.
			System.Collections.Generic.Dictionary<byte,byte> labels = map.ToDictionary<byte,byte,byte>(value=>label++,value=>value);
			Cyvirel.ImageMath.Transform.AssignLabelAttribute(ref labeled,clipped,labels);
			Cyvirel.ImageMath.General.InsertPlane(ref output,labeled,layer);
		}
	}
	/// <summary>
	/// Float data is binned into a fixed number of bins per layer between each SingleBinSpec's Min
	/// and Max.
	/// </summary>
	protected sealed class SingleHistogramBuilder:HistogramBuilder<float>
	{
		protected override BinSpec<float> CreateBinSpec(Mango.Data.SerializableRange<decimal> range)
		{
			return new SingleBinSpec(range);
		}
		protected override int[][] ComputeCubeHistograms(System.Single[,,] cube,BinSpec<float>[] bins)
		{
			float[] mins = bins.Select<BinSpec<float>,float>(bin=>bin.GetMin( )).ToArray( );
			float[] maxs = bins.Select<BinSpec<float>,float>(bin=>bin.GetMax( )).ToArray( );
			// The library takes one bin count for the whole cube, read from the first spec; every
			// SingleBinSpec sets Count to 4096, so all layers agree.
			int binCount = bins.First( ).GetCount( );
			int[,] histograms = null;
			Cyvirel.ImageMath.Inspect.HistogramSelectBinCount(ref histograms,cube,mins,maxs,binCount);
			return FenteRia.ArrayUtil.ToJagged(histograms);
		}
		protected override int[] ComputePlaneHistogram(System.Single[,] plane,BinSpec<float> bin)
		{
			int[] histogram = null;
			Cyvirel.ImageMath.Inspect.HistogramSelectBinCount(ref histogram,plane,bin.GetMin( ),bin.GetMax( ),bin.GetCount( ));
			return histogram;
		}
		protected override void ApplyCubeLabels(System.Byte[,,] output,System.Single[,,] cube,byte[][] maps,BinSpec<float>[] bins,int offset)
		{
			float[,] plane = null;
			for(int layer = 0;layer<FenteRia.ArrayUtil.Layers(cube);layer++)
			{
				Cyvirel.ImageMath.General.ExtractPlane(ref plane,cube,layer);
				this.ApplyPlaneLabels(output,plane,maps[layer],bins[layer],layer+offset);
			}
		}
		protected override void ApplyPlaneLabels(byte[,,] output,float[,] plane,byte[] map,BinSpec<float> bin,int layer)
		{
			byte[,] labeled = null;
			ushort[,] binned = null;
			// Maps each layer's Min..Max onto 0..map.Length-1 so that each pixel becomes a bin
			// index usable as a key in the labels dictionary.
			Cyvirel.ImageMath.Transform.Stretch(ref binned,plane,(ushort)0,(ushort)(map.Length-1),bin.GetMin( ),bin.GetMax( ),true);
			ushort label = 0;
			System.Collections.Generic.Dictionary<ushort,byte> labels = map.ToDictionary<byte,ushort,byte>(value=>label++,value=>value);
			Cyvirel.ImageMath.Transform.AssignLabelAttribute(ref labeled,binned,labels);
			Cyvirel.ImageMath.General.InsertPlane(ref output,labeled,layer);
		}
	}
	/// <summary>
	/// UInt16 specialization; apart from element type and casts it follows ByteScaler, and its
	/// histograms go through UShortHistogramBuilder, whose bins can start above 0 and be wider than
	/// one value.
	/// </summary>
	protected sealed class UShortScaler:ScalerBase<ushort>
	{
		public UShortScaler()
		{
			// Histogram Builder Initializations
			this.Builder = new UShortHistogramBuilder();
		}
		protected override System.Decimal[] ComputeMinMax(System.UInt16[,] plane)
		{
			ushort[] limits = null;
			Cyvirel.ImageMath.Inspect.MinMax(ref limits,plane);
			return limits.Select<ushort,decimal>(value=>value).ToArray( );
		}
		protected override System.Decimal[,] ComputeMinMaxCube(System.UInt16[,,] cube)
		{
			ushort[,] limits = null;
			Cyvirel.ImageMath.Inspect.MinMaxCube(ref limits,cube);
			return FenteRia.ArrayUtil.ToDecimal(limits);
		}
		protected override System.Decimal[] ComputePopulationLimits(System.UInt16[,] plane)
		{
			ushort[] limits = null;
			Cyvirel.ImageMath.Inspect.PopulationLimits(ref limits,plane,LowerQuantile,UpperQuantile);
			return limits.Select<ushort,decimal>(value=>value).ToArray( );
		}
		protected override System.Decimal[,] ComputePopulationLimitsCube(System.UInt16[,,] cube)
		{
			ushort[,] limits = null;
			Cyvirel.ImageMath.Inspect.PopulationLimits(ref limits,cube,LowerQuantile,UpperQuantile);
			return FenteRia.ArrayUtil.ToDecimal(limits);
		}
		protected override void StretchPlanes(ref byte[,,] output,System.Collections.Generic.IEnumerable<System.UInt16[ , ]> planes,Mango.Data.SerializableRange<decimal>[] ranges)
		{
			byte[,] stretched = null;
			int layer = 0;
			int layerCount = ranges.Length;
			foreach(ushort[,] plane in planes)
			{
				// Range bounds are cast to ushort; a decimal outside 0..65535 throws
				// OverflowException here.
				Cyvirel.ImageMath.Transform.StretchDouble(ref stretched,plane,(byte)0,(byte)255,(ushort)ranges[layer].Min,(ushort)ranges[layer].Max,true);
				this.AppendPlane(ref output,stretched,layerCount);
				Cyvirel.ImageMath.General.InsertPlane(ref output,stretched,(layer++));
			}
		}
		protected override void StretchCubes(ref byte[,,] output,System.Collections.Generic.IEnumerable<System.UInt16[ , , ]> cubes,Mango.Data.SerializableRange<decimal>[] ranges)
		{
			byte[,,] stretchedCube = null;
			byte[,] plane = null;
			int layer,outputLayer = 0;
			int layerCount = ranges.Length;
			foreach(ushort[,,] cube in cubes)
			{
				// Stretch
				this.StretchCube(ref stretchedCube,cube,0,255,ranges,outputLayer);
				for(layer = 0;layer<FenteRia.ArrayUtil.Layers(cube);layer++)
				{
					Cyvirel.ImageMath.General.ExtractPlane(ref plane,stretchedCube,layer);
					// Resize
					this.AppendPlane(ref output,plane,layerCount);
					// Move plane
					Cyvirel.ImageMath.General.InsertPlane(ref output,plane,(outputLayer++));
				}
			}
		}
		/// <summary>
		/// Same per-layer stretch as ByteScaler.StretchCube, with the range bounds cast to ushort.
		/// </summary>
		private void StretchCube(ref byte[,,] output,ushort[,,] cube,byte lower,byte upper,Mango.Data.SerializableRange<decimal>[] ranges,int offset)
		{
			FenteRia.ArrayUtil.Layers(cube);
			byte[,] stretched = null;
			ushort[,] plane = null;
			for(int layer = 0;layer<cube.GetLength(2);layer++)
			{
				Cyvirel.ImageMath.General.ExtractPlane(ref plane,cube,layer);
				Cyvirel.ImageMath.Transform.StretchDouble(ref stretched,plane,lower,upper,(ushort)ranges[layer+offset].Min,(ushort)ranges[layer+offset].Max,true);
				this.AppendPlane(ref output,stretched,FenteRia.ArrayUtil.Layers(cube));
				Cyvirel.ImageMath.General.InsertPlane(ref output,stretched,layer);
			}
		}
	}
	internal sealed partial class SingleBinSpec:BinSpec<float>
	{
		/// <summary>
		/// Float bins number 4096 and span exactly range.Min..range.Max; for 0..4095 the step is 1.
		/// </summary>
		protected override void InitializeBins(Mango.Data.SerializableRange<decimal> range)
		{
			this.Min = (float)range.Min;
			this.Max = (float)range.Max;
			this.Count = 4096;
			this.Step = (this.Max-this.Min)/(this.Count-1);
		}
	}
	/// <summary>
	/// Float specialization. Limits are converted to decimal, and that explicit conversion throws
	/// OverflowException for NaN, infinities or magnitudes beyond decimal's range.
	/// </summary>
	protected sealed class SingleScaler:ScalerBase<float>
	{
		public SingleScaler()
		{
			// Histogram Builder Initializations
			this.Builder = new SingleHistogramBuilder();
		}
		protected override System.Decimal[] ComputeMinMax(System.Single[,] plane)
		{
			float[] limits = null;
			Cyvirel.ImageMath.Inspect.MinMax(ref limits,plane);
			return limits.Select<float,decimal>(value=>(decimal)value).ToArray( );
		}
		protected override System.Decimal[,] ComputeMinMaxCube(System.Single[,,] cube)
		{
			float[,] limits = null;
			Cyvirel.ImageMath.Inspect.MinMaxCube(ref limits,cube);
			return FenteRia.ArrayUtil.ToDecimal(limits);
		}
		protected override System.Decimal[] ComputePopulationLimits(System.Single[,] plane)
		{
			float[] limits = null;
			Cyvirel.ImageMath.Inspect.PopulationLimits(ref limits,plane,LowerQuantile,UpperQuantile);
			return limits.Select<float,decimal>(value=>(decimal)value).ToArray( );
		}
		protected override System.Decimal[,] ComputePopulationLimitsCube(System.Single[,,] cube)
		{
			float[,] limits = null;
			Cyvirel.ImageMath.Inspect.PopulationLimits(ref limits,cube,LowerQuantile,UpperQuantile);
			return FenteRia.ArrayUtil.ToDecimal(limits);
		}
		protected override void StretchPlanes(ref byte[,,] output,System.Collections.Generic.IEnumerable<System.Single[ , ]> planes,Mango.Data.SerializableRange<decimal>[] ranges)
		{
			byte[,] stretched = null;
			int layer = 0;
			int layerCount = ranges.Length;
			foreach(float[,] plane in planes)
			{
				// Range bounds are cast from decimal to float, so very large or very precise
				// values are rounded.
				Cyvirel.ImageMath.Transform.StretchDouble(ref stretched,plane,(byte)0,(byte)255,(float)ranges[layer].Min,(float)ranges[layer].Max,true);
				this.AppendPlane(ref output,stretched,layerCount);
				Cyvirel.ImageMath.General.InsertPlane(ref output,stretched,(layer++));
			}
		}
		protected override void StretchCubes(ref byte[,,] output,System.Collections.Generic.IEnumerable<System.Single[ , , ]> cubes,Mango.Data.SerializableRange<decimal>[] ranges)
		{
			byte[,,] stretchedCube = null;
			byte[,] plane = null;
			int layer,outputLayer = 0;
			int layerCount = ranges.Length;
			foreach(float[,,] cube in cubes)
			{
				// Stretch
				this.StretchCube(ref stretchedCube,cube,0,255,ranges,outputLayer);
				for(layer = 0;layer<FenteRia.ArrayUtil.Layers(cube);layer++)
				{
					Cyvirel.ImageMath.General.ExtractPlane(ref plane,stretchedCube,layer);
					// Resize
					this.AppendPlane(ref output,plane,layerCount);
					// Move plane
					Cyvirel.ImageMath.General.InsertPlane(ref output,plane,(outputLayer++));
				}
			}
		}
		/// <summary>
		/// Same per-layer stretch as ByteScaler.StretchCube, with the range bounds cast to float.
		/// </summary>
		private void StretchCube(ref byte[,,] output,float[,,] cube,byte lower,byte upper,Mango.Data.SerializableRange<decimal>[] ranges,int offset)
		{
			byte[,] stretched = null;
			float[,] plane = null;
			for(int layer = 0;layer<FenteRia.ArrayUtil.Layers(cube);layer++)
			{
				Cyvirel.ImageMath.General.ExtractPlane(ref plane,cube,layer);
				Cyvirel.ImageMath.Transform.StretchDouble(ref stretched,plane,lower,upper,(float)ranges[layer+offset].Min,(float)ranges[layer+offset].Max,true);
				this.AppendPlane(ref output,stretched,FenteRia.ArrayUtil.Layers(cube));
				Cyvirel.ImageMath.General.InsertPlane(ref output,stretched,layer);
			}
		}
	}
	/// <summary>
	/// UShort histograms use each spec's Min, Max and Step, so the number of bins follows
	/// UShortBinSpec rather than a fixed count.
	/// </summary>
	protected sealed class UShortHistogramBuilder:HistogramBuilder<ushort>
	{
		protected override BinSpec<ushort> CreateBinSpec(Mango.Data.SerializableRange<decimal> range)
		{
			return new UShortBinSpec(range);
		}
		/// <summary>
		/// One min, max and step per layer, taken from the slice of specs the caller passes for
		/// this cube.
		/// </summary>
		protected override int[][] ComputeCubeHistograms(System.UInt16[,,] cube,BinSpec<ushort>[] bins)
		{
			ushort[] mins = bins.Select<BinSpec<ushort>,ushort>(bin=>bin.GetMin( )).ToArray( );
			ushort[] maxs = bins.Select<BinSpec<ushort>,ushort>(bin=>bin.GetMax( )).ToArray( );
			ushort[] steps = bins.Select<BinSpec<ushort>,ushort>(bin=>bin.GetStep( )).ToArray( );
			int[,] histograms = null;
			Cyvirel.ImageMath.Inspect.HistogramSelectBin(ref histograms,cube,mins,maxs,steps);
			return FenteRia.ArrayUtil.ToJagged(histograms);
		}
		protected override int[] ComputePlaneHistogram(System.UInt16[,] plane,BinSpec<ushort> bin)
		{
			int[] histogram = null;
			Cyvirel.ImageMath.Inspect.HistogramSelectBin(ref histogram,plane,bin.GetMin( ),bin.GetMax( ),bin.GetStep( ));
			return histogram;
		}
		protected override void ApplyCubeLabels(System.Byte[,,] output,System.UInt16[,,] cube,byte[][] maps,BinSpec<ushort>[] bins,int offset)
		{
			ushort[,] plane = null;
			for(int layer = 0;layer<FenteRia.ArrayUtil.Layers(cube);layer++)
			{
				Cyvirel.ImageMath.General.ExtractPlane(ref plane,cube,layer);
				this.ApplyPlaneLabels(output,plane,maps[layer],bins[layer],layer+offset);
			}
		}
		/// <summary>
		/// Converts pixel values to bin indices in three steps: subtract the bin start (saturating
		/// at 0), scale when the step is not 1, then clip to the map's last index. With bins
		/// starting at 10000, a pixel of 10007 becomes 7 before scaling and a pixel of 9000 becomes
		/// 0.
		/// </summary>
		protected override void ApplyPlaneLabels(byte[,,] output,System.UInt16[,] plane,byte[] map,BinSpec<ushort> bin,int layer)
		{
			byte[,] labeled = null;
			ushort[,] transformed = null;
			if(bin.GetMin( )!=0||bin.GetStep( )!=1)
			{
				// Subtract base level from each image.
				if(bin.GetMin( )!=0)
				{
					// The bin base is subtracted, saturating at 0.
					Cyvirel.ImageMath.Transform.Subtract(ref transformed,plane,bin.GetMin( ),(ushort)0,ushort.MaxValue);
					plane = transformed;
				}
				// Scale.
				if(bin.GetStep( )!=1)
				{
					// Called with 1 and the bin step and bounded to 0..Count, so offsets from the
					// bin start are brought down to bin units.
					Cyvirel.ImageMath.Transform.Scale(ref transformed,plane,(ushort)1,bin.GetStep( ),(ushort)0,(ushort)bin.GetCount( ),false);
					plane = transformed;
				}
			}
			// Anything past the last bin of the histogram (map) is folded into it before the labels are looked up.
			Cyvirel.ImageMath.Transform.Clip(ref transformed,plane,(ushort)0,(ushort)(map.Length-1));
			ushort label = 0;
			System.Collections.Generic.Dictionary<ushort,byte> labels = map.ToDictionary<byte,ushort,byte>(value=>label++,value=>value);
			Cyvirel.ImageMath.Transform.AssignLabelAttribute(ref labeled,transformed,labels);
			Cyvirel.ImageMath.General.InsertPlane(ref output,labeled,layer);
		}
	}
	internal abstract partial class BinSpec<T>
		where T:System.IEquatable<T>
	{
		/// <summary>
		/// Bin layout for one layer: Min is the start of the first bin, Step the width of each bin,
		/// Count the number of bins and Max as set by the subclass; InitializeBins fills all four
		/// from a decimal range.
		/// </summary>
		protected T Min;
		protected T Max;
		protected int Count;
		protected T Step;
		protected abstract void InitializeBins(Mango.Data.SerializableRange<decimal> range);
		public T GetMin( )
		{
			return this.Min;
		}
		public T GetMax( )
		{
			return this.Max;
		}
		public int GetCount( )
		{
			return this.Count;
		}
		public T GetStep( )
		{
			return this.Step;
		}
	}
	/// <summary>
	/// Histogram equalization for element type T. Build checks the inputs, creates one BinSpec per
	/// range, computes one histogram per output layer or one summed histogram in global mode, turns
	/// each into a byte map, forces map entry 0 in SetEmptyBins, and then has the subclass label
	/// each layer's pixels through its map.
	/// </summary>
	protected abstract class HistogramBuilder<T>
		where T:System.IEquatable<T>
	{
		protected abstract int[] ComputePlaneHistogram(T[,] plane,BinSpec<T> bin);
		protected abstract int[][] ComputeCubeHistograms(T[,,] cube,BinSpec<T>[] bins);
		protected abstract void ApplyPlaneLabels(byte[,,] output,T[,] plane,byte[] map,BinSpec<T> bin,int layer);
		protected abstract void ApplyCubeLabels(byte[,,] output,T[,,] cube,byte[][] maps,BinSpec<T>[] bins,int offset);
		protected abstract BinSpec<T> CreateBinSpec(Mango.Data.SerializableRange<decimal> range);
		/// <summary>
		/// A histogram counts as flat when its largest bin is at most this many times its smallest;
		/// otherwise bins are capped at this many times the average.
		/// </summary>
		protected readonly float FlatnessRatio = 10f;
		protected HistogramBuilder()
		{ }
		/// <summary>
		/// The cubes sequence is enumerated several times (counting, sizing, histograms,
		/// labelling), so it must yield the same cubes each time. Output depth equals the total
		/// layer count; height and width come from the first cube.
		/// </summary>
		public Mango.Views.ImageScalingResult Build(System.Collections.Generic.IEnumerable<T[ , , ]> cubes,Mango.Data.SerializableRange<decimal>[] ranges,bool global)
		{
			if(cubes==null)
				throw new System.NullReferenceException("Image data cannot be empty.");
			int layer;
			int layerCount = this.TotalCount(cubes);
			if(layerCount==0)
				throw new System.ArgumentException("Image data cannot be empty.");
			// Each output layer needs exactly one range: two cubes of 2 and 3 layers need 5
			// ranges.
			if(ranges.Length!=layerCount)
				throw new System.ArgumentException("Number of scaling options does not match number of layers.");
			// In global mode every range must compare equal to the first, which the union step in
			// PrepareRanges arranges; bins[0] then stands for all layers.
			if(global&&!ranges.All<Mango.Data.SerializableRange<decimal>>(range=>range==ranges[0]))
			{
				throw new System.ArgumentException("Cannot enforce global brightness while having per-layer brightness.");
			}
			System.Drawing.Size size = FenteRia.ArrayUtil.Size(cubes.First<T[,,]>( ));
			byte[,,] output = new byte[size.Height,size.Width,layerCount];
			BinSpec<T>[] bins = ranges.Select<Mango.Data.SerializableRange<decimal>,BinSpec<T>>(range=>this.CreateBinSpec(range)).ToArray( );
			// Global mode sums all layers into one histogram so every layer gets the same map;
			// otherwise each layer gets its own.
			int[][] histograms = global ? this.SumHistograms(cubes,bins[0]) : this.ComputeHistograms(cubes,bins);
			byte[][] maps = this.NormalizeHistograms(histograms);
			// Runs after normalization so it overrides entry 0 of every layer's map, where pixels
			// of the first bin land, including those clipped up from below.
			this.SetEmptyBins(maps,ranges);
			layer = 0;
			// layer holds the first output depth of the current cube, so the bins, maps and output
			// offset for a cube of n layers are the next n entries.
			foreach(T[,,] cube in cubes)
			{
				int cubeLayers = FenteRia.ArrayUtil.Layers(cube);
				BinSpec<T>[] cubeBins = bins.Skip(layer).Take(cubeLayers).ToArray( );
				byte[][] cubeMaps = maps.Skip(layer).Take(cubeLayers).ToArray( );
				this.ApplyCubeLabels(output,cube,cubeMaps,cubeBins,layer);
				layer += cubeLayers;
			}
			return new Mango.Views.ImageScalingResult(ranges,output);
		}
		/// <summary>
		/// Plane version of Build with the same checks and steps, one output layer per element of
		/// planes.
		/// </summary>
		public Mango.Views.ImageScalingResult Build(System.Collections.Generic.IEnumerable<T[ , ]> planes,Mango.Data.SerializableRange<decimal>[] ranges,bool global)
		{
			if(planes==null)
				throw new System.NullReferenceException("Image data cannot be empty.");
			int layer;
			int layerCount = this.TotalCount(planes);
			if(layerCount==0)
				throw new System.ArgumentException("Image data cannot be empty.");
			if(ranges.Length!=layerCount)
				throw new System.ArgumentException("Number of scaling options does not match number of layers.");
			if(global&&!ranges.All<Mango.Data.SerializableRange<decimal>>(range=>range==ranges[0]))
			{
				throw new System.ArgumentException("Cannot enforce global brightness while having per-layer brightness.");
			}
			System.Drawing.Size size = FenteRia.ArrayUtil.Size(planes.First<T[,]>( ));
			byte[,,] output = new byte[size.Height,size.Width,layerCount];
			BinSpec<T>[] bins = ranges.Select<Mango.Data.SerializableRange<decimal>,BinSpec<T>>(range=>this.CreateBinSpec(range)).ToArray( );
			int[][] histograms = global ? this.SumHistograms(planes,bins[0]) : this.ComputeHistograms(planes,bins);
			byte[][] maps = this.NormalizeHistograms(histograms);
			this.SetEmptyBins(maps,ranges);
			layer = 0;
			foreach(T[,] plane in planes)
			{
				this.ApplyPlaneLabels(output,plane,maps[layer],bins[layer],layer);
				layer++;
			}
			return new Mango.Views.ImageScalingResult(ranges,output);
		}
		/// <summary>
		/// Bins every layer of every cube under the one shared spec, adds the counts into a single
		/// array sized by the first layer histogram, then hands that same array to every layer.
		/// </summary>
		protected int[][] SumHistograms(System.Collections.Generic.IEnumerable<T[ , , ]> cubes,BinSpec<T> bin)
		{
			int layer;
			int[] histogram = null;
			foreach(T[,,] cube in cubes)
			{
				BinSpec<T>[] cubeBins = new BinSpec<T>[FenteRia.ArrayUtil.Layers(cube)];
				FenteRia.ArrayUtil.AssignAll(cubeBins,bin);
				int[][] layerHistograms = this.ComputeCubeHistograms(cube,cubeBins);
				for(layer = 0;layer<FenteRia.ArrayUtil.Layers(cube);layer++)
				{
					// In global mode the counts from every layer of every cube are summed into one
					// histogram under the shared bin spec, sized like the builder's own histograms.
					histogram = histogram ?? new int[layerHistograms[layer].Length];
					FenteRia.ArrayUtil.SumWith(histogram,layerHistograms[layer]);
				}
			}
			return this.ReplicateHistogram(histogram,this.TotalCount(cubes));
		}
		/// <summary>
		/// Every slot holds the same array instance; it is only read from then on, because
		/// ClipAndRedistribute and ClearFirstNonZeroBin return new arrays whenever they change
		/// anything.
		/// </summary>
		private int[][] ReplicateHistogram(int[] histogram,int count)
		{
			int[][] histograms = new int[count][];
			for(int i = 0;i<count;i++)
			{
				histograms[i] = histogram;
			}
			return histograms;
		}
		/// <summary>
		/// Gives each cube the slice of bins starting at its first output layer and stores its
		/// layer histograms at the matching indices.
		/// </summary>
		protected int[][] ComputeHistograms(System.Collections.Generic.IEnumerable<T[ , , ]> cubes,BinSpec<T>[] bins)
		{
			int layer = 0;
			int[][] histograms = new int[this.TotalCount(cubes)][];
			foreach(T[,,] cube in cubes)
			{
				BinSpec<T>[] cubeBins = bins.Skip(layer).Take(FenteRia.ArrayUtil.Layers(cube)).ToArray( );
				int[][] cubeHistograms = this.ComputeCubeHistograms(cube,cubeBins);
				for(int index = 0;index<FenteRia.ArrayUtil.Layers(cube);index++)
				{
					histograms[layer+index] = cubeHistograms[index];
				}
				layer += FenteRia.ArrayUtil.Layers(cube);
			}
			return histograms;
		}
		/// <summary>
		/// Gets the total number of 2 dimensional layers it has within it.
		/// </summary>
		protected int TotalCount(System.Collections.Generic.IEnumerable<T[ , , ]> cubes)
		{
			// Cubes with zero layers add nothing to the count.
			return cubes.Select<T[,,],int>(cube=>FenteRia.ArrayUtil.Layers(cube)).Sum( );
		}
		/// <summary>
		/// Plane version of the global sum: each plane is binned with the shared spec and added
		/// into one array, which is then replicated per plane.
		/// </summary>
		protected int[][] SumHistograms(System.Collections.Generic.IEnumerable<T[ , ]> planes,BinSpec<T> bin)
		{
			int[] histogram = null;
			foreach(T[,] plane in planes)
			{
				int[] planeHistogram = this.ComputePlaneHistogram(plane,bin);
				histogram = histogram ?? new int[planeHistogram.Length];
				FenteRia.ArrayUtil.SumWith(histogram,planeHistogram);
			}
			return this.ReplicateHistogram(histogram,this.TotalCount(planes));
		}
		protected int[][] ComputeHistograms(System.Collections.Generic.IEnumerable<T[ , ]> planes,BinSpec<T>[] bins)
		{
			int[][] histograms = new int[this.TotalCount(planes)][];
			int layer = 0;
			foreach(T[,] plane in planes)
			{
				histograms[layer] = this.ComputePlaneHistogram(plane,bins[layer]);
				layer++;
			}
			return histograms;
		}
		/// <summary>
		/// Gets the total number of 2 dimensional layers it has within it.
		/// </summary>
		protected int TotalCount(System.Collections.Generic.IEnumerable<T[ , ]> planes)
		{
			// Counts every element, null ones included.
			return planes.Count( );
		}
		/// <summary>
		/// Merges an arrays of ranges into a single range.
		/// </summary>
		protected Mango.Data.SerializableRange<decimal> MergeRanges(Mango.Data.SerializableRange<decimal>[] ranges)
		{
			// Starts from the first entry and folds in every entry, the first included; an empty
			// array throws IndexOutOfRangeException.
			Mango.Data.SerializableRange<decimal> merged = ranges[0];
			foreach(Mango.Data.SerializableRange<decimal> range in ranges)
			{
				merged.Merge(range);
			}
			return merged;
		}
		/// <summary>
		/// Creates a separate map array for each histogram, even when global mode passed the same
		/// histogram in every slot, so SetEmptyBins can change one map without touching the others.
		/// </summary>
		protected byte[][] NormalizeHistograms(int[][] histograms)
		{
			int count = histograms.Length;
			byte[][] maps = new byte[count][];
			for(int index = 0;index<count;index++)
			{
				maps[index] = this.NormalizeHistograms(histograms[index]);
			}
			return maps;
		}
		/// <summary>
		/// Builds one equalization map: clip and redistribute counts, empty the lowest populated
		/// bin, then scale the running total to 0..255 with rounding. For [0,4,2,2] nothing is
		/// clipped, clearing gives [0,0,2,2], the running sums are [0,0,2,4] over a total of 4, and
		/// the map is 0, 0, 128, 255.
		/// </summary>
		protected byte[] NormalizeHistograms(int[] histogram)
		{
			histogram = this.ClipAndRedistribute(histogram);
			// Emptying the lowest populated bin gives it a running sum of 0, so the darkest values
			// present map to 0 and the other bins share the full output range.
			histogram = this.ClearFirstNonZeroBin(histogram);
			int bin,binCount;
			byte[] map;
			int[] cumulative = this.CumulativeSums(histogram);
			int total = histogram.Sum( );
			binCount = histogram.Length;
			map = new byte[binCount];
			float value;
			FenteRia.Range<float> bounds = new FenteRia.Range<float>(0f,255f);
			for(bin = 0;bin<binCount;bin++)
			{
				// The total leaves out the cleared bin, so the last populated bin reaches 255.
				value = 255f*cumulative[bin]/total;
				map[bin] = (byte)bounds.Bound(0.5f+value);
			}
			return map;
		}
		/// <summary>
		/// Works on a copy and zeroes only the first non-zero entry; an all-zero histogram comes
		/// back as an unchanged copy.
		/// </summary>
		protected int[] ClearFirstNonZeroBin(int[] histogram)
		{
			int[] cleared = histogram.Clone( ) as int[];
			for(int index = 0;index<cleared.Length;index++)
			{
				if(cleared[index]!=0)
				{
					cleared[index] = 0;
					return cleared;
				}
			}
			return cleared;
		}
		protected int[] CumulativeSums(int[] histogram)
		{
			int count = histogram.Length;
			int[] sums = new int[count];
			for(int index = 0;index<count;index++)
			{
				sums[index] = index==0?histogram[index]:histogram[index]+sums[index-1];
			}
			return sums;
		}
		/// <summary>
		/// Limits how far one bin can dominate the map: in a non-flat histogram each bin is capped
		/// at ten times the average and the removed counts are shared out evenly. With 100 bins
		/// totalling 1000, one at 600 and none other above 100, the cap is 100, that bin loses 500
		/// and every bin gains 5.
		/// </summary>
		protected int[] ClipAndRedistribute(int[] histogram)
		{
			if(this.IsFlat(histogram))
				return histogram;
			int total = histogram.Sum( );
			int clipLimit = this.ComputeClipLimit(histogram,total);
			int[] clipped = histogram.Select<int,int>(value=>Math.Min(value,clipLimit)).ToArray( );
			this.Redistribute(clipped,total);
			return clipped;
		}
		private bool IsFlat(int[] histogram)
		{
			if(histogram.Length==0)
				return true;
			// Any empty bin makes the smallest count 0, so a histogram with an empty bin counts as
			// flat only when all its bins are empty. For [20,100,150], 150 is within 10 × 20 =
			// 200, so it is flat and left unchanged.
			return histogram.Max( )<=(int)(histogram.Min( )*FlatnessRatio);
		}
		private int ComputeClipLimit(int[] histogram,int total)
		{
			// The average is floored by integer division and kept at least 1, so the cap is at
			// least 10.
			int average = Math.Max(1,total/histogram.Length);
			return (int)(FlatnessRatio*average);
		}
		private void Redistribute(int[] histogram,int total)
		{
			// Integer division drops the remainder, so up to histogram.Length-1 of the removed
			// counts are not put back.
			int share = (total-histogram.Sum( ))/histogram.Length;
			for(int index = 0;index<histogram.Length;index++)
			{
				histogram[index] += share;
			}
		}
		/// <summary>
		/// Overwrites entry 0 of map i with 128 when range i reports IsEmpty, otherwise 0. Indexing
		/// maps by the range count relies on Build's check that both counts match.
		/// </summary>
		protected void SetEmptyBins(byte[][] maps,Mango.Data.SerializableRange<decimal>[] ranges)
		{
			for(int i = 0;i<ranges.Length;i++)
			{
				maps[i][0] = ranges[i].IsEmpty?(byte)128:(byte)0;
			}
		}
	}
	/// <summary>
	/// Signatures of the scaler methods held in the static dispatch tables.
	/// </summary>
	private delegate Mango.Data.SerializableRange<decimal>[] RangeCalculator(System.Collections.Generic.IEnumerable<System.Array> images,Mango.Views.ScalingType scaling);
	private delegate Mango.Views.ImageScalingResult ScalingInvoker(System.Collections.Generic.IEnumerable<System.Array> images,Mango.Views.ScalingType scaling,bool global,Mango.Data.SerializableRange<decimal>[] ranges);
}
