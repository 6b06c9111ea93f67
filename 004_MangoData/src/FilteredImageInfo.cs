/*
 * Image metadata that adds two things to the base ImageInfo: the filter used for an acquisition,
 * of any serializable type T, and the exposure time in milliseconds. Both constructors set the
 * base fields first, either from explicit values or from another IImageInfo, and then store the
 * filter and exposure. Serialize writes a format-1 marker, then the base data, then the filter and
 * exposure, and Deserialize reads them back in the same order. DeepCopy reuses that path through
 * Serializer.DeepCopyOf.
 */
using FenteRia;
using Mango.Serialization;
using System;
using System.Drawing;

namespace Mango.Data
{
	[MangoSerialization(SerializeAs = "Mango.Data.FilteredImageInfo")]
	public partial class FilteredImageInfo<T> : ImageInfo, IFilteredImageInfo<T>, IImageInfo, IMangoSerializable, IDeepCopyable<IFilteredImageInfo<T>> where T : IMangoSerializable
	{
		private T _ImagingFilter;

		public T ImagingFilter {
			get {
				return this._ImagingFilter;
			}
		}

		private void SetImagingFilter(T value)
		{
			this._ImagingFilter = value;
		}

		private float _ExposureMs;
		public float ExposureMs {
			get {
				return this._ExposureMs;
			}
		}

		private void SetExposureMs(float value)
		{
			this._ExposureMs = value;
		}

		public FilteredImageInfo(T filter, float expMs, Size imSize, uint numChannels, ResampleSettings postSampling, string path, string name, bool isOD, EImagingMode mode, Type elementType, CameraSettings cameraSettings, EPixelUnitType nativePixelUnits, UnitConversionTable scalingInfo, InstrumentConfiguration instrumentConfiguration, DateTime acquiredTime, Guid imageId, PointD_3D? sampleLocation) : base(imSize, numChannels, postSampling, path, name, isOD, mode, elementType, cameraSettings, nativePixelUnits, scalingInfo, instrumentConfiguration, acquiredTime, imageId, sampleLocation)
		{
			this.SetImagingFilter(filter);
			this.SetExposureMs(expMs);
		}

		/// <summary>
		/// The base fields come from otherInfo, so only the filter and exposure are supplied here.
		/// </summary>
		public FilteredImageInfo(T filter, float expMs, IImageInfo otherInfo) : base(otherInfo)
		{
			this.SetImagingFilter(filter);
			this.SetExposureMs(expMs);
		}

		public IFilteredImageInfo<T> DeepCopy()
		{
			return (IFilteredImageInfo<T>)Serializer.DeepCopyOf(this);
		}

		public override void Serialize(Serializer ser)
		{
			ser.Serialize(1, "SerializationVersion");
			base.Serialize(ser);
			ser.Serialize(this.ImagingFilter, "ImagingFilter");
			ser.Serialize(this.ExposureMs, "ExposureMs");
		}

		public override void Deserialize(Serializer ser)
		{
			int version = ser.Deserialize<int>("SerializationVersion");
			// The base data sits between the version and the filter in the stream, so it is read
			// here, before the version check, to keep that order.
			base.Deserialize(ser);
			if (version != 1)
				throw SerializerUtilities.MakeBadVersionException(this, version, "2019-01-29 DEV Added ability to deserialize previous version");
			// The filter is read as T, so T must be the same type that was written for this entry.
			this.SetImagingFilter(ser.Deserialize<T>("ImagingFilter"));
			this.SetExposureMs(ser.Deserialize<float>("ExposureMs"));
		}
	}
}
