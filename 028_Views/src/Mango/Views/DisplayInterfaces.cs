/*
 * Declares shared display types: enums for image view kinds, radiant versus absorptive display and
 * pseudocolor schemes. It also declares contracts for holding per-channel brightness, contrast and
 * gamma arrays and for building a byte lookup table from one such triple.
 */
using System;
using System.Collections.Generic;

namespace Mango.Views
{
	public enum ImageViewType
	{
		EImageView_Cube,
		EImageView_Component,
		EImageView_Composite,
		EImageView_RGB,
		EImageView_Mono,
		EImageView_Pseudocolor
	};


	public delegate Dictionary<string, float> AreaNormalizationTableHandler();

	public enum DisplayMode
	{
		edm_Radiant,
		edm_Absorptive
	};

	public enum PseudocolorScheme 
	{ 
		ps_Gray,  
		ps_GrayWithSaturation,  
		ps_Jet,  
		ps_Spectrum,  
		ps_Parula, 
		ps_Divergent7Steps, 
		ps_PassFailHiLow,  
	}

	public interface IBcgAdjustable
	{
		/// <summary>
		/// The three arrays are set together in one call, and the getters read back the current
		/// arrays.
		/// </summary>
		void SetBcg(Single[] brightness, Single[] contrast, Single[] gamma);

		Single[] Brightness { get; }
		Single[] Contrast   { get; }
		Single[] Gamma      { get; }
	}
    public interface IBcgLutMaker
    {
        byte[] MakeBcgLut(float brightness, float conrast, float gamma);
    }
}
