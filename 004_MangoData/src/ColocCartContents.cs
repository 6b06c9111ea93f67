using System.Linq;
using System.Collections.Generic;
using Cyvirel.ImageMath;

namespace Mango.Data
{
	/// <summary>
	/// Contains Content Colocalization Info
	/// </summary>
	public class ColocCartContents
	{
		/// <summary>
		/// Null means the count has not been computed yet; the masks have private setters, so a
		/// cached count stays valid.
		/// </summary>
		int? m_cachedDenominatorCount;
		int? m_cachedColocCount;
		Dictionary<string, byte[,]> 	m_maskTable;
		IEnumerable<string> 			m_activeMasks;
		
		public ColocCartContents (Dictionary<string, byte[,]> maskTable,
		                          IEnumerable<string> activeMasks,
		                          byte[,] numeratorMask,
		                          byte[,] denominatorMask)
		{
			ComponentMaskTable = maskTable;
			ActiveMasks = activeMasks;
			ColocMask = numeratorMask;
			DenominatorMask = denominatorMask;
		}
		
		/// <summary>
		/// Mapping from stain name to stain threshold mask, which covers a whole (small) WSI
		/// </summary>
		/// <value>The component mask table.</value>
		public Dictionary<string, byte[,]> ComponentMaskTable 
		{
			get {return m_maskTable; }
			private set { m_maskTable = value; }
		}
		
		/// <summary>
		/// The set of stains that are visible in the environment
		/// </summary>
		/// <value>The active masks.</value>
		public IEnumerable<string> ActiveMasks
		{
			get { return m_activeMasks; }
			private set { m_activeMasks = value; }
		}
		
		/// <summary>
		/// Mask that measures colocalization
		/// </summary>
		/// <value>The coloc mask.</value>
		public byte[,] ColocMask
		{
			get;
			private set;
		}
		
		/// <summary>
		/// Mask for the denominator of colocalization (e.g. ColocMask/DenominatorMask)
		/// </summary>
		/// <value>The denominator mask.</value>
		public byte[,] DenominatorMask
		{
			get;
			private set;
		}
		
		/// <summary>
		/// Gets the number of pixels in the colocalization mask.
		/// </summary>
		/// <value>The coloc pixel count.</value>
		public int ColocPixelCount
		{
			get{return PixelCountHelper (ref m_cachedColocCount, ColocMask); }
		}
		
		/// <summary>
		/// Gets the denominator pixel count.
		/// </summary>
		/// <value>The denominator pixel count.</value>
		public int DenominatorPixelCount
		{
			get{return PixelCountHelper (ref m_cachedDenominatorCount, DenominatorMask); }
		}
		
		/// <summary>
		/// A null mask yields 0 without filling the cache, so the null check is repeated on each
		/// call.
		/// </summary>
		int PixelCountHelper (ref int? cache, byte[,] mask)
		{
			if (!cache.HasValue)
			{
				if (mask == null)
					return 0;
				else
				cache = Inspect.PixelsAboveThresh (mask, 0);
			}
			
			return cache.Value;
		}
	}
}
