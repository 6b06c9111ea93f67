/*
 * Holds the view configuration for a run: an image-view container and a table-view container that
 * share one SharedViewSettings object, plus which of the two is current. The constructor creates
 * the shared object first, passes it to both containers and subscribes to both, so their change
 * and view-type events are re-raised from this object. Serialize writes a version 2 layout.
 * Deserialize accepts version 1 or 2, replaces the containers, subscribes to them again and then
 * pushes the shared settings into both. Dispose unsubscribes before it disposes the children.
 */
using System;
using Mango.Data;
using System.Linq;
using Mango.Serialization;

namespace Mango.Views
{
    public class ViewSettings : IViewSettings, IMangoSerializable
    {
        public enum ViewType
        {
            EView_Image,
            EView_Table,
        }

        private TableViewSettings m_tableSettings;
        private ImageViewSettings m_imageSettings;
        private ViewType m_viewType;
        private SharedViewSettings m_sharedSettings;

        public ViewSettings()
        {
            // Created before the containers so that both constructors receive the same shared
            // instance.
            SharedSettings=new SharedViewSettings();
            m_tableSettings = new TableViewSettings(SharedSettings);
            m_imageSettings = new ImageViewSettings(SharedSettings);

            m_imageSettings.CurrentType = ImageViewType.EImageView_Cube;
            // The default m_viewType is already EView_Image, the first enum member, so this
            // assignment returns early and raises no event.
            CurrentType = ViewType.EView_Image;

            // Both containers exist by now; the event forwarding relies on these subscriptions.
            RegisterForEvents(true);
        }

        public SharedViewSettings SharedSettings
        {
            get { return m_sharedSettings; }
            set { m_sharedSettings = value; }
        }

        public event ViewSettingsChangedHandler ViewSettingsChangedEvent;

        public event ViewSettingsTypeChangedHandler ViewTypeChangedEvent;

        public ViewType CurrentType
        {
            get { return m_viewType; }
            set
            {
                // Assigning the value it already has raises no ViewTypeChangedEvent, so repeated
                // assignments are silent.
                if (this.CurrentType == value)
                    return;

                m_viewType = value;
                ViewTypeChange(this);
            }
        }

        /// <summary>
        /// Any value outside the two members, such as (ViewType)5, falls out of the switch and
        /// throws.
        /// </summary>
        public IViewSettingsContainer GetForType(ViewType viewType)
        {
            switch (viewType)
            {
                case ViewType.EView_Image:
                {
                    return m_imageSettings;
                }
                case ViewType.EView_Table:
                {
                    return m_tableSettings;
                }
            }

            throw new ArgumentOutOfRangeException(@"viewType", @"bad viewtype value");
        }

        public IViewSettingsContainer CurrentSettings
        {
            get
            {
                // Same mapping as GetForType, driven by CurrentType.
                switch (CurrentType)
                {
                    case ViewType.EView_Image:
                    return m_imageSettings;

                    case ViewType.EView_Table:
                    return m_tableSettings;
                }
                throw new ArgumentOutOfRangeException(StringResources.GetString(311627063), StringResources.GetString(311627049));
            }
        }

        public TableViewSettings TableViewSettings { get { return m_tableSettings; } }
        public ImageViewSettings ImageViewSettings { get { return m_imageSettings; } }

        /// <summary>
        /// Returns null for a null argument instead of throwing.
        /// </summary>
        public static TableViewSettings GetTableViewSettings(ViewSettings vs)
        {
            if (vs != null)
                return vs.TableViewSettings;
            return null;
        }

        public static ImageViewSettings GetImageViewSettings(ViewSettings vs)
        {
            if (vs != null)
                return vs.ImageViewSettings;
            return null;
        }

        /// <summary>
        /// Returns a clone of this viewsettings constructed for a new run.
        /// </summary>
        public ViewSettings CloneForNewRun()
        {
            return (ViewSettings)Serializer.DeepCopyOf(this);
        }

        public bool CompatibleWith(FieldVan data)
        {
            // Accepts any data, including null.
            return true;
        }

        public void Dispose()
        {
            // Unsubscribes while the container references are still set, before they are disposed
            // and nulled.
            RegisterForEvents(false);
            if (m_imageSettings != null)
                m_imageSettings.Dispose();

            if (m_tableSettings != null)
                m_tableSettings.Dispose();

            // Nulling the fields makes a second Dispose call skip the containers, and
            // RegisterForEvents returns early on nulls.
            m_imageSettings = null;
            m_tableSettings = null;
            
            // Disposed last because both containers were handed this instance.
            if (SharedSettings != null)
                SharedSettings.Dispose();

            SharedSettings = null;
        }

        private void RegisterForEvents(bool register)
        {
            RegisterForEvents(m_imageSettings, register);
            RegisterForEvents(m_tableSettings, register);
        }

        private void RegisterForEvents(IViewSettingsContainer iviewsets, bool register)
        {
            if (iviewsets == null)
                return;

            if (register)
            {
                iviewsets.ViewSettingsChangedEvent += iviewsets_ViewSettingsChangedEvent;
                iviewsets.ViewTypeChangedEvent += ViewTypeChange;
            }
            else
            {
                // Removes the same two handlers that the register branch adds.
                iviewsets.ViewTypeChangedEvent -= ViewTypeChange;
                iviewsets.ViewSettingsChangedEvent -= iviewsets_ViewSettingsChangedEvent;
            }

        }

        void ViewTypeChange(object sender)
        {
            // Passes the sender through unchanged: the setter of CurrentType passes this, while
            // forwarded events keep the container as sender.
            if (ViewTypeChangedEvent != null)
                ViewTypeChangedEvent(sender);
        }

        void iviewsets_ViewSettingsChangedEvent(object sender, ViewChangeInfo info)
        {
            // Re-raised with this object as sender; the container's sender is dropped, but info is
            // passed through unchanged.
            if (ViewSettingsChangedEvent != null)
                ViewSettingsChangedEvent(this, info);
        }

        #region serialization

        public virtual void Serialize(Serializer ser)
        {
            // The version is written first and read first, so Deserialize can choose a layout
            // before it reads anything else.
            ser.Serialize(2, "version");
            ser.Serialize(SharedSettings, "SharedSettings");
            ser.Serialize(CurrentType, "CurrentType");
            ser.Serialize(m_imageSettings, "ImageSettings");
            ser.Serialize(m_tableSettings, "TableSettings");
        }

        public virtual void Deserialize(Serializer ser)
        {
            var version = ser.Deserialize<int>("version");
            // Version 1 data has no SharedSettings entry, so only version 2 reads it here; any
            // other version throws.
            switch (version)
            {
                case 1:
                {
                    break;
                }
                case 2:
                {
                    SharedSettings = ser.Deserialize<SharedViewSettings>("SharedSettings");
                    break;
                }
                default:
                    throw new ArgumentOutOfRangeException(@"version", string.Format("bad version value {0}",version));
            }
            
            // Common across version 1/2

            CurrentType = ser.Deserialize<ViewType>("CurrentType");
            // These replace the containers built by the constructor. The CurrentType assignment
            // above can already raise ViewTypeChangedEvent to existing listeners.
            m_imageSettings = ser.Deserialize<ImageViewSettings>("ImageSettings");
            m_tableSettings = ser.Deserialize<TableViewSettings>("TableSettings");

            // Subscribes to the newly deserialized containers.
            RegisterForEvents(true);

            if (version == 1)
            {
                GetSharedSettingsFromViews();
            }

            // set shared settings only after we've created shared settings
            // for version 1, and set the individual settings, for version 2.
            SetSharedSettingsInViews();
        }


        // some loadings of version 1 don't have a new shared settings.
        // grab shared settings from other places.
        private void GetSharedSettingsFromViews()
        {
            // grab existing settings and re-use.
            try
            {
                // Uses the first image-view entry's shared settings. If AllSettings is empty,
                // First throws, and the catch keeps the current SharedSettings, which may be the
                // one from the constructor.
                var tvProps = m_imageSettings.AllSettings.First();
                SharedSettings = tvProps.TakeSharedSettings();
            }
            catch (Exception)
            {
            }

            SharedSettings.ScoreViewSettings = m_tableSettings.ScoreViewSettings;
            // Maps the flag to the enum: scaling enabled gives 1, disabled gives 0.
            SharedSettings.ImageScaling = (SharedViewSettings.EImageScaling)(m_imageSettings.IsComponentScalingEnabled() ? 1 : 0);
        }

        private void SetSharedSettingsInViews()
        {
            // Both containers get the same instance, so an edit made through one is visible in the
            // other.
            m_imageSettings.SetSharedSettingsForAll(SharedSettings);
            m_tableSettings.SetSharedSettingsForAll(SharedSettings);
        }

        #endregion
    }
}
