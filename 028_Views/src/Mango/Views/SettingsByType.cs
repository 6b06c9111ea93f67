using System;
using System.Collections.Generic;
using Mango.Data;

namespace Mango.Views
{
    /// <summary>
    /// Holds one settings object per view type, made on first use, with one current type. All
    /// type settings share one SharedViewSettings; their change events are passed on from here.
    /// </summary>
    public abstract class SettingsByType<TKey, TSettings> : IViewSettingsContainer, IDisposable
        where TSettings : class, IViewSettings
    {
        protected Dictionary<TKey, TSettings> m_settingsDictionary = new Dictionary<TKey, TSettings>();
        private readonly Func<TKey, TKey, bool> m_areEqual;
        private TKey m_currentType;
        private SharedViewSettings m_sharedSettings;
        private bool m_connected;

        protected SettingsByType(Func<TKey, TKey, bool> areEqual, TKey initialType, SharedViewSettings sharedSettings)
        {
            m_areEqual = areEqual ?? ((a, b) => EqualityComparer<TKey>.Default.Equals(a, b));
            m_currentType = initialType;
            m_sharedSettings = sharedSettings;
            m_connected = true;
        }

        public event ViewSettingsChangedHandler ViewSettingsChangedEvent;

        public event ViewSettingsTypeChangedHandler ViewTypeChangedEvent;

        public SharedViewSettings SharedSettings
        {
            get { return m_sharedSettings; }
            set { m_sharedSettings = value; }
        }

        public TKey CurrentType
        {
            get { return m_currentType; }
            set
            {
                if (m_areEqual(m_currentType, value))
                    return;
                GetForType(value);
                m_currentType = value;
                if (ViewTypeChangedEvent != null)
                    ViewTypeChangedEvent(this);
            }
        }

        public TSettings CurrentSettings
        {
            get { return GetForType(CurrentType); }
        }

        public IEnumerable<TSettings> AllSettings
        {
            get { return m_settingsDictionary.Values; }
        }

        public bool ContainsType(TKey type)
        {
            return m_settingsDictionary.ContainsKey(type) && m_settingsDictionary[type] != null;
        }

        /// <summary>
        /// The settings for the type, made (and connected) when not present yet.
        /// </summary>
        public TSettings GetForType(TKey type)
        {
            TSettings settings;
            if (!m_settingsDictionary.TryGetValue(type, out settings) || settings == null)
            {
                settings = MakeTypeSettings(type);
                m_settingsDictionary[type] = settings;
                if (m_connected)
                    settings.ViewSettingsChangedEvent += OnTypeSettingsChanged;
            }
            return settings;
        }

        protected TSettings GetTypeIfPresent(TKey type)
        {
            TSettings settings;
            return m_settingsDictionary.TryGetValue(type, out settings) ? settings : null;
        }

        public void SetSharedSettingsForAll(SharedViewSettings sharedSettings)
        {
            SharedSettings = sharedSettings;
            foreach (TSettings settings in m_settingsDictionary.Values)
            {
                if (settings != null)
                    settings.SharedSettings = sharedSettings;
            }
        }

        protected abstract TSettings MakeTypeSettings(TKey type);

        public abstract bool CompatibleWith(FieldVan van);

        /// <summary>
        /// Attaches to (or detaches from) the change events of every type settings object.
        /// </summary>
        protected void ConnectToInternalEvents(bool connect)
        {
            foreach (TSettings settings in m_settingsDictionary.Values)
            {
                if (settings == null)
                    continue;
                settings.ViewSettingsChangedEvent -= OnTypeSettingsChanged;
                if (connect)
                    settings.ViewSettingsChangedEvent += OnTypeSettingsChanged;
            }
            m_connected = connect;
        }

        private void OnTypeSettingsChanged(object sender, ViewChangeInfo changeType)
        {
            if (ViewSettingsChangedEvent != null)
                ViewSettingsChangedEvent(sender, changeType);
        }

        public virtual void Dispose()
        {
            ConnectToInternalEvents(false);
            foreach (TSettings settings in m_settingsDictionary.Values)
            {
                if (settings != null)
                    settings.Dispose();
            }
            m_settingsDictionary.Clear();
        }
    }
}
