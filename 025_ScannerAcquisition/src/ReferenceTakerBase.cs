/*
 * Serves as the base for immediate instrument tasks that take reference images on a vectorized
 * scanner for a set of excited filter pairs. Subclasses supply the imaging mode and the saving and
 * restoring of brightfield references. The base recovers from acquisition failures and offers
 * helpers that check stage limits and ask the user to confirm before the stage moves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FenteRia;
using Mango.Data;
using Scanner.Data;

namespace Scanner.Acquisition
{
	public abstract class ReferenceTakerBase<ScannerType> : InstrumentTaskWithProgress where ScannerType : IVectorizedSlideScanner
	{
		protected ReferenceTakerBase(ScannerType scanner, IEnumerable<ExcitedFilterPair> filters, string name, string description)
			: base(InstrumentTaskType.Immediate, name, description)
		{
			Scanner = scanner;
			// The grouping keeps every pair, duplicates included, but places pairs with the same
			// IDString next to each other, with groups in order of first appearance.
			Filters = filters.GroupBy(e => e.IDString).SelectMany(e => e).ToList();
			FailedReferences = new List<string>();
		}

		public List<string> FailedReferences { get; private set; }
		protected ScannerType Scanner { get; private set; }

		protected List<ExcitedFilterPair> Filters { get; private set; }
		/// <summary>
		/// On failure, brightfield mode defers to the subclass restore. Any other mode clears the
		/// fluorescence reference store, if one exists, and then calls Load on it.
		/// </summary>
		protected override void ProcessAcquireException(Exception e)
		{
			if (ImagingMode == EImagingMode.im_Brightfield)
			{
				RestoreBrightfieldReferences();
			}
			else
			{
				if (Scanner.FluorescenceReferenceStore != null)
				{
					Scanner.FluorescenceReferenceStore.ClearAllReferences();
					Scanner.FluorescenceReferenceStore.Load();
				}
			}
		}

		protected abstract EImagingMode ImagingMode { get; }

		protected bool LocationIsUsable(List<PointD> points)
		{
			// An empty list counts as usable because All returns true when there are no points.
			return points.All(p => Scanner.PointIsWithinUserLimits(p));
		}

		protected void PostSiteMessageToUser()
		{
			var resp = System.Windows.Forms.MessageBox.Show("This calibration will move the stage to the position where the last slide scan stopped.  Press 'OK' to proceed (slide is at the right edge of the slidewell) or 'Cancel' to abort.", "Alert", System.Windows.Forms.MessageBoxButtons.OKCancel);
			// Cancel throws, which ends the task, while OK returns and lets the caller move the
			// stage.
			if (resp == System.Windows.Forms.DialogResult.Cancel)
				throw new Exception("User aborted during: " + TaskDescription + ".");
		}

		protected abstract void RestoreBrightfieldReferences();

		protected abstract void SaveBrightfieldReferences();
	}
}
