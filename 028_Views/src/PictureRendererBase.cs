/*
 * Holds the state shared by picture renderers for FieldVan data: per-layer brightness, contrast
 * and gamma, the scaling mode and limits, and three per-van caches for scale limits, scaled images
 * and rendered bytes. Subclasses supply the layer arrays and the drawing. GetImageScalingResult
 * picks limits (raw, custom, cached or computed by ImageScaling2), merges them across layers or
 * narrows them by window factors, bounds them to the element type and scales, reusing a cached
 * result when ranges and size still match. Setting changes raise ViewSettingsChangedEvent through
 * NotifyChange, and BeginUpdate/EndUpdate pairs batch them into one OR-ed notification.
 */
using Mango.Data;
using Mango.Serialization;
using Mango.Views;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using FenteRia;

/// <summary>
/// Base tile renderer class.  All other tile renderer classes subclass this.
/// </summary>
[MangoSerializationAttribute(SerializeAs = "PictureRenderBase")]
internal abstract class PictureRendererBase : IPictureRenderer<FieldVan>, ISignalScalable<FieldVan>, IBcgAdjustable
{
	#region Fields

	/// <summary>
	/// Version written by Serialize; Deserialize accepts versions 1 through this value and branches
	/// on the fields each one carries.
	/// </summary>
	private const int kCurrentSerializationVersion = 4;

	/// <summary>
	/// Bit flags: cst_Scaled lets StoreImageResult fill mScaledImageCache, and cst_Rendered lets
	/// CacheRenderedBytes fill mRenderCache.
	/// </summary>
	private CacheType cacheType;
	/// <summary>
	/// Per-layer arrays that SetBcg replaces together and keeps the same length; they stay null
	/// until SetBcg or EnsureBcgLength fills them.
	/// </summary>
	private float[] mBrightness;
	private float[] mContrast;
	private float[] mGamma;
	/// <summary>
	/// Limits used when ScalingType is est_Raw.
	/// </summary>
	private SerializableRange<decimal>[] rawScaleLimits;
	/// <summary>
	/// When non-null these take precedence over cached limits in getScaleLimitsForVan and turn off
	/// limit caching in shouldCacheMinMaxSettings.
	/// </summary>
	private SerializableRange<decimal>[] mFileScaleLimits;
	private bool _visible = true;
	private bool scaleAcrossLayers;
	/// <summary>
	/// Per-layer fraction of each limit's width that is kept; applied only in raw and clip-stretch
	/// modes without cross-layer scaling.
	/// </summary>
	private decimal[] scaleWindowFactor = { 1, 1, 1 };
	private ScalingType scalingType = ScalingType.est_ClipStretch;
	private Dictionary<FieldVan, ImageScalingResult> mScaledImageCache;
	/// <summary>
	/// Keyed by van, then by scaling type, so limits computed under one mode survive a switch to
	/// another mode until cleared.
	/// </summary>
	private Dictionary<FieldVan, Dictionary<ScalingType, SerializableRange<decimal>[]>> scaleLimitCache;
	private  Dictionary<FieldVan, byte[]> mRenderCache;
	protected readonly float defaultBrightness;
	protected readonly float defaultContrast;
	protected readonly float defaultGamma;
	/// <summary>
	/// Nesting depth of BeginUpdate calls; while above zero, notifications accumulate in
	/// pendingViewSettingsChangedInfo instead of being raised.
	/// </summary>
	private int mEventUpdateDepth = 0;

	private ViewChangeInfo pendingViewSettingsChangedInfo;


	#endregion

	#region Constructors

	protected PictureRendererBase(bool scaleAcrossLayers, CacheType cacheType) {
		this.cacheType = cacheType;
		this.scaleAcrossLayers = scaleAcrossLayers;
		mScaledImageCache = new Dictionary<FieldVan, ImageScalingResult>();
		scaleLimitCache = new Dictionary<FieldVan, Dictionary<ScalingType, SerializableRange<decimal>[]>>();
		mRenderCache = new Dictionary<FieldVan, byte[]>();
		defaultBrightness = 0;
		defaultContrast = 0;
		defaultGamma = 1.8f;
	}

	/// <summary>
	/// Chains to the other constructor, then overrides the defaults that growVectorToCount uses
	/// when it resizes the BCG arrays.
	/// </summary>
	protected PictureRendererBase(bool scaleAcrossLayers, CacheType cacheType, float brightness, float contrast, float gamma)
		: this(scaleAcrossLayers, cacheType) {
		defaultBrightness = brightness;
		defaultContrast = contrast;
		defaultGamma = gamma;
	}

	// For serialization.
	private PictureRendererBase() {
	}

	#endregion

	#region Abstract Members

	public abstract SerializableRange<decimal>[] DrawTo(Graphics graphics, Rectangle destRect, Rectangle srcRect, FieldVan van);

	/// <summary>
	/// Returns one array per layer; getScaledImage takes the element type of the first array to
	/// choose the range that scale limits are bounded to.
	/// </summary>
	protected abstract List<Array> GetLayerArrays(FieldVan van);

	/// <summary>
	/// Called by SetBcg only after changed values have passed validation and been stored.
	/// </summary>
	protected abstract void OnBcgChanged();

	#endregion

	#region Events

	public event ViewSettingsChangedHandler ViewSettingsChangedEvent;

	/// <summary>
	/// Inside an update block the flags are OR-ed together, so a scaling change and a visibility
	/// change made in one block reach handlers as one event carrying both flags.
	/// </summary>
	protected void NotifyChange(ViewChangeInfo changeInfo) {
		if (mEventUpdateDepth > 0) {
			pendingViewSettingsChangedInfo |= changeInfo;
		}
		else {
			if (ViewSettingsChangedEvent != null) {
				ViewSettingsChangedEvent(this, changeInfo);
			}
		}
	}

	public void BeginUpdate() {
		// At depth zero nothing should be pending, because the outermost EndUpdate resets the
		// pending flags before notifying.
		if (mEventUpdateDepth == 0 && pendingViewSettingsChangedInfo != 0) {
			throw new InvalidOperationException("PictureRender.BeginEventUpdate: Should not have a pending view settings change");
		}
		++mEventUpdateDepth;
	}

	public void EndUpdate() {
		if (mEventUpdateDepth <= 0) {
			throw new InvalidOperationException("PictureRender.EndEventUpdate: Should not have no depth");
		}
		--mEventUpdateDepth;
		// Only the outermost EndUpdate flushes; the pending info is reset first so that
		// NotifyChange, now at depth zero, raises the event directly, and it fires even when the
		// saved info is evci_None.
		if (mEventUpdateDepth == 0) {
			ViewChangeInfo savedInfo = pendingViewSettingsChangedInfo;
			pendingViewSettingsChangedInfo = ViewChangeInfo.evci_None;
			NotifyChange(savedInfo);
		}
	}

	#endregion

	#region Properties

	/// <summary>
	/// Getter and setter copy the array so callers cannot alter the stored limits. The setter
	/// compares references, and the stored array is a private copy, so assigning any other array
	/// counts as a change and raises a scaling notification.
	/// </summary>
	public virtual SerializableRange<decimal>[] RawScaleLimits {
		get { return rawScaleLimits.SafeClone(); }
		set {
			if (value != rawScaleLimits) {
				rawScaleLimits = value.SafeClone();
				OnScalingChanged();
			}
		}
	}

	public bool ScaleAcrossLayers {
		get { return scaleAcrossLayers; }
		set {
			if (value != scaleAcrossLayers) {
				// Limits cached under the old mode are dropped before switching, because merged
				// and per-layer limits differ.
				ClearScaleLimits();
				scaleAcrossLayers = value;
				OnScalingChanged();
			}
		}
	}

	public ScalingType ScalingType {
		get { return scalingType; }
		set {
			// The getter supplies the old value. Switching into or out of histogram equalisation
			// clears both the scaled-image and limit caches; other switches keep them, since
			// limits are keyed by type.
			if (ScalingType != value) {
				// Clear the metadata too, in case the precision of the metadata was wrong for the new scale
				if (ScalingType == ScalingType.est_HistoEq || value == ScalingType.est_HistoEq) {
					ClearScaled();
				}
				scalingType = value;
				OnScalingChanged();
			}
		}
	}

	public decimal[] ScaleWindowFactor {
		get { return scaleWindowFactor.SafeClone(); }
		set {
			// Compared by value; a real change also drops every cached limit, because the cached
			// limits no longer match the new factors.
			if (!scaleWindowFactor.SequenceEqualSafe(value)) {
				scaleWindowFactor = value.SafeClone();
				ClearScaleLimits();
				OnScalingChanged();
			}
		}
	}

	/// <summary>
	/// Unlike RawScaleLimits, stored and returned without copying, and compared element by element.
	/// </summary>
	public virtual SerializableRange<decimal>[] CustomScaleLimits {
		get { return mFileScaleLimits; }
		set {
			if (!mFileScaleLimits.ElementsEqual(value)) {
				mFileScaleLimits = value;
				OnScalingChanged();
			}
		}
	}

	public float[] Brightness {
		get { return mBrightness.SafeClone(); }
	}

	public float[] Contrast {
		get { return mContrast.SafeClone(); }
	}

	public float[] Gamma {
		get { return mGamma.SafeClone(); }
	}


	/// <summary>
	/// Sets the B, C, and G values.  All three arrays must be the same length.
	/// </summary>
	public void SetBcg(float[] bArr, float[] cArr, float[] gArr) {
		// Compares against copies of the current arrays; identical values return at once, with no
		// validation and no OnBcgChanged.
		if (bArr.ElementsEqual(Brightness) && cArr.ElementsEqual(Contrast) && gArr.ElementsEqual(Gamma)) {
			// Nothing to do, bail out now.
			return;
		}
		// Input with mismatched lengths or out-of-range values is ignored without error, leaving
		// the old values in place.
		if (areBcgValuesValid(bArr, cArr, gArr)) {
			mBrightness = bArr.SafeClone();
			mContrast = cArr.SafeClone();
			mGamma = gArr.SafeClone();
			OnBcgChanged();
		}
	}

	public CacheType GetCacheType() {
		return cacheType;
	}

	/// <summary>
	/// Write-only; OnCacheTypeSettingsChanged runs only when the value differs.
	/// </summary>
	public CacheType CacheType {
		set {
			if (value != GetCacheType()) {
				cacheType = value;
				OnCacheTypeSettingsChanged();
			}
		}
	}

	/// <summary>
	/// Clears the cache for this renderer.
	/// </summary>
	/// <param name="pCacheType">Cache type to clear.</param>
	public void ClearCache(CacheType pCacheType) {
		// Each flag is tested on its own, so a combined value clears both kinds of cache.
		if ((pCacheType & CacheType.cst_Scaled) == CacheType.cst_Scaled) {
			ClearScaled();
			ClearScaleLimits();
		}
		if ((pCacheType & CacheType.cst_Rendered) == CacheType.cst_Rendered) {
			ClearRenderedBytes();
		}
	}

	public bool Visible {
		get { return _visible; }
		set {
			if (value != Visible) {
				_visible = value;
				OnVisibilityChanged();
			}
		}
	}

	#endregion

	/// <summary>
	/// Raw mode returns a copy of the raw limits without caching. Otherwise it returns limits
	/// cached for the current type, or calculates them from the layer arrays and caches them when
	/// allowed. It does not consult CustomScaleLimits, unlike getScaleLimitsForVan.
	/// </summary>
	public virtual SerializableRange<decimal>[] GetScaleLimitsForVan(FieldVan van) {
		if (ScalingType == ScalingType.est_Raw) {
			return RawScaleLimits;
		}
		else if (HasScaleLimits(van)) {
			return GetScaleLimits(van);
		}
		else {
			SerializableRange<decimal>[] scaleLimits = ImageScaling2.CalculateRanges(GetLayerArrays(van), ScalingType);
			if (scaleLimits != null) {
				CacheScaleLimits(scaleLimits, van);
			}
			return scaleLimits;
		}
	}

	public virtual bool CompatibleWith(FieldVan van) {
		return true;
	}

	/// <summary>
	/// Called when a FieldVan is changed
	/// </summary>
	/// <param name="van">The FieldVan where an event occured</param>
	/// <returns>whether the changed FieldVan is affected, and caused the renderer to respond</returns>
	public bool OnEntryChanged(FieldVan van, object changeInfo) {
		// Change info of any other type returns false and leaves every cache untouched.
		if (changeInfo is FieldVanChangeType) {
			return HandleEntryChange(van, changeInfo as FieldVanChangeType);
		}
		return false;
	}

	public void SetBrightnessAndContrast(float f, float c) {
		// Puts one brightness and one contrast value on every layer and keeps gamma; the lengths
		// follow the current arrays, and SetBcg still validates the values.
		float[] bArr = new float[Brightness.Length];
		for (int i = 0; i < Brightness.Length; ++i) {
			bArr[i] = f;
		}

		float[] cArr = new float[Contrast.Length];
		for (int i = 0; i < Contrast.Length; ++i) {
			cArr[i] = c;
		}

		SetBcg(bArr, cArr, Gamma);
	}

	public void SetGamma(float gammaLog) {
		// Puts one gamma value on every layer, keeping brightness and contrast.
		var gArr = new float[Gamma.Length];
		for (var i = 0; i < Gamma.Length; ++i) {
			gArr[i] = gammaLog;
		}
		SetBcg(Brightness, Contrast, gArr);
	}

	#region IDisposable Members

	/// <summary>
	/// Clears only the scaled-image and limit caches; rendered bytes are left.
	/// </summary>
	public virtual void Dispose() {
		ClearScaled();
	}

	#endregion

	#region IMangoSerializable Members

	public virtual void Serialize(Serializer ser) {
		ser.Serialize(kCurrentSerializationVersion, "SerializationVersion");
		if (ScaleWindowFactor == null) {
			ser.Serialize(null, "ScaleWindowFactor");
		}
		else {
			// Decimal factors are written as a float array; a null array is written as null.
			ser.Serialize(ScaleWindowFactor.Select(p => (float)p).ToArray(), "ScaleWindowFactor");
		}
		ser.Serialize(Visible, "Visible");
		ser.Serialize(mBrightness, "Brightness");
		ser.Serialize(mContrast, "Contrast");
		ser.Serialize(mGamma, "Gamma");
		ser.Serialize(cacheType, "CacheType");
		ser.Serialize(scaleAcrossLayers, "ScaleAcrossLayers");
		// Decimal limits are cast to float, so precision beyond float is lost on a save and load.
		ser.Serialize(ToFloatRanges(rawScaleLimits), "RawScaleLimits");
		ser.Serialize(scalingType, "ScalingType");
		ser.Serialize(ToFloatRanges(mFileScaleLimits), "FileScaleLimits");
	}

	public virtual void Deserialize(Serializer ser) {
		int serVersion = ser.Deserialize<int>("SerializationVersion");
		// Versions 3 and 4 carry ScaleWindowFactor first; versions 1 and 2 lack it and have it
		// rebuilt at the end; any other version throws.
		switch (serVersion) {
			case 3:
			case kCurrentSerializationVersion: {
				var swfFloats = ser.Deserialize<float[]>("ScaleWindowFactor");
				scaleWindowFactor = swfFloats == null ? null : swfFloats.Select(p => DecimalExtensions.SafeToDecimal(p)).ToArray();
				break;
			}
			case 1:
			case 2:
				break;
			default:
				throw SerializerUtilities.MakeBadVersionException(this, serVersion, "PictureRendererBase");
		}
		_visible = ser.Deserialize<bool>("Visible");
		mBrightness = ser.Deserialize<float[]>("Brightness");
		mContrast = ser.Deserialize<float[]>("Contrast");
		mGamma = ser.Deserialize<float[]>("Gamma");
		cacheType = ser.Deserialize<CacheType>("CacheType");
		if (serVersion < 4) {
			// Versions before 4 wrote an extra flag that is read and discarded so the later fields
			// stay aligned.
			ser.Deserialize<bool>("NeedsUnscalingWhenExporting");   // no longer used (handled in Image)
		}
		scaleAcrossLayers = ser.Deserialize<bool>("ScaleAcrossLayers");
		var newScaleLimits = ser.Deserialize<SerializableRange<float>[]>("RawScaleLimits");
		rawScaleLimits = ToDecimalRanges(newScaleLimits);
		scalingType = ser.Deserialize<ScalingType>("ScalingType");
		// Version 1 data has no custom limits, so mFileScaleLimits keeps its prior value.
		if (serVersion > 1) {
			newScaleLimits = ser.Deserialize<SerializableRange<float>[]>("FileScaleLimits");
			mFileScaleLimits = ToDecimalRanges(newScaleLimits);
		}

		if (serVersion < 3) {
			// Older data gets a factor of 1 per layer, sized from the contrast array, which leaves
			// each window at its full width.
			this.scaleWindowFactor = new decimal[this.mContrast.Length];
			this.scaleWindowFactor.AssignAll(1m);
		}
	}

	protected SerializableRange<decimal>[] ToDecimalRanges(SerializableRange<float>[] newRange) {
		if (newRange != null) {
			return newRange.Select(p => new SerializableRange<decimal>(p.Min.SafeToDecimal(), p.Max.SafeToDecimal())).ToArray();
		}
		return null;

	}

	protected SerializableRange<float>[] ToFloatRanges(SerializableRange<decimal>[] newRange) {
		if (newRange != null) {
			return newRange.Select(p => new SerializableRange<float>((float)p.Min, (float)p.Max)).ToArray();
		}
		return null;

	}
	#endregion

	#region Methods

	protected ImageScalingResult GetImageScalingResult(FieldVan van) {
		if (van == null)
			return null;

		List<Array> images = null;

		SerializableRange<decimal>[] scaleLimits;
		if (ScalingType == ScalingType.est_Raw) {
			scaleLimits = RawScaleLimits;
		}
		else {// try to grab saved settings if they exist
			// Yields custom limits, or limits cached for the current type, or null when none are
			// cached.
			scaleLimits = getScaleLimitsForVan(van);

			if (scaleLimits == null)  // otherwise calculate and save the settings
			{
				// The layers are kept in images so the scaling step below reuses them instead of
				// fetching them again.
				images = GetLayerArrays(van);
				scaleLimits = getMinMaxFromDataLayers(images);
				CacheScaleLimits(scaleLimits, van);
			}
			// In cross-layer mode every range becomes the overall min and max: layers [0,100] and
			// [20,300] both become [0,300].
			scaleLimits = useZeroScaleForStretches(scaleLimits);
		}
		// With no limits (raw limits not set yet, or no layers to calculate them from) nothing is
		// scaled, so the renderers draw nothing.
		if (scaleLimits == null)
			return null;
		// Window factors apply only to these modes and only per layer. EnsureScaleWindowLength
		// resets the factors to 1 on a count mismatch, which also clears cached limits and raises
		// a scaling notification.
		if (ScalingType == ScalingType.est_Raw
			|| ScalingType == ScalingType.est_ClipStretch
			|| ScalingType == ScalingType.est_ClipStretchNonNeg) {
			if (!ScaleAcrossLayers) {
				EnsureScaleWindowLength(scaleLimits.Length);
				scaleLimits = useScaleWindowFactors(scaleLimits);
			}
		}

		// Reuse cached scaled image, if it has the right ranges
		ImageScalingResult scaleResult = null;
		if (HasImageResult(van)) {
			scaleResult = GetImageResult(van);
			// A cached result is reused only when its ranges match element by element and its size
			// matches the van; otherwise the layers are rescaled and the result stored when
			// cst_Scaled is set.
			bool scalesMatch = scaleResult.ScaleRanges.ElementsEqual(scaleLimits);
			bool dimensionsMatch = (van.Size.Height == scaleResult.ScaledImage.Height() && van.Size.Width == scaleResult.ScaledImage.Width());
			if (scalesMatch && dimensionsMatch)
				return scaleResult;
		}

		if (images == null) {
			images = GetLayerArrays(van);
		}
		scaleResult = getScaledImage(images, scaleLimits);
		StoreImageResult(scaleResult, van);
		return scaleResult;
	}

	private ImageScalingResult getScaledImage(List<Array> images, SerializableRange<decimal>[] scaleLimits) {
		if (images == null || images.Count < 1)
			return null;
		// The first layer's element type decides the bounding range for every layer.
		Type elementType = images[0].GetType().GetElementType();
		SerializableRange<decimal>[] vectorScalingRanges = convertScalingRangesToDataType(scaleLimits, elementType);
		return ImageScaling2.ScaleImages(images, ScalingType, scaleAcrossLayers, vectorScalingRanges);
	}

	private SerializableRange<decimal>[] getScaleLimitsForVan(FieldVan van) {
		// Custom limits override every mode, raw included; null means nothing is cached, and
		// unknown types throw.
		if (CustomScaleLimits != null) {
			return CustomScaleLimits;
		}
		switch (ScalingType) {
			case ScalingType.est_Raw: return RawScaleLimits;

			case ScalingType.est_MinMax:
			case ScalingType.est_ClipStretch:
			case ScalingType.est_HistoEq:
			case ScalingType.est_ZeroMax:
			case ScalingType.est_ClipStretchNonNeg: // try to grab saved settings if they exist
				{
					if (HasScaleLimits(van)) {
						return GetScaleLimits(van);
					}
					else {
						return null;
					}
				}
			default:
				throw new ArgumentOutOfRangeException("The Scaling Type is invalid");

		}
	}

	private SerializableRange<decimal>[] getMinMaxFromDataLayers(List<Array> layers) {
		return ImageScaling2.CalculateRanges(layers, ScalingType);
	}

	/// <summary>
	/// Acts only when ScaleAcrossLayers is set; otherwise the limits pass through unchanged.
	/// </summary>
	private SerializableRange<decimal>[] useZeroScaleForStretches(SerializableRange<decimal>[] scaleLimits) {
		if (ScaleAcrossLayers) {
			if (scaleLimits != null) {
				decimal min = scaleLimits.Min(p => p.Min);
				decimal max = scaleLimits.Max(p => p.Max);
				var newScaleLimits = new SerializableRange<decimal>[scaleLimits.Length];
				for (int i = 0; i < newScaleLimits.Length; ++i) {
					newScaleLimits[i] = new SerializableRange<decimal>(min, max);
				}
				return newScaleLimits;
			}
		}
		return scaleLimits;
	}

	/// <summary>
	/// Keeps each minimum and scales the width: [100,300] with factor 0.5 becomes [100,200], and
	/// factor 1 leaves it as is. ScaleWindowFactor is indexed by layer, so it must be at least as
	/// long as the limits, which the caller ensures first.
	/// </summary>
	private SerializableRange<decimal>[] useScaleWindowFactors(SerializableRange<decimal>[] scaleLimits) {
		int count = scaleLimits.Length;
		var newScaleLimits = new SerializableRange<decimal>[count];
		for (int i = 0; i < count; i++) {

			var scaleLimit = scaleLimits[i];
			decimal width = scaleLimit.Max - scaleLimit.Min;
			newScaleLimits[i] = new SerializableRange<decimal>(scaleLimit.Min, scaleLimit.Min + (width * ScaleWindowFactor[i]));
		}
		return newScaleLimits;
	}

	/// <summary>
	/// Each range is passed through Bound against the full range of the element type (0–255 for
	/// byte, 0–65535 for ushort, the float limits for single); any other element type throws.
	/// </summary>
	private SerializableRange<decimal>[] convertScalingRangesToDataType(SerializableRange<decimal>[] scalingRanges, Type type) {
		if (scalingRanges == null) {
			return null;
		}
		SerializableRange<decimal> minMaxRange;
		switch (Type.GetTypeCode(type)) {
			case TypeCode.Byte: {
				minMaxRange = new SerializableRange<decimal>(0, 255);
				break;
			}
			case TypeCode.UInt16: {
				minMaxRange = new SerializableRange<decimal>(0, 65535);
				break;
			}
			case TypeCode.Single: {
				minMaxRange = new SerializableRange<decimal>(float.MinValue.SafeToDecimal(), float.MaxValue.SafeToDecimal());
				break;
			}
			default:
				throw new ArgumentException("Cannot find min/max range for input type");
		}

		SerializableRange<decimal>[] ret = scalingRanges.Clone() as SerializableRange<decimal>[];
		for (int i = 0; i < scalingRanges.Length; i++) {
			ret[i] = new SerializableRange<decimal>(minMaxRange.Bound(scalingRanges[i]));
		}

		return ret;
	}

	private bool areBcgValuesValid(float[] bArr, float[] cArr, float[] gArr) {
		// Lengths must match; brightness and contrast must fall in the -1..1 range and gamma in
		// the 0.2..5 range, while a null array skips its value check.
		if (bArr.LengthsEqual(cArr) && bArr.LengthsEqual(gArr)) {
			Range<float> offsetRange = new Range<float>(-1, 1);
			Range<float> gammaRange = new Range<float>(0.2f, 5);

			if ((bArr == null || bArr.All(p => offsetRange.Contains(p)))
				&& (cArr == null || cArr.All(p => offsetRange.Contains(p)))
				&& (gArr == null || gArr.All(p => gammaRange.Contains(p)))) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Subclasses pass the layer count; a null array or any length mismatch replaces all three
	/// arrays with the defaults through SetBcg, dropping existing per-layer settings.
	/// </summary>
	protected void EnsureBcgLength(int count) {
		if (!isBcgVectorSize(count)) {
			growVectorToCount(count);
		}
	}

	private bool isBcgVectorSize(int count) {
		return mBrightness != null && mContrast != null && mGamma != null &&
					mBrightness.Length == count && mContrast.Length == count && mGamma.Length == count;
	}

	private void growVectorToCount(int count) {
		var brightness = new float[count];
		var contrast = new float[count];
		var gamma = new float[count];
		brightness.AssignAll(defaultBrightness);
		contrast.AssignAll(defaultContrast);
		gamma.AssignAll(defaultGamma);
		SetBcg(brightness, contrast, gamma);
	}

	/// <summary>
	/// A mismatch or a null array resets every factor to 1 through the property setter.
	/// </summary>
	protected void EnsureScaleWindowLength(int count) {
		if (!isScalingScaleVectorSize(count)) {
			makeScaleWindowFactorVectorSize(count);
		}
	}

	private bool isScalingScaleVectorSize(int count) {
		return ScaleWindowFactor != null && ScaleWindowFactor.Length == count;
	}

	private void makeScaleWindowFactorVectorSize(int count) {
		var swf = new decimal[count];
		swf.AssignAll(1m);
		ScaleWindowFactor = swf;
	}

	protected byte[] GetRenderedBytes(FieldVan van) {
		if (van == null)
			return null;
		if (!mRenderCache.ContainsKey(van))
			return null;
		return mRenderCache[van];
	}

	/// <summary>
	/// Without the cst_Rendered flag the bytes are not cached, and later GetRenderedBytes calls
	/// return null.
	/// </summary>
	protected void CacheRenderedBytes(FieldVan van, byte[] pixels) {
		if (((GetCacheType() & CacheType.cst_Rendered) == CacheType.cst_Rendered)) {
			mRenderCache[van] = pixels;
		}
	}

	protected virtual void OnVisibilityChanged() {
		NotifyChange(ViewChangeInfo.evci_ImageVisibilityChanged);
	}

	/// <summary>
	/// A cube change clears limits and rendered bytes for every van; a change or a removal then
	/// purges this van's limits, scaled image and bytes. The method returns true in every case.
	/// </summary>
	protected virtual bool HandleEntryChange(FieldVan van, FieldVanChangeType type) {
		if (type.CubeChanged()) {
			ClearScaleLimits();
			ClearRenderedBytes();
		}

		if (type.CubeChanged() || type.CubeRemoved()) {
			ClearScaleLimitsFor(van);
			PurgeEntry(van);
			RemoveRenderedBytes(van);
		}
		return true;
	}

	protected void ClearScaled() {
		ClearScaled(false);
	}

	/// <summary>
	/// Passing true forces a memory release even when nothing was cleared; otherwise memory is
	/// released only when a cache held entries. Rendered bytes are not touched.
	/// </summary>
	protected virtual void ClearScaled(bool freeMemory) {
		if (scaleLimitCache.Count > 0) {
			scaleLimitCache.Clear();
			freeMemory = true;
		}
		if (mScaledImageCache.Count > 0) {
			mScaledImageCache.Clear();
			freeMemory = true;
		}
		if (freeMemory) {
			MemUtil.ReleaseMemory();
		}
	}

	protected virtual void OnCacheTypeSettingsChanged() {
		// cst_None drops the scaled caches, cst_Scaled drops the rendered bytes, and other values
		// keep every cache.
		if (GetCacheType() == CacheType.cst_None) {
			ClearScaled();
		}
		else if (GetCacheType() == CacheType.cst_Scaled) {
			ClearRenderedBytes();
		}
	}

	protected virtual void OnScalingChanged() {
		NotifyChange(ViewChangeInfo.evci_ImageScalingChanged);
	}

	protected bool HasImageResult(FieldVan van) {
		return mScaledImageCache.ContainsKey(van);
	}

	protected ImageScalingResult GetImageResult(FieldVan van) {
		if (!HasImageResult(van))
			return null;
		return mScaledImageCache[van];
	}

	protected void StoreImageResult(ImageScalingResult imgRes, FieldVan van) {
		// Results are kept only while the cst_Scaled flag is set.
		if (((GetCacheType() & CacheType.cst_Scaled) == CacheType.cst_Scaled)) {
			mScaledImageCache[van] = imgRes;
		}
	}

	protected void RemoveImageResult(FieldVan van) {
		if (HasImageResult(van)) {
			mScaledImageCache.Remove(van);
		}

		// Memory is released even when no entry was removed.
		MemUtil.ReleaseMemory();
	}

	protected virtual void PurgeEntry(FieldVan van) {
		bool released = false;
		if (HasScaleLimits(van)) {
			removeScaleLimits(van);
			released = true;
		}
		if (HasImageResult(van)) {
			// RemoveImageResult releases memory itself, so a release can run twice here.
			RemoveImageResult(van);
			released = true;
		}
		if (released) {
			MemUtil.ReleaseMemory();
		}
	}

	protected void ClearScaleLimits() {
		scaleLimitCache.Clear();
	}

	
	protected void ClearScaleLimitsFor(FieldVan van) {
		if (HasScaleLimits(van)) {
			removeScaleLimits(van);
		}
	}

	private void removeScaleLimits(FieldVan van) {
		scaleLimitCache.Remove(van);
	}

	protected bool HasScaleLimits(FieldVan van) {
		// Needs both an entry for the van and one for the current scaling type.
		return scaleLimitCache.ContainsKey(van) && scaleLimitCache[van].ContainsKey(ScalingType);
	}

	protected SerializableRange<decimal>[] GetScaleLimits(FieldVan van) {
		// Callers check HasScaleLimits first; a missing entry throws.
		if (!HasScaleLimits(van)) {
			throw new ArgumentException("The specific Scaling type does not exist for the current FVF");
		}
		return scaleLimitCache[van][ScalingType];
	}

	protected void CacheScaleLimits(SerializableRange<decimal>[] scaleLimits, FieldVan van) {
		// No-op when custom limits are set or the mode is est_MinMax, so MinMax limits are
		// recalculated on each request.
		if (shouldCacheMinMaxSettings()) {
			if (!scaleLimitCache.ContainsKey(van)) {
				scaleLimitCache[van] = new Dictionary<ScalingType, SerializableRange<decimal>[]>();
			}
			scaleLimitCache[van][ScalingType] = scaleLimits;
		}
	}

	private bool shouldCacheMinMaxSettings() {
		return (CustomScaleLimits == null && (ScalingType == ScalingType.est_ClipStretch || ScalingType == ScalingType.est_ClipStretchNonNeg
				|| ScalingType == ScalingType.est_Raw
				|| ScalingType == ScalingType.est_ZeroMax || ScalingType == ScalingType.est_HistoEq));
	}
	#endregion
	/// <summary>
	/// Clears the rendered bytes of every van; the scaled-image and limit caches are left as they
	/// are.
	/// </summary>
	protected void ClearRenderedBytes() {
		mRenderCache.Clear();
	}

	protected void RemoveRenderedBytes(FieldVan van) {
		if (mRenderCache.ContainsKey(van)) {
			mRenderCache.Remove(van);
		}
	}
}
