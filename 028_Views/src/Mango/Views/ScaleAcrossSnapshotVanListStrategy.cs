/*
 * Keeps the custom signal scaling limits of composite image view renderers in step with the chosen
 * image scaling mode. Assigning SnapshotVanList or Settings unsubscribes from the old object's
 * events, subscribes to the new one's and then recomputes. In AcrossAll mode, the per-van limits
 * from a renderer are merged channel by channel into one array, and that array becomes the
 * renderer's custom limits. Individually clears the custom limits, and Selected copies them from
 * the shared settings. The two view-settings change handlers return early while SuppressEvents
 * tests true, and they run their own update inside a SuppressEvents scope.
 */
using System;
using System.Linq;
using FenteRia;
using Mango.Data;

namespace Mango.Views
{
    public class ScaleAcrossSnapshotVanListStrategy : ScalingStrategy, SuppressEventsClient
    {
        private SnapshotVanList _snapshotVanList;
        private ViewSettings _settings;
        /// <summary>
        /// Merged limits with one range per channel. The field is reset to null at the start of
        /// every recalculation and stays null until a van yields limits.
        /// </summary>
        private SerializableRange<decimal>[] _totalSessionScalingLimits;

        private SuppressEventsToken _suppressEvents;

        private bool IsStrategyApplicable()
        {
            // GetImageScaling reports AcrossAll when no current view settings exist, so van events
            // still trigger a recomputation in that case.
            return GetImageScaling() == SharedViewSettings.EImageScaling.AcrossAll;
        }

        private SharedViewSettings.EImageScaling GetImageScaling()
        {
            if (CurrentSettings == null)
                return SharedViewSettings.EImageScaling.AcrossAll;

            return CurrentSettings.SharedSettings.ImageScaling;
        }

        public SuppressEventsToken SuppressEvents
        {
            get { return _suppressEvents; }
            set { _suppressEvents = value; }
        }

        public SnapshotVanList SnapshotVanList
        {
            private get { return _snapshotVanList; }
            set
            {
                // The old list is unsubscribed before it is replaced, so it stops calling back
                // into this object. The recomputation then runs even when the new value is null.
                if (_snapshotVanList != null)
                    DeactivateImageComponentUpdateHandling(_snapshotVanList);
                _snapshotVanList = value;
                if (_snapshotVanList != null)
                    ActivateImageComponentUpdateHandling(_snapshotVanList);
                UpdateOnRecalcScalingLimits();
            }
        }

        public ViewSettings Settings
        {
            private get { return _settings; }
            set
            {
                // Reassigning the same instance is ignored, which avoids subscribing the handlers
                // twice.
                if (value == Settings)
                    return;
                // Toggling does nothing for null, so the first assignment only subscribes.
                ToggleViewSettingsEventHandling(_settings, false);
                _settings = value;
                ToggleViewSettingsEventHandling(_settings, true);
                // Update recomputes only when current view settings exist, whereas the
                // SnapshotVanList setter recomputes unconditionally.
                Update();
            }
        }

        /// <summary>
        /// Activate snapshot van list event handling.
        /// </summary>
        private void ActivateImageComponentUpdateHandling(SnapshotVanList vanList)
        {
            vanList.SnapshotVanChangedEvent += SnapshotVanChanged;
            vanList.SnapshotVanListEntryRemovedEvent += SnapshotVanListEntryRemoved;
        }

        /// <summary>
        /// Deactivate snapshot van list event handling.
        /// </summary>
        private void DeactivateImageComponentUpdateHandling(SnapshotVanList vanList)
        {
            vanList.SnapshotVanChangedEvent -= SnapshotVanChanged;
            vanList.SnapshotVanListEntryRemovedEvent -= SnapshotVanListEntryRemoved;
        }

        /// <summary>
        /// Toggle view settings event handling.
        /// </summary>
        /// <param name="settings">The settings to activate.</param>
        /// <param name="activate">True activates event handling.</param>
        private void ToggleViewSettingsEventHandling(ViewSettings settings, bool activate)
        {
            if (settings != null && activate)
            {
                settings.SharedSettings.ViewSettingsChangedEvent += ViewSettingsChangedEvent;
                // This handler is a named method, so it can be unsubscribed later.
                settings.ViewSettingsChangedEvent += ImageComponentChangedEvent;
                settings.ViewTypeChangedEvent += ViewTypeChanged;
            }
            else if (settings != null)
            {
                settings.SharedSettings.ViewSettingsChangedEvent -= ViewSettingsChangedEvent;
                settings.ViewSettingsChangedEvent -= ImageComponentChangedEvent;
                settings.ViewTypeChangedEvent -= ViewTypeChanged;
            }
        }

        private void ImageComponentChangedEvent(object sender, ViewChangeInfo info)
        {
            if (SuppressEvents)
                return;
            // Only the image-component flag triggers an update; other change bits are ignored.
            if ((info & ViewChangeInfo.evci_ImageComponentChanged) != 0)
                UpdateNoEvents();
        }

        /// <summary>
        /// Reacts on changes in the image scaling mode.
        /// </summary>
        private void ViewSettingsChangedEvent(object sender, ViewChangeInfo change)
        {
            if (SuppressEvents)
                return;

            if ((change & ViewChangeInfo.evci_ImageScalingChanged) != 0)
                UpdateNoEvents();
        }

        private void UpdateNoEvents()
        {
            // Disposing the scope ends the suppression even if Update throws.
            using (var suppress = new SuppressEvents(this))
            {
                Update();
            }
        }
        
        /// <summary>
        /// Reacts on changes to selected image-view type.
        /// </summary>
        private void ViewTypeChanged(object sender)
        {
            // Unlike the other two settings handlers, this one does not check SuppressEvents.
            Update();
        }
        
        private void Update()
        {
            if (CurrentSettings != null)
                UpdateOnRecalcScalingLimits();
        }

        private ImageViewTypeSettings CurrentSettings
        {
            get
            {
                if (Settings == null || Settings.ImageViewSettings == null)
                    return null;
                return Settings.ImageViewSettings.CurrentSettings;
            }
        }

        /// <summary>
        /// Selected  image view renderer.
        /// </summary>
        private IPictureRenderer<FieldVan> PictureRenderer
        {
            get
            {
                if (CurrentSettings == null)
                    return null;
                return CurrentSettings.PictureRenderer;
            }
        }
        
        private void SnapshotVanChanged(FieldVan van, FieldVanChangeType changeType)
        {
            // Other scaling modes do not depend on van data, so van changes matter only in
            // AcrossAll mode and only when components changed.
            if (IsStrategyApplicable() && changeType.ComponentsChanged())
                UpdateOnRecalcScalingLimits();
        }

        private void SnapshotVanListEntryRemoved(SnapshotVanListEntry vanListEntry)
        {
            if (IsStrategyApplicable())
                UpdateOnRecalcScalingLimits();
        }

        private void UpdateOnRecalcScalingLimits()
        {
            if (Settings == null || Settings.ImageViewSettings == null)
                return;

            ISignalScalable<FieldVan> scalable = null;

            foreach (var view in Settings.ImageViewSettings.AllSettings)
            {
                // Only composite views whose renderer implements ISignalScalable are updated; all
                // other views keep their current limits.
                if (!(view is CompositeImageViewSettings))
                    continue;

                scalable = view.PictureRenderer as ISignalScalable<FieldVan>;
                if (scalable == null)
                    continue;

                // An enum value not listed here leaves CustomScaleLimits unchanged.
                switch (GetImageScaling())
                {
                    case SharedViewSettings.EImageScaling.AcrossAll:
                        // The limits are rebuilt for each composite view, because they come from
                        // that view's own renderer.
                        RecalcImageScalingLimitsAcrossAll(scalable);
                        scalable.CustomScaleLimits = _totalSessionScalingLimits;
                        break;
                    case SharedViewSettings.EImageScaling.Individually:
                        scalable.CustomScaleLimits = null;
                        break;
                    case SharedViewSettings.EImageScaling.Selected:
                        scalable.CustomScaleLimits = Settings.SharedSettings.SelectedScalingLimits;
                        break;
                }
            }
        }

        private void RecalcImageScalingLimitsAcrossAll(ISignalScalable<FieldVan> scalable)
        {
            // The reset happens before the null check, so with no scalable or no van list the
            // result stays null. The renderer then receives null limits.
            InitRecalcIters();

            // True means the memory dialog has not yet been shown. It appears at most once per
            // recalculation, and any van that runs out of memory contributes no limits.
            bool warned = true;
            if (scalable == null || SnapshotVanList == null)
                return;
            foreach (var vanListEntry in SnapshotVanList)
            {
                try
                {
                    var vanLimits = scalable.GetScaleLimitsForVan(vanListEntry.Data);
                    if (vanLimits != null)
                        AccumulateImageScalingLimitsAcrossAll(vanLimits);
                }
                catch (OutOfMemoryException e)
                {
                    if (warned)
                        MemoryErrorDialog.Show(e);
                    warned = false;
                }
            }
        }

        private void InitRecalcIters()
        {
            _totalSessionScalingLimits = null;
        }

        private void AccumulateImageScalingLimitsAcrossAll(SerializableRange<decimal>[] newVanLimits)
        {
            if (_totalSessionScalingLimits == null)
            {
                // Each range is wrapped in a new SerializableRange built from it. Later Merge
                // calls then act on these new objects rather than on the instances the renderer
                // returned.
                _totalSessionScalingLimits = newVanLimits.Select(s => new SerializableRange<decimal>(s)).ToArray();
                return;
            }

            // This exception is not caught by the OutOfMemoryException handler, so a channel-count
            // mismatch escapes the whole recalculation.
            if (!ArrayUtil.LengthsEqual(_totalSessionScalingLimits, newVanLimits))
                throw new ArgumentException("number of channels in FieldVans not equal");

            // Entry i is merged with channel i of each further van. For example, with three vans
            // of two channels each, both entries receive two Merge calls.
            for (int i = 0; i < newVanLimits.Length; ++i)
                _totalSessionScalingLimits[i].Merge(newVanLimits[i]);
        }
    }
}
