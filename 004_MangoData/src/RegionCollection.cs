using Mango.Serialization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Mango.Data
{
	/// <summary>
	/// Stores a collection of regions, and provides collection and region modification events
	/// </summary>
	/// <typeparam name="TRegion">The type of the regions to be stored in the collection.  The type must derive from RegionWrapper</typeparam>
	public class RegionCollection<TRegion> : IEnumerable<TRegion>, IMangoSerializable, IDisposable where TRegion : RegionWrapper
	{
		/// <summary>
		/// The list's order matters: later entries are treated as top-most by
		/// RemoveLastRegionAtPoint, and RemoveAllRegions empties it from the end.
		/// </summary>
		List<TRegion> m_regions = new List<TRegion>();
		public RegionCollection() { }

		/// <summary>
		/// The number of regions contained in this collection
		/// </summary>
		public int Count { get { return m_regions.Count; } }

		/// <summary>
		/// The region at the specified index in the collection.  This follows the normal indexing of listed elements.
		/// </summary>
		/// <param name="index">The index of the region in the collection.  Follows normal list indexing.</param>
		/// <returns></returns>
		public TRegion this[int index] { get { return m_regions[index]; } }
		


		/// <summary>
		/// Delegate for notifying clients of changes to the RegionCollection.  Each instance of a RegionCollection<TRegion> will have its own specified type for TRegion.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="changeType"></param>
		public delegate void RegionCollectionChangedEventHandler(object sender, RegionChangeType changeType);
		/// <summary>
		/// Event which gets triggered whenever the collection is changed in any way
		/// </summary>
		public event RegionCollectionChangedEventHandler m_collectionChangedEvent;

		/// <summary>
		/// Notify clients of a <see cref="RegionChangeType"/> that affects the Collection itself. For internal use only by derived classes.
		/// </summary>
		/// <param name="changeType"></param>
		protected void CollectionChanged(RegionChangeType changeType)
		{
			if (m_collectionChangedEvent != null)
				m_collectionChangedEvent(this, changeType);
		}
		/// <summary>
		/// Attach or detach the appropriate event listeners to handle any event triggered by a change in some RegionWrapper
		/// </summary>
		/// <param name="r">the appropriate RegionWrapper to listen to</param> 
		/// <param name="attach">Controls whether the collection will subscribe to the event (true) or unsubscribe (false).  </param>
		private void toggle_region_changed_event(TRegion r, bool attach)
		{
			// Wrappers with a null Region are never subscribed by Add, so skipping them here keeps
			// attach and detach symmetric.
			if (r == null || r.Region == null)  // allow to fail silently, easier to use the callers.
				return;
			if (attach)
				r.m_regionChanged += RegionModified;
			else
				r.m_regionChanged -= RegionModified;
		}
		/// <summary>
		/// handler to pass along the "region modified" event to any subscribed clients
		/// Attached to all of the RegionWrapper objects in the collection.
		/// </summary>
		private void RegionModified()
		{
			CollectionChanged(RegionChangeType.rct_RegionModified);
		}

		/// <summary>
		/// Add the provided <see cref="Region"/> to the Collection.  Trigger collection change events as appropriate.  Does not trigger any <see cref="RegionChangeType"/> other than rct_RegionAdded
		/// </summary>
		/// <param name="r"></param>
		public virtual void AddRegion(TRegion r)
		{
			// The event fires only when the region was actually stored; a null wrapper or a null
			// Region is dropped with no notification.
			if (Add(r))
				CollectionChanged(RegionChangeType.rct_RegionAdded);
		}
		/// <summary>
		/// Add the provided IEnumerable collection of regions to the Collection.  Trigger collection change events as appropriate.  Does not trigger any <see cref="RegionChangeType"/> other than rct_RegionAdded
		/// </summary>
		/// <param name="regions"></param>
		public virtual void AddRegions(IEnumerable<TRegion> regions)
		{
			// One rct_RegionAdded event covers the whole batch, and it fires if at least one
			// region was stored; an empty or all-null input raises nothing.
			if (Add(regions))
				CollectionChanged(RegionChangeType.rct_RegionAdded);
		}

		/// <summary>
		/// Remove the provided IEnumerable collection of regions from the collection.  Trigger collection change events as appropriate.  Does not trigger any <see cref="RegionChangeType"/> other than rct_RegionRemoved;
		/// </summary>
		/// <param name="regions"></param>
		public virtual void RemoveRegions(IEnumerable<TRegion> regions)
		{
			// One rct_RegionRemoved event covers the whole batch, and it fires only if some region
			// was present; a region that is not in the collection makes Remove throw before this
			// point.
			if (Remove(regions))
				CollectionChanged(RegionChangeType.rct_RegionRemoved);
		}

		/// <summary>
		/// Remove the provided single region from the collection.  Trigger collection change events as appropriate.  Does not trigger any <see cref="RegionChangeType"/> other than rct_RegionRemoved.
		/// </summary>
		/// <param name="r"></param>
		public virtual void RemoveRegion(TRegion r)
		{
			// Unlike RemoveRegions, this raises rct_RegionRemoved without checking a result, and a
			// region that is not present throws from Remove before the event.
			Remove(r);
			CollectionChanged(RegionChangeType.rct_RegionRemoved);
		}
		/// <summary>
		/// For all the regions in the collection, remove any overlap with the specified region
		/// </summary>
		/// <param name="r">The region to be removed from all others in the collection</param>
		public void ExcludeRegion(TRegion r)
		{
			if (r == null || r.Region == null)
				return;
			bool bChanged = false;
			// Every region is clipped even after the first one reports a change, so the change
			// flags are OR-ed together rather than short-circuited.
			foreach (TRegion rcollection in m_regions)
				bChanged |= rcollection.Region.ExcludeRegion(r.Region);
			if (bChanged)
				CollectionChanged(RegionChangeType.rct_RegionModified);
		}
		/// <summary>
		/// Trigger a "region finished" event for the collection.
		/// </summary>
		/// <param name="r">A non-null region is used as a trigger to fire the appropriate event.</param>
		public void FinishRegion(TRegion r)
		{
			if (r == null || r.Region == null)
				return;
			CollectionChanged(RegionChangeType.rct_RegionFinished);
		}

		/// <summary>
		/// Remove the last (top-most) region in the collection that includes this point, if any.
		/// </summary>
		/// <param name="p"></param>
		/// <returns></returns>
		public bool RemoveLastRegionAtPoint(Point p)
		{
			if (m_regions == null)
				return false;
			try
			{
				// Last throws InvalidOperationException when no region contains the point, and the
				// catch below turns that into a false result.
				var regions_to_remove = m_regions.Last(a => a.Region.Contains(p));
				RemoveRegion(regions_to_remove);
				return true;
			}
			catch (InvalidOperationException)
			{
				//No regions to remove. 
			}
			return false;
		}
		/// <summary>
		/// Test all the regions in the collection using the provided function "match".  Remove them if "match" returns true.
		/// </summary>
		/// <param name="match">Function used to determine whether or not to remove the region.</param>
		/// <returns></returns>
		public int RemoveAll(Func<TRegion, bool> match)
		{
			// The matches are copied into a list first so that RemoveRegions does not change
			// m_regions while Where is still enumerating it.
			var remove_regions = m_regions.Where(match).ToList();
			RemoveRegions(remove_regions);
			return remove_regions.Count();
		}

		/// <summary>
		/// Replace one region with another
		/// </summary>
		/// <param name="toReplace">The region to be replaced</param>
		/// <param name="replaceWith">The region that will replace the specified region</param>
		public void ReplaceRegion(TRegion toReplace, TRegion replaceWith)
		{
			int index = m_regions.IndexOf(toReplace);
			if (index == -1)
				throw new RegionException("RegionCollection::ReplaceRegion - Could not find specified region!");
			// The old region is unsubscribed before it leaves the list, so its later edits no
			// longer raise events on this collection.
			toggle_region_changed_event(m_regions[index], false);
			m_regions[index] = replaceWith;
			toggle_region_changed_event(replaceWith, true);
			CollectionChanged(RegionChangeType.rct_RegionModified);
		}

		/// <summary>
		/// Remove all the regions from the collection
		/// </summary>
		public void RemoveAllRegions()
		{
			if (m_regions.Count == 0)
				return;
			// Each region goes through Remove so it is unsubscribed; a single rct_RegionRemoved
			// event is raised after the list is empty, and an empty collection raises none.
			while (m_regions.Count > 0)
				Remove(m_regions.Last());
			CollectionChanged(RegionChangeType.rct_RegionRemoved);
		}

		/// <summary>
		/// Test to see if there are any regions at this point
		/// </summary>
		/// <param name="p">The point in region-coordinate space to test</param>
		/// <returns>True if there is a region in the collection that contains the point</returns>
		public bool HasRegionsAtPoint(Point p)
		{
			if (m_regions != null)
				foreach (TRegion r in m_regions) 
				{
					if (r.Region.Contains(p))
						return true;
				}
			return false;
		}

		/// <summary>
		/// Get the collection of all regions that contain this point
		/// </summary>
		/// <param name="p">The point to test, in pixel-coordinates</param>
		/// <returns>A new collection of Regions that contain the point.</returns>
		public RegionCollection<TRegion> GetRegionsAtPoint(Point p)
		{
			// The result is a new collection that subscribes to the same wrappers, so it should be
			// disposed to detach its handlers from them.
			RegionCollection<TRegion> retVal = new RegionCollection<TRegion>();
			if (m_regions != null)
				foreach (TRegion r in m_regions)
				{
					if (!r.Region.Contains(p))
						continue;
					retVal.AddRegion(r);
				}
			return retVal;
		}
		#region IEnumerable<Region> members
		public IEnumerator<TRegion> GetEnumerator()
		{
			return m_regions.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
		#endregion
		#region internal functions

		/// <summary>
		/// Used to internally remove a region from the collection.  Does not trigger any collection changed events.
		/// </summary>
		/// <param name="r">The region to remove.</param>
		protected void Remove(TRegion r)
		{
			// Unsubscribing happens before the membership check, so the exception for a missing
			// region still leaves no handler attached.
			toggle_region_changed_event(r, false);
			if (!m_regions.Remove(r))
				throw new RegionException("Attempted to remove nonexistent Region");
		}
		/// <summary>
		/// Used to internally remove a collection of regions from the collection.  Does not trigger any collection changed events.
		/// </summary>
		/// <param name="regions">The collection of regions to remove.</param>
		/// <returns></returns>
		protected bool Remove(IEnumerable<TRegion> regions)
		{
			bool retVal = false;
			// The input is copied first, so the caller may pass an enumeration of this collection
			// itself, as RemoveAll does.
			List<TRegion> pending = regions.ToList();
			while (pending.Count != 0)
			{
				TRegion r = pending.Last();
				pending.RemoveAt(pending.Count - 1);
				// Null entries are skipped; any other entry that is not in the collection makes
				// Remove throw.
				if (r == null || r.Region == null)
					continue;
				// The result is true if at least one region in the batch was found in the
				// collection.
				retVal |= m_regions.Contains(r);
				Remove(r);
			}
			return retVal;
		}

		/// <summary>
		/// Internal function to add a region to the collection without triggering any change events.
		/// </summary>
		/// <param name="r">The region to add</param>
		/// <returns>True if the region was properly added.</returns>
		protected bool Add(TRegion r)
		{
			if (r != null && r.Region != null)
			{
				m_regions.Add(r);
				toggle_region_changed_event(r, true);
				return true;
			}
			return false;
		}
		/// <summary>
		/// Internal function to add a collection of regions to the collection without triggering any change events.
		/// </summary>
		/// <param name="regions">The collection of regions to add</param>
		/// <returns>True if the regions were properly added.</returns>
		protected bool Add(IEnumerable<TRegion> regions)
		{
			bool retVal = false;
			foreach (TRegion r in regions)
				retVal |= Add(r);
			return retVal;
		}
		#endregion

		#region IMangoSerializable Members

		/// <summary>
		/// Serialize the collection of regions and all associated item information.
		/// </summary>
		/// <param name="ser">The serializer to use in serializing this object</param>
		public virtual void Serialize(Serializer ser)
		{
			ser.Serialize(1, "Version");
			ser.Serialize(m_regions, "Regions");
		}

		/// <summary>
		/// Deserialize a saved collection of regions from its saved state.
		/// </summary>
		/// <param name="ser">The serializer to use in deserializing this object.</param>
		public virtual void Deserialize(Serializer ser)
		{
			int version = ser.Deserialize <int>("Version");
			if (version == 1)
			{
				// Deserializing replaces the list without detaching handlers from the regions
				// previously held.
				m_regions = ser.Deserialize<List<TRegion>>("Regions");
			}
			else
				throw new ArgumentOutOfRangeException("Version", String.Format("Version {0} not recognized", version));

			foreach (TRegion r in m_regions)
				toggle_region_changed_event(r, true);
		}
		#endregion

		#region IDisposable Members

		public void Dispose()
		{
			foreach (TRegion r in m_regions)
				toggle_region_changed_event(r, false);
		}

		#endregion
	}
	internal static class RegionEventTranslator
	{
		static Dictionary<Type, Dictionary<RegionChangeType, string>> s_set = new Dictionary<Type, Dictionary<RegionChangeType, string>>();
		
		static RegionEventTranslator()
		{
			Dictionary<RegionChangeType, string> edit_set = new Dictionary<RegionChangeType, string>();
			edit_set.Add(RegionChangeType.rct_RegionAdded, FieldVanChangeType.ExtraRegionChangeTypes.add_edit_region);
			edit_set.Add(RegionChangeType.rct_RegionFinished, FieldVanChangeType.ExtraRegionChangeTypes.finish_edit_region);
			edit_set.Add(RegionChangeType.rct_RegionModified, FieldVanChangeType.ExtraRegionChangeTypes.mod_edit_region);
			edit_set.Add(RegionChangeType.rct_RegionRemoved, FieldVanChangeType.ExtraRegionChangeTypes.remove_edit_region);
			s_set.Add(typeof(EditRegionCollection), edit_set);

			Dictionary<RegionChangeType, string> train_set = new Dictionary<RegionChangeType, string>();
			train_set.Add(RegionChangeType.rct_RegionAdded, FieldVanChangeType.ExtraRegionChangeTypes.add_training_region);
			train_set.Add(RegionChangeType.rct_RegionFinished, FieldVanChangeType.ExtraRegionChangeTypes.finish_training_region);
			train_set.Add(RegionChangeType.rct_RegionModified, FieldVanChangeType.ExtraRegionChangeTypes.mod_training_region);
			train_set.Add(RegionChangeType.rct_RegionRemoved, FieldVanChangeType.ExtraRegionChangeTypes.remove_training_region);
			s_set.Add(typeof(TrainingRegionCollection), train_set);

			Dictionary<RegionChangeType, string> proc_set = new Dictionary<RegionChangeType, string>();
			proc_set.Add(RegionChangeType.rct_RegionAdded, FieldVanChangeType.ExtraRegionChangeTypes.add_proc_region);
			proc_set.Add(RegionChangeType.rct_RegionFinished, FieldVanChangeType.ExtraRegionChangeTypes.finish_proc_region);
			proc_set.Add(RegionChangeType.rct_RegionModified, FieldVanChangeType.ExtraRegionChangeTypes.mod_proc_region);
			proc_set.Add(RegionChangeType.rct_RegionRemoved, FieldVanChangeType.ExtraRegionChangeTypes.remove_proc_region);
			s_set.Add(typeof(ProcessRegionCollection), proc_set);

			Dictionary<RegionChangeType, string> class_set = new Dictionary<RegionChangeType, string>();
			class_set.Add(RegionChangeType.rct_RegionAdded, FieldVanChangeType.ExtraRegionChangeTypes.add_class_region);
			class_set.Add(RegionChangeType.rct_RegionFinished, FieldVanChangeType.ExtraRegionChangeTypes.finish_class_region);
			class_set.Add(RegionChangeType.rct_RegionModified, FieldVanChangeType.ExtraRegionChangeTypes.mod_class_region);
			class_set.Add(RegionChangeType.rct_RegionRemoved, FieldVanChangeType.ExtraRegionChangeTypes.remove_class_region);
			s_set.Add(typeof(ClassificationRegionCollection), class_set);

			Dictionary<RegionChangeType, string> thresh_set = new Dictionary<RegionChangeType, string>();
			thresh_set.Add(RegionChangeType.rct_RegionAdded, FieldVanChangeType.ExtraRegionChangeTypes.add_thresh_region);
			thresh_set.Add(RegionChangeType.rct_RegionFinished, FieldVanChangeType.ExtraRegionChangeTypes.finish_thresh_region);
			thresh_set.Add(RegionChangeType.rct_RegionModified, FieldVanChangeType.ExtraRegionChangeTypes.mod_thresh_region);
            thresh_set.Add(RegionChangeType.rct_RegionRemoved, FieldVanChangeType.ExtraRegionChangeTypes.remove_thresh_region);
			s_set.Add(typeof(ThresholdEditRegionCollection), thresh_set);

            var spectral_set = new Dictionary<RegionChangeType, string>
            {
                { RegionChangeType.rct_RegionAdded, FieldVanChangeType.ExtraRegionChangeTypes.add_spectral_region },
                { RegionChangeType.rct_RegionFinished, FieldVanChangeType.ExtraRegionChangeTypes.finish_spectral_region },
                { RegionChangeType.rct_RegionModified, FieldVanChangeType.ExtraRegionChangeTypes.mod_spectral_region },
                { RegionChangeType.rct_RegionRemoved, FieldVanChangeType.ExtraRegionChangeTypes.remove_spectral_region },
            };
            s_set.Add(typeof(SpectralRegionCollection), spectral_set);
        }

		/// <summary>
		/// rct is treated as a set of flags: each enum value that shares a bit with it adds its
		/// mapped name, and the first match creates the result. A type missing from s_set, or no
		/// matching flag, ends in an ArgumentException.
		/// </summary>
		internal static FieldVanChangeType TranslateEvent(Type t, RegionChangeType rct)
		{
			try
			{
				FieldVanChangeType retVal = null;
                foreach (RegionChangeType e in Enum.GetValues(typeof(RegionChangeType)))
                {
                    // This test is meaningful only if RegionChangeType values are distinct bits.
                    if ((e & rct) > 0)
                    {
                        if (retVal == null)
                            retVal = new FieldVanChangeType(s_set[t][e]);
                        else
                            retVal.AddChange(s_set[t][e]);
                    }
                }
                if (retVal == null)
					throw new Exception("Attempted to translate unknown event.");
				return retVal;
			}
			catch (Exception e)
			{
				throw new ArgumentException(String.Format("Unable to translate RegionChangeType {0}", rct), e);
			}
		}
	}
}
