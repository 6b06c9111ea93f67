/*
 * Defines the contracts that image and table views are built from. Renderers draw a source
 * rectangle of a data van into a device rectangle on a Graphics surface. Settings objects announce
 * edits through a ViewSettingsChangedHandler event that carries a ViewChangeInfo value, whose bits
 * combine so one notification can cover several kinds of change. Small capability interfaces cover
 * scaling, caching, pseudocolor, saturation color and pixel-to-unit coordinate conversion. Cache
 * holders are cleared by CacheType flags.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Mango;
using Mango.Serialization;
using FenteRia;
using Cyvirel.ImageMath;

using Mango.Data;
using Norvevik.Data;


namespace Mango.Views
{
	public interface ICubeMappingSelectable
	{
		double[,] RawColorWeights { get; set; }
		ICubeWeightingRules CubeWeightingRules { get; set; }
		EPixelUnitType RenderingUnitSpace { get; set; }
	}

	public interface IAlphaVisible : IMangoSerializable
	{
		bool Visible { get; set; }
		Byte Alpha { get; set; }
	}


	//
	// Renderers used by ImageView
	//

	public interface IRenderer : IDisposable
	{
		event ViewSettingsChangedHandler          ViewSettingsChangedEvent;
	}

	public interface IPictureRenderer<T> : IRenderer, IHaveCache, IMangoSerializable where T : AbstractDataVan
	{
		/// <summary>
		/// The result is an array of decimal ranges, the same type that ISignalScalable uses for
		/// its scale limits.
		/// </summary>
		SerializableRange<decimal>[] DrawTo(Graphics g, Rectangle destRect, Rectangle srcRect, T van);

		bool Visible       { get; set; }

		bool CompatibleWith(T van);

		/// <summary>
		/// changeInfo is typed only as object, so an implementation must check its runtime type
		/// before using it.
		/// </summary>
		bool OnEntryChanged(T van, object changeInfo); 
	}


	public interface IOverlayRenderer<T> : IAlphaVisible, IRenderer, IShowIdNumbers, IHaveCache where T : AbstractDataVan
	{
		// srcRect is in terms of data coordinates
		// destRect in device coordinates
		void DrawTo(Graphics g, Rectangle destRect, Rectangle srcRect, T van, ImageViewTypeSettings settings);
	}


	/// <summary>
	/// Restating IAlphaVisible, IRenderer, IShowIdNumbers and IHaveCache adds nothing in C#,
	/// because IOverlayRenderer&lt;T&gt; already inherits them.
	/// </summary>
	public interface IZoomRectRenderer<T> : IOverlayRenderer<T>, IAlphaVisible, IRenderer, IShowIdNumbers, IHaveCache where T : AbstractDataVan
	{
		Rectangle ZoomRectangle { get; set; }

	}


	public interface IComponentSelectable
	{
		IList<ComponentLayerInfo> ComponentInfo { get; set; }
	}


	public interface IDisplayModeSelectable
	{
		DisplayMode DisplayMode { get; set; }
	}


	public interface IDisplayPseudocolor
	{
		Color[] PseudocolorLUT { set; }
		PseudocolorScheme PseudocolorScheme { set; }
	}


	public interface IShowSaturationColor
	{
		Color SaturationColor { get; set; }
	}


	public interface ISignalScalable<T>
	{
		ScalingType ScalingType { get; set; }
		SerializableRange<decimal>[] RawScaleLimits { get; set; }
		bool  ScaleAcrossLayers { get; set; }
		decimal[] ScaleWindowFactor { get; set; }
		SerializableRange<decimal> []  CustomScaleLimits { get; set; }
		/// <summary>
		/// Unlike the fixed limit properties above, this takes a van argument, so the limits it
		/// returns can differ from one van to another.
		/// </summary>
		SerializableRange<decimal>[] GetScaleLimitsForVan(T van);
	}



	public interface IHaveCache
	{
		/// <summary>
		/// The property is write-only, and because CacheType is a flags enum, one assignment can
		/// name both caches.
		/// </summary>
		CacheType CacheType { set; }

		/// <summary>
		/// typeToClear may combine flags: for example, cst_Scaled | cst_Rendered is 1 | 2 = 3 and
		/// names both caches, while cst_None is 0 and names none.
		/// </summary>
		void ClearCache(CacheType typeToClear);
	}

	public interface ICalculateCoordinates
	{
		// these functions will convert the given value in pixels to the correct units
		PointD Position(Point p);
		PointD Position(PointD p);
		double Distance(double distancePixels);
		double Area(double pixels);
		double Density(int items, int pixelArea);  // per mm^2
	}


	public enum CoordinateSpace
	{
		Pixels,
		Microns,
		Undefined
	};


	public interface IConfigureImageViewSettings
	{
		void Configure(ImageViewSettings ivs, ImageViewType typeToConfigure);
	}


	public interface ISelection
	{
		void Select(FieldVanListEntry entry);
		IEnumerable<FieldVanListEntry> GetSelection();
	}


	/// <summary>
	/// Both members are write-only, so a strategy receives its snapshot list and settings but
	/// exposes neither of them.
	/// </summary>
	public interface ScalingStrategy
	{
		SnapshotVanList SnapshotVanList { set; }
		ViewSettings Settings { set; }
	}


	//
	// ImageView:  The View selected on MangoPresentation, that rules image and table views
	//

	public delegate void ViewSettingsChangedHandler(object sender, ViewChangeInfo changeType);

	public interface IViewSettings : IDisposable
	{
		bool CompatibleWith(FieldVan van);

		event ViewSettingsChangedHandler ViewSettingsChangedEvent;

		SharedViewSettings SharedSettings { get; set; }
	}

	public delegate void ViewSettingsTypeChangedHandler(object sender);

	/// <summary>
	/// Adds a second event whose handler gets only the sender and no ViewChangeInfo, so listeners
	/// must query the container to learn what changed.
	/// </summary>
	public interface IViewSettingsContainer : IViewSettings, IDisposable
	{
		event ViewSettingsTypeChangedHandler ViewTypeChangedEvent;
	}


	public enum ScalingType
	{
		est_MinMax,
		est_ClipStretch,
		est_HistoEq,
		est_Raw,
		est_ZeroMax,
		est_ClipStretchNonNeg	// ClipStretch, but dealing with non-negative values in aggregate statistics
	}

	[Flags]
	public enum CacheType
	{
		cst_None      = 0,
		cst_Scaled    = 1 << 0,
		cst_Rendered  = 1 << 1
	}



	/// <summary>
	/// Each member is its own bit, so changes combine with | and are tested with &amp;; for
	/// example, evci_ImageColorChanged | evci_ImageBcgChanged is 1 | 8 = 9.
	/// </summary>
	[Flags]
	public enum ViewChangeInfo
	{
		evci_None                   = 0,

		evci_ImageColorChanged      = 1 << 0,
		evci_ImageScalingChanged    = 1 << 1,
		evci_ImageMergeChanged      = 1 << 2,
		evci_ImageBcgChanged        = 1 << 3,
		evci_ImageCubeChanged       = 1 << 4,
		evci_ImageComponentChanged  = 1 << 5,
		evci_ImageOverlaysChanged   = 1 << 6,
		evci_ImageSettingsChangedOmnibus   = 1 << 7,
		evci_ImageVisibilityChanged = 1 << 8,
		/// <summary>
		/// Bit 17 sits apart from the other image bits (0 to 8) and still overlaps no other member.
		/// </summary>
		evci_ImageNameChanged       = 1 << 17,

		evci_TableSettingsChangedOmnibus = 1 << 9,
		evci_ScoreThresholdChanged  = 1 << 10,

		evci_CoordSpaceChanged      = 1 << 11,
		evci_ScoreDisplayChanged    = 1 << 12,
		evci_PhenotypeSchemaChanged = 1 << 13,

		evci_NewSettingsObject      = 1 << 29,   // so listener can add listeners

		/// <summary>
		/// Bit 30 is the highest bit used, so every combination stays positive in the enum's signed
		/// 32-bit int.
		/// </summary>
		evci_BitmapSizeChanged      = 1 << 30
	}
}
