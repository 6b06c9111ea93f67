using FenteRia;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mango.Data
{
	/// <summary>
	/// Provides extension methods for encoding (and some decoding) rules about annotations states and behaviors.
	/// </summary>
	public static class AnnotationRules
	{
        #region Info About Current State

		/// <summary>
		/// Indicates whether an annotation is flagged for acquisition or for review.
		/// </summary>
		/// <param name="anno">The annotation to check the status of.</param>
		/// <returns>True if the annotation is flagged for acquisition or review, false otherwise.</returns>
		public static bool PendingAcquisition(this AnnotationBase anno) {
			// The status is recomputed from the full history on every call, so the cost grows with
			// the number of events.
			AnnotationEvent.EventType type = GetStatus(anno);
            return type.HasFlag(AnnotationEvent.EventType.FlaggedForAcquisition) ||
                type.HasFlag(AnnotationEvent.EventType.FlaggedForReview);
		}

		/// <summary>
		/// Indicates whether an annotation is waiting to be acquired and is allowed to be acquired now.
		/// </summary>
		/// <param name="anno">The annotation to check the status of.</param>
		/// <returns>True if the annotation is flagged for acquisition, false otherwise.</returns>
		public static bool ReadyForAcquisition(this AnnotationBase anno)
		{
			// This is true for a bare acquisition flag only; an annotation that is also flagged
			// for review still counts, since flags are tested independently.
			return GetStatus(anno).HasFlag(AnnotationEvent.EventType.FlaggedForAcquisition);
		}

		/// <summary>
		/// Indicates whether the annotation needs to be reviewed.
		/// </summary>
		/// <param name="anno">The annotation to check the status of.</param>
		/// <returns>True if the annotation is flagged for review, false otherwise.</returns>
		public static bool RequiresReview(this AnnotationBase anno)
		{
            return GetStatus(anno).HasFlag(AnnotationEvent.EventType.FlaggedForReview);
		}

		/// <summary>
		/// Indicates whether the annotation is currently active in the project.
		/// </summary>
		/// <param name="anno">The annotation to check the status of.</param>
		/// <returns>True if the annotation is active, false otherwise.</returns>
		public static bool IsActive(this AnnotationBase anno)
		{
            // Deleted or Ignored makes an annotation inactive; every other combination of flags
            // counts as active, including a history with no Created event.
            return GetStatus(anno).IsActive();
		}

		/// <summary>
		/// Indicates whether the annotation is flagged for analysis.
		/// </summary>
		/// <param name="anno">The annotation to check the status of.</param>
		/// <returns>True if the annotation is flagged for analysis, false otherwise.</returns>
		public static bool ForAnalysis(this AnnotationBase anno)
		{
            return GetStatus(anno).HasFlag(AnnotationEvent.EventType.FlaggedForAnalysis);
		}

		/// <summary>
		/// The flag is set by its event and no event in GetStatus ever clears it, so this stays
		/// true until a Deleted event wipes the state.
		/// </summary>
		public static bool ForAlgoDevelopment(this AnnotationBase anno)
		{
            return GetStatus(anno).HasFlag(AnnotationEvent.EventType.FlaggedForAlgoDevelopment);
		}

		#endregion

		#region Handling NonDefaultEvents

		public static string AquiredIm3File(this AnnotationBase anno)
		{
			// Last throws InvalidOperationException when no Acquired event exists, and that
			// becomes a null path. The most recent acquisition wins when there are several.
			try
			{
				//intellisense has trouble with this for some reason. "where <lambda exp>" here resolves
				//to IEnumerable<AnnotationEvent> instead of IQueryable<AnnotationEvent>
				return anno.History.Last((a) => a.Type == AnnotationEvent.EventType.Acquired).Im3Path;
			}
			catch (InvalidOperationException ex)
			{
				// Null means the annotation has never been acquired; callers must handle it.
				return null;
			}
		}

		/// <summary>
		/// Gets the current status of an annotation.
		/// </summary>
		/// <param name="a">The annotation being queried.</param>
		/// <returns>The current status as <see cref="AnnotationEvent.EventType"/>.</returns>
		internal static AnnotationEvent.EventType GetStatus(AnnotationBase a)
		{
			AnnotationEvent eBefore;
			//Initialize to zero so we always start from a blank slate.
			AnnotationEvent.EventType ret = 0, e = AnnotationEvent.EventType.Created;
			// History is replayed in stored order, so later events override earlier ones;
			// reordering the history changes the result.
			foreach (AnnotationEvent eAfter in a.History)
			{
				eBefore = eAfter;
				e = eAfter.Type;
				switch (e)
				{
					case AnnotationEvent.EventType.Created:
						ret |= AnnotationEvent.EventType.Created;
						break;

					// A new acquisition request clears the failure and rejection markers from
					// earlier attempts, so an annotation flagged, failed, then flagged again shows
					// only FlaggedForAcquisition.
					case AnnotationEvent.EventType.FlaggedForAcquisition:
						//Clear out the AcquisitionFailed flag. 
						ret &= ~AnnotationEvent.EventType.AcquisitionFailed;
						//clear out the reviewRejected flag. We don't want to see it in the UI anymore.
						//What's the best way to do this???
						//This clouds the annotation's history and is probably best done somewhere else in a cleanup operation.
						//English.Serialize()'s code to handle reverting the transition to rejected is similar.
						ret &= ~AnnotationEvent.EventType.ReviewRejected;
						ret |= AnnotationEvent.EventType.FlaggedForAcquisition;
						break;

					// Acquired and AcquisitionFailed both end the pending request; they leave
					// review flags untouched.
					case AnnotationEvent.EventType.Acquired:
						ret &= ~AnnotationEvent.EventType.FlaggedForAcquisition;
						ret |= AnnotationEvent.EventType.Acquired;
						break;
					case AnnotationEvent.EventType.AcquisitionFailed:
						ret &= ~AnnotationEvent.EventType.FlaggedForAcquisition;
						ret |= AnnotationEvent.EventType.AcquisitionFailed;
						break;
					//For these cases we'll always have just one at once

					case AnnotationEvent.EventType.FlaggedForReview:
						//The AcquisitionFailed flag is cleared upon re-acquiring an annotation. 
						//Since we want to include RialtoViewer's failed annotations in the review so the person accepting them can see why things fail,
						//clear the alcquisition failed flag when re-acquiring. Practically, there will only ever be one annotation reviewed at a time.
						ret &= ~AnnotationEvent.EventType.ReviewRejected;
						ret |= AnnotationEvent.EventType.FlaggedForReview;
						break;

					// Acceptance only removes the review flag and adds nothing, so an accepted
					// annotation returns to whatever other flags it had.
					case AnnotationEvent.EventType.ReviewAccepted:
						ret &= ~AnnotationEvent.EventType.FlaggedForReview;
						break;

					case AnnotationEvent.EventType.ReviewRejected:
						ret &= ~AnnotationEvent.EventType.FlaggedForReview;
                        ret |= AnnotationEvent.EventType.ReviewRejected;
						break;

					//This flag will stay on until future analysis acquisitions or exports are done. We don't currently clear it when an acquisition is done.
					case AnnotationEvent.EventType.FlaggedForAlgoDevelopment:
                        ret |= AnnotationEvent.EventType.FlaggedForAlgoDevelopment;
						break;

					// These flags only accumulate; no event type handled here removes them.
					case AnnotationEvent.EventType.FlaggedForAnalysis:
					case AnnotationEvent.EventType.FlaggedForDescription:
					case AnnotationEvent.EventType.Exported:
						ret |= e;
						break;

					case AnnotationEvent.EventType.Ignored:
						ret |= AnnotationEvent.EventType.Ignored;
						break;
					case AnnotationEvent.EventType.Unignored:
						// Unignored only clears Ignored, so the flags set before the annotation
						// was ignored come back.
						ret &= ~AnnotationEvent.EventType.Ignored;
						break;

					case AnnotationEvent.EventType.Deleted:
						// Assignment rather than OR discards every other flag. Later events would
						// add to it, but ValidateEvent refuses any event after Deleted.
						ret = AnnotationEvent.EventType.Deleted;
						break;
				}
			}

			// An empty history yields zero, which IsActive treats as active.
			return ret;
		}

		/// <summary>
		/// Gets the set of tags for an annotation.
		/// </summary>
		/// <param name="anno">The annotation to query.</param>
		/// <returns>The current tags, or an empty array if the annotation is not active.</returns>
		public static string[] GetTags(this AnnotationBase anno)
		{
			AnnotationEvent e;
			// Tags of a deleted or ignored annotation are hidden, but replaying them again after
			// Unignored restores them.
			if (anno.IsActive())
			{
				AnnotationTagEvent te;
				List<string> tags = new List<string>();
				foreach (AnnotationEvent eAfter in anno.History)
				{
					e = eAfter;
					if (!(e is AnnotationTagEvent)) continue;

					te = (AnnotationTagEvent)e;
					switch (te.Type)
					{
						case AnnotationEvent.EventType.TagsAdded:
							// Duplicates are not prevented here; ValidateEvent is what keeps them
							// out of the history.
							tags.AddRange(te.TagArguments);
							break;
						case AnnotationEvent.EventType.TagsRemoved:
							// List.Remove drops only the first exact, case-sensitive match and
							// ignores names that are absent.
							foreach (string t in te.TagArguments) tags.Remove(t);
							break;
						case AnnotationEvent.EventType.TagRenamed:
							// If the old name is absent, IndexOf returns -1 and the indexer throws
							// ArgumentOutOfRangeException.
							int i = tags.IndexOf(te.TagArguments.ElementAt(0));
							tags[i] = te.TagArguments.ElementAt(1);
							break;
						default:
							throw new ArgumentOutOfRangeException(String.Format("Unsupported tag event type, {0}", te.Type));
					}
				}
				return tags.ToArray();
			}
			else return new string[0];
		}
		#endregion

		#region Validation
		internal static void ValidateEvent(this AnnotationBase a, AnnotationEvent b)
		{
			AnnotationTagEvent te = null;
			AnnotationEvent eBefore;
			// Validation is against the state before the new event is appended, so it must run
			// before the event joins the history.
			AnnotationEvent.EventType status = GetStatus(a);
			if (status.IsAlwaysInactive())
				throw new InvalidOperationException("Cannot record an additional event when annotation is always inactive!");
            // An ignored annotation accepts only the two events that can take it out of that
            // state.
            if (status.IsIgnored() && b.Type != AnnotationEvent.EventType.Unignored && b.Type != AnnotationEvent.EventType.Deleted)
                throw new InvalidOperationException("Cannot record events besides Unignored or Deleted on an Ignored annotation!");
            if (b.Type == AnnotationEvent.EventType.TagRenamed
                   || b.Type == AnnotationEvent.EventType.TagsAdded
                   || b.Type == AnnotationEvent.EventType.TagsRemoved)
            {
                //Getting all the tags preceding the event being validated.
                string[] a_tags = a.GetTags();
                eBefore = b;
                te = eBefore as AnnotationTagEvent;
                if (te == null) throw new ArgumentException("Tag Event specified is incorrect!");
                string[] b_tags = te.TagArguments.ToArray();

                //Validating that tag events are proper.
                switch (b.Type)
                {
                    case AnnotationEvent.EventType.TagsAdded:
                        // Adding compares without regard to case, so "#Tumor" is refused when
                        // "#tumor" exists.
                        if (b_tags.Any(n => a_tags.Contains(n, StringComparer.InvariantCultureIgnoreCase)))
                            throw new ArgumentException("Cannot add tags that already exist!");
                        break;
                    case AnnotationEvent.EventType.TagsRemoved:
                        // Removal compares case-sensitively, matching how GetTags removes names,
                        // so "#Tumor" cannot remove "#tumor".
                        if (b_tags.Any(n => !a_tags.Contains(n)))
                            throw new ArgumentException("Cannot remove non-existent tags!");
                        break;
                    case AnnotationEvent.EventType.TagRenamed:
                        if (!a_tags.Contains(b_tags.ElementAt(0)))
                            throw new ArgumentException("Cannot rename non-existent tags!");
                        // The new name clashes case-insensitively with any existing tag, including
                        // the one being renamed, so a rename that only changes case is refused.
                        if (a_tags.Any(n => n.Equals(b_tags.ElementAt(1), StringComparison.InvariantCultureIgnoreCase)))
                            throw new ArgumentException("Cannot rename tag when another with same name already exists!");
                        break;
                    default:
                        throw new Exception("Invalid event type passed to tag serialization branch!");
                }
            }
		}
		#endregion

        #region masks
        static bool IsFlaggedForAcquisition(this AnnotationEvent.EventType a) { return 0 != (a & AnnotationEvent.EventType.FlaggedForAcquisition); }
        static bool IsFlaggedForReview(this AnnotationEvent.EventType a) { return 0 != (a & AnnotationEvent.EventType.FlaggedForReview); }
        static bool IsActive(this AnnotationEvent.EventType a) { return !a.IsAlwaysInactive() && !a.IsIgnored(); }
        static bool IsAlwaysInactive(this AnnotationEvent.EventType a) { return 0 != (a & AnnotationEvent.EventType.Deleted); }
        static bool IsIgnored(this AnnotationEvent.EventType a) { return 0 != (a & AnnotationEvent.EventType.Ignored); }
        static bool IsFlaggedForAnalysis(this AnnotationEvent.EventType a) { return 0 != (a & AnnotationEvent.EventType.FlaggedForAnalysis); }
        static bool IsFlaggedForAlgoDevelopment(this AnnotationEvent.EventType a) { return 0 != (a & AnnotationEvent.EventType.FlaggedForAlgoDevelopment); }
        #endregion
    }
}
