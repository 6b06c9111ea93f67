using System.Drawing;
using System.Windows.Forms;
using Mango.Data;

namespace Mango.Views {
	/// <summary>
	/// Mouse-up event handler that deletes domains or regions from the view's snapshot
	/// regardless of shift or alt keys.
	/// </summary>
	public class DeleteRegionController : ViewController {

		/// <summary>
		/// Returns a cross-hair cursor to indicate region deletion.
		/// </summary>
		public override Cursor Cursor {
			// The cursor is the same for every state of this controller; it has no modes to
			// signal.
			get { return Cursors.Cross; }
		}

		/// <summary>
		/// Returns a new instance of this controller.
		/// </summary>
		/// <returns></returns>
		public override object Clone() {
			// No state is carried over, so a clone is simply a fresh controller.
			return new DeleteRegionController();
		}

		/// <summary>
		/// Handles a mouse-up event by deleting domains or regions without regard to
		/// shift or alt key modifiers.  Domains are deleted first.  If no domains were
		/// deleted, then regions are deleted.
		/// </summary>
		/// <param name="e">The event arguments.</param>
		protected override void MouseUp(MouseEventArgs e) {
			// Mouse coordinates arrive in display space and must be mapped to world space, where
			// region geometry is kept.
			Point mousePoint = worldPoint_(e.Location);
			// Training regions take priority: a click that removes one stops here, so overlapping
			// regions below it survive.
			if (deleteTrainingRegion_(mousePoint))
				return;
			// The result is ignored; a click on nothing just does nothing.
			deleteProcessRegion_(mousePoint);
		}

		/// <summary>
		/// Does nothing.
		/// </summary>
		protected override void MouseDown(MouseEventArgs e) { }

		/// <summary>
		/// Does nothing.
		/// </summary>
		protected override void MouseMove(MouseEventArgs e) { }

		/// <summary>
		/// Does nothing.
		/// </summary>
		protected override void MouseDoubleClick(MouseEventArgs e) { }

		/// <summary>
		/// Determines, and returns, the point in world space related to the given point
		/// in display space.
		/// </summary>
		/// <param name="imagePoint">The point in display space.</param>
		/// <returns>The corresponding point in world space.</returns>
		private Point worldPoint_(Point imagePoint) {
			// The cast assumes the controller is attached to an ImageView; any other view makes
			// the cast yield null and Space fails on it.
			DisplaySpace displaySpace = (m_view as ImageView).Space;
			Point worldPoint = displaySpace.DisplayToWorld(imagePoint);
			return worldPoint;
		}

		/// <summary>
		/// Determines whether the view's snapshot data exists.  If so, then
		/// calls the helper method <see cref="deleteRegionAtPoint_"/>, which attempts
		/// to delete a training region at the given point.
		/// </summary>
		/// <param name="worldPoint">A point in world space.</param>
		/// <returns>Whether a training region was deleted.</returns>
		private bool deleteTrainingRegion_(Point worldPoint) {
			// Training regions come from SnapshotData, which may be absent, while process regions
			// come from Data, which is read without a check.
			if (m_view.SnapshotData != null) {
				if (deleteRegionAtPoint_(m_view.SnapshotData.TrainingRegions, worldPoint))
					return true;
			}
			return false;
		}

		/// <summary>
		/// Attempts to delete a process region at the given point in world space.
		/// </summary>
		/// <param name="worldPoint">A point in world space.</param>
		/// <returns>Whether a process region was deleted.</returns>
		private bool deleteProcessRegion_(Point worldPoint) {
			// Reached only when no training region was removed at this point.
			return deleteRegionAtPoint_(m_view.Data.ProcessRegions, worldPoint);
		}

		/// <summary>
		/// Attempts to remove the most recently added region at the given point in world
		/// space among those in the given collection.
		/// </summary>
		/// <typeparam name="TRegion">The type of region in the collection.</typeparam>
		/// <param name="regionCollection">The collection of regions.</param>
		/// <param name="worldPoint">A point in world space.</param>
		/// <returns>Whether a region was removed.</returns>
		private bool deleteRegionAtPoint_<TRegion>(
				RegionCollection<TRegion> regionCollection,
				Point worldPoint) where TRegion : RegionWrapper {
			// Only the last matching region is removed, so one click removes at most one region
			// even when several overlap.
			return regionCollection.RemoveLastRegionAtPoint(worldPoint);
		}
	}
}
