using System;
using System.Linq;
using System.Collections.Generic;
using FenteRia;
using Mango.Data;
using Mango.Serialization;

namespace Dralaren.Acquisition
{
    /// <summary>
    /// Represents scope hardware control.  Derived classes can support all or part of this capability.
    /// </summary>
    public abstract class Scope : Device, IMicroscope
    {
        #region constructors
        /// <summary>
        /// Instantiate a Scope object, which can be used to control scope hardware.
        /// </summary>
        protected Scope()
        {
            // The shutter and lamp start as Unknown, so the first explicit set request always
            // differs from the cache and reaches the hardware.
            mFLShutterState = ShutterState.Unknown;
            mTransLampState = LampState.Unknown;
            mComPorts = new List<ComPortInfo>();
            mTrinocPosition = TrinocPosition.Unmounted;
            // The range defaults to 0 to 1 with level 1. The range constructor then overwrites the
            // range, but the level stays at 1.
            mTransLampRange = new Range<int> (0, 1);
            mTransLampLevel = 1;
            // The counter starts at zero and changes only through filter moves or
            // ClearEpiPositionChangeCount.
            mEpiPositionChangeCount = 0;
        }

        /// <summary>
        /// Instantiate a Scope object, which can be used to control scope hardware.
        /// </summary>
        /// <param name="transLampRange">The range of the translamp device, possibly 0:0 if the device does not support translamp.</param>
        protected Scope (Range<int> transLampRange) : this()
        {
            // this() runs first, so only the range differs from the parameterless defaults.
            mTransLampRange = transLampRange;
        }
        #endregion constructors

        #region public members
        /// <summary>
        /// Raised when a user makes a change to the scope,
        /// by using the scope's front panel controls or through some
        /// other entirely independent software.
        /// </summary>
        public event Action<ScopeNotification> UserChangedScopeEvent;

        /// <summary>
        /// Gets whether the scope's user controls are enabled.
        /// </summary>
        public bool UserControlsEnabled { get { return mUserControlsEnabled; } }

        /// <summary>
        /// Which port, if any, the trinoc is mounted to.
        /// </summary>
        public TrinocPosition TrinocPosition { get { return mTrinocPosition; } }

        /// <summary>
        /// Gets the range of translamp brightness, possibly 0:0 if the translamp is not installed.
        /// </summary>
        public Range<int> TransLampRange { get { return mTransLampRange; } }

        /// <summary>
        /// Gets the current intensity of the translamp.
        /// The value will not exceed the range 0-4096 (exclusive).
        /// </summary>
        public int TransLampLevel { get { return mTransLampLevel; } }

        /// <summary>
        /// Indicates that user change events are enqueued, and
        /// their processing will cause CurrentObjective,
        /// CurrentEpiFilter and FLIlluminatorShutterState to change
        /// asynchronously.
        /// </summary>
        public virtual bool UserChangeEventsPending { get { return false; } } 
        
        /// <summary>
        /// Gets the currently selected objective.
        /// </summary>
        public Objective CurrentObjective { get { return mCurrentObjective; } }

        /// <summary>
        /// Gets the list of all currently available objectives.
        /// </summary>
        public IEnumerable<Objective> Objectives { get { return ObjectiveStore.Mounted; } }

        /// <summary>
        /// Gets the list of all currently available filters.
        /// </summary>
        public IEnumerable<FilterPair> Filters { get { return FilterStore.Mounted; } }

        /// <summary>
        /// Gets the currently selected epi filter.
        /// </summary>
        public FilterPair CurrentEpiFilter { get { return mCurrentEpiFilter; } }

        /// <summary>
        /// Returns true if the condenser is motorized.
        /// </summary>
        public virtual bool HasMotorizedCondenser { get { return false; } }

        /// <summary>
        /// Gets the range of height of condenser above slide, in microns.  Higher number = higher distance.
        /// Throws if there's no motorized condenser.
        /// </summary>
        public virtual Range<float> CondenserHeightRangeMicrons { get { throw new NotSupportedException("Device does not have a condenser."); } }

        /// <summary>
        /// Gets that height of the condenser above the slide.  Higher number = higher distance.
        /// Throws if there's no motorized condenser.
        /// Returns null if the height cannot be read.
        /// </summary>
        public virtual float? CondenserHeight
        {
            // The motorized check is made on every read, so an unsupported scope throws rather
            // than returning a default value.
            get { if (HasMotorizedCondenser) { return mCondenserHeight; } else { throw new NotSupportedException("Device does not have a condenser.");  } }
        }

        /// <summary>
        /// Gets the current condenser state.
        /// Throws if there's no motorized condenser.
        /// </summary>
        public virtual CondenserState CondenserState
        {
            get { if (HasMotorizedCondenser) { return mCondenserState; } else { throw new NotSupportedException("Device does not have a condenser."); } }
        }

        /// <summary>
        /// Returns the current field stop of the motorized condenser.
        /// Throws if there's no motorized condenser.
        /// </summary>
        public virtual FieldStop CondenserStop
        {
            get { if (HasMotorizedCondenser) { return mCondenserStop; } else { throw new NotSupportedException("Device does not have a condenser."); } }
        }

        /// <summary>
        /// Returns whether the Fluorescence platform has a field stop that can be reported.
        /// </summary>
        /// <remarks>Devices without a knob-controlled field stop have no way to detect the current setting.</remarks>
        public virtual bool HasFLFieldStop { get { return false; } }

        /// <summary>
        /// Returns the current field stop of the Fluorescence platform, if there is one.
        /// </summary>
        /// <remarks>Devices without a knob-controlled field stop have no way to detect the current setting.</remarks>
        public virtual FieldStop FLFieldStop
        {
            // This throws for scopes without a reportable field stop, because there is no way to
            // read the knob setting.
            get { if (HasFLFieldStop) { return mFLFieldStop; } else { throw new NotSupportedException("The scope does not support reporting of this setting"); } }
        }

        /// <summary>
        /// Gets whether there is a filter cube mounted containing a brightfield filter.
        /// </summary>
        public bool HasBrightfieldFilterMounted { get { return Filters.Any(BrightfieldSelector); } }

        /// <summary>
        /// The filter cube containing the brightfield filter, first as it appears in the store.
        /// Null if none mounted.
        /// </summary>
        public FilterPair BrightfieldFilter { get { return Filters.FirstOrDefault(BrightfieldSelector); } }

        /// <summary>
        /// The first non-brightfield filter in the filter store.
        /// </summary>
        public FilterPair FirstNonBrightfieldFilter { get { return Filters.First(NonBrightfieldSelector); } }

        /// <summary>
        /// Gets the number of times that the current epi filter has changed
        /// since the last time that ClearEpiPositionChangeCount was called.
        /// </summary>
        public int EpiPositionChangeCount { get { return mEpiPositionChangeCount; } }
        
        /// <summary>
        /// Gets the current state of the fluorescent 
        /// illuminator's shutter
        /// </summary>
        public ShutterState FLShutterState { get { return mFLShutterState; } }

        /// <summary>
        /// Returns whether the translamp is on.
        /// </summary>
        public LampState TransLampState { get { return mTransLampState; } }

        /// <summary>
        /// The caption on the button that switches between the brightfield filter and the
        /// first enabled non-brightfield filter.
        /// </summary>
        public string BrightfieldFilterName { get { return "Brightfield"; } }

        /// <summary>
        /// Gets or sets the objective store.
        /// </summary>
        public ObjectiveStore ObjectiveStore { get; set; }

        /// <summary>
        /// Gets or sets the filter store.
        /// </summary>
        public FilterPairStore FilterStore { get; set; }

        /// <summary>
        /// Gets a list of all com ports used by scope peripheral boards.
        /// </summary>
        public IEnumerable<ComPortInfo> ComPortInfos { get { return mComPorts; } }

        /// <summary>
        /// Time to wait before switching epi filters or objectives to be sure they have changed.
        /// </summary>
        public int EpiSwitchingTimeMs { get { return 2000; } }

        /// <summary>
        /// Selects a particular objective.
        /// </summary>
        /// <param name="name">Name of the objective to select.</param>
        /// <returns>Objective identified by name.</returns>
        /// <exception cref="ConfigurationException">Thrown when name does not refer to a known objective.</exception>
        public Objective GetObjectiveByName (string name)
        {
            try
            {
                // The match is by NamesMatch on the name, and the first mounted match wins.
                return ObjectiveStore.Mounted.First (o => o.Name.NamesMatch (name));
            }
            catch
            {
                // Any failure here becomes a ConfigurationException, including no match, a null
                // ObjectiveStore or a null name on a mounted objective.
                throw new ConfigurationException (string.Format ("Objective {0} is not installed on the scope", name));
            }
        }

        /// <summary>
        /// Clears the count of epi filter position changes.
        /// </summary>
        public void ClearEpiPositionChangeCount ()
        {
            mEpiPositionChangeCount = 0;
        }

        /// <summary>
        /// Sets all com ports used by scope peripheral boards.
        /// </summary>
        /// <param name="info">ComPort connection details.</param>
        public void SetComPortInfos(IEnumerable<ComPortInfo> info)
        {
            // ToList takes a snapshot, so later changes to the caller's sequence do not affect the
            // stored ports. Saving follows immediately so the file matches the new list.
            mComPorts = info.ToList();
            SaveToFile(SerializationPath);
        }
        /// <summary>
        /// Selects a particular objective.
        /// </summary>
        /// <param name="obj">Objective object to be selected.</param>
        /// <exception cref="ConfigurationException">Objective is not mounted.</exception>
        public void SelectObjective (Objective obj)
        {
            // Two nulls count as the same objective, so selecting null while none is current does
            // nothing.
            if (!ObjectivesHaveSameID(obj, CurrentObjective))
            {
                // This lock serialises the hardware move and the cache update against other
                // selections made through this instance. Notifications processed in
                // FireUserChangedScopeEvent do not take this lock.
                lock (this)
                {
                    int position = ObjectivePosition(obj);
                    if (position < 0)
                    {
                        throw new ConfigurationException(string.Format("Objective {0} is not installed on the scope", obj == null ? "undefined" : obj.Name));
                    }
                    SelectObjectiveByPosition(position);
                }
                Log.TraceInformation("Objective changed to {0}.", CurrentObjective==null ? "undefined" : CurrentObjective.Name);
            }
        }

        /// <summary>
        /// Selects a particular Epi fluorescence filter.
        /// </summary>
        /// <param name="filter">Filter to be selected.</param>
        /// <exception cref="ConfigurationException">Filter is not mounted.</exception>
        public void SelectEpiFilter(FilterPair filter)
        {
            // With no current filter the selection always goes to the hardware, even when the
            // requested filter is null.
            if (CurrentEpiFilter == null || !EpiFiltersMatch (filter, CurrentEpiFilter))
            {
                lock (this)
                {
                    int position = EpiFilterPosition(filter);
                    if (position < 0)
                    {
                        throw new ConfigurationException(string.Format("Filter {0} is not installed on the scope", filter == null ? "undefined" : filter.IDString));
                    }
                    SelectEpiFilterByPosition(position);
                }
                // This reads filter.IDString, so it is reached only with a non-null filter that
                // has not already thrown during selection.
                Log.TraceInformation("Switched epi filter to {0}.", filter.IDString);
            }
        }

        /// <summary>
        /// Sets the current state of the fluorescent illuminator's shutter.
        /// </summary>
        /// <param name="st">Desired shutter state.</param>
        public void SetFLShutterState(ShutterState st)
        {
            // Unknown is only a read-back state. Asking for it would leave the cached value
            // meaningless, so it is rejected before any hardware call.
            if (ShutterState.Unknown == st)
            {
                throw new ArgumentException("Shutters must be set to either Open or Closed.");
            }
            if (st != FLShutterState)
            {
                // The hardware call precedes the cache update, so a throwing implementation leaves
                // FLShutterState at its old value. A request equal to the cached state is never
                // sent, even if the hardware differs.
                SetShutterStateImpl(st);
                mFLShutterState = st;
                Log.TraceInformation("FLIlluminatorShutterState set to {0}.", ShutterStateHelper.PublicName(FLShutterState));
            }
        }
        /// <summary>
        /// Sets the current state of the field stop of the Fluorescent platform, if there is one.
        /// </summary>
        /// <remarks>Devices without a knob-controlled field stop have no way to detect the current setting.</remarks>
        /// <param name="stop">Desired field stop state.</param>
        public void SetFLFieldStop(FieldStop stop)
        {
            // Support is checked before the value, so an unsupported scope throws
            // NotSupportedException even for Unknown.
            if (!HasFLFieldStop)
            {
                throw new NotSupportedException("The scope does not support reporting of this setting");
            }
            if (FieldStop.UNKNOWN == stop)
            {
                throw new ArgumentException("Field stops must be set to a specific setting.");
            }
            // This comparison uses the FLFieldStop getter, which is safe to call here only because
            // HasFLFieldStop was checked above.
            if (stop != FLFieldStop)
            {
                SetFLFieldStopImpl(stop);
                mFLFieldStop = stop;
                Log.TraceInformation("FLFieldStop set to {0}.", FieldStopHelper.PublicName(stop));
            }
        }

        /// <summary>
        /// Enqueue a request to turn the translamp on or off.
        /// </summary>
        /// <param name="state">Desired state</param> 
        public void SetTransLampOn (LampState state)
        {
            // Only a change from the cached state reaches SetTransLampImpl. From the Unknown state
            // set at construction, the first On or Off request is always sent.
            if (state != TransLampState)
            {
                SetTransLampImpl(state);
                mTransLampState = state;
                Log.TraceInformation("TransLampState set to {0}.", LampStateHelper.PublicName(TransLampState));
            }
        }

        /// <summary>
        /// Enqueue a request to set the brightness.
        /// </summary>
        /// <param name="level">The intensity, which will be constrained to the range 0-4095, exclusive.</param>
        public void SetTransLampLevel (int level)
        {
            // The level is not checked against TransLampRange here. It is passed unchanged to
            // SetTransLampLevelImpl, whose base version throws NotSupportedException, leaving the
            // cached level untouched.
            if (level != TransLampLevel)
            {
                SetTransLampLevelImpl(level);
                mTransLampLevel = level;
                Log.TraceInformation("TransLampLevel set to {0}.", TransLampLevel);
            }
        }

        /// <summary>
        /// Gets the magnification of an objective.
        /// </summary>
        /// <param name="objectiveName">Objective to get the mag of.</param>
        /// <returns>Mag of specified objective.</returns>
        public double Magnification(string objectiveName)
        {
            return GetObjectiveByName(objectiveName).ActualMag;
        }

        /// <summary>
        /// Sets a mode where front-panel and remote controls are disabled and locked out.
        /// </summary>
        /// <param name="enabled">If true, scope controls are disabled.</param>
        public void SetUserControlsEnabled(bool enabled)
        {
            if (enabled != UserControlsEnabled)
            {
                // The base SetUserControlsEnabledImpl throws NotSupportedException, so derived
                // scopes without this feature keep the default false.
                SetUserControlsEnabledImpl(enabled);
                mUserControlsEnabled = enabled;
            }
        }

        /// <summary>
        /// Sets the current field stop of the motorized condenser.
        /// </summary>
        /// <param name="st">Desired field stop state.</param>
        /// <remarks>Throws if there's no motorized condenser.</remarks>
        public void SetCondenserStop (FieldStop st)
        {
            if (!HasMotorizedCondenser)
            {
                throw new NotSupportedException("Device does not have a condenser.");
            }
            if (FieldStop.UNKNOWN == st)
            {
                throw new ArgumentException("Field stops must be set to either Round or NoVignetting.");
            }
            // This compares the field directly rather than the CondenserStop getter. The motorized
            // check has already been made above.
            if (st != mCondenserStop)
            {
                SetCondenserStopImpl(st);
                mCondenserStop = st;
                Log.TraceInformation("Condenser stop set to {0}.", FieldStopHelper.PublicName (st));
            }
        }

        /// <summary>
        /// Sets the state for the condenser.
        /// </summary>
        /// <param name="st">Desired condenser state.</param>
        /// <remarks>Throws OutOfRange if the state is a raw, high-intensity state.</remarks>
        public void SetCondenserState (CondenserState st)
        {
            if (!HasMotorizedCondenser)
            {
                throw new NotSupportedException("Device does not have a condenser.");
            }
            if (CondenserState.UNKNOWN == st)
            {
                throw new ArgumentException("Condenser reports that it is in an unknown state.");
            }
            if (st != mCondenserState)
            {
                SetCondenserStateImpl(st);
                mCondenserState = st;
                Log.TraceInformation("Condenser state changed to {0}.", CondenserStateHelpep.PublicName(st));
                // While in transit the condenser can be anywhere, so the height is cleared. The
                // next SetCondenserHeight call then always goes to the hardware.
                if (st == CondenserState.InTransit)
                {
                    MakeCondenserHeightUndefined();
                }
            }
        }

        /// <summary>
        /// Sets the height of the condenser above the slide.
        /// </summary>
        /// <param name="height">height in microns.</param>
        /// <remarks>Throws OutOfRange if the height is not within the range reported by the condenser.  Throws NotSupported if there's no motorized condenser.</remarks>
        public void SetCondenserHeight(float height)
        {
            if (!HasMotorizedCondenser)
            {
                throw new NotSupportedException("Device does not have a condenser.");
            }
            // The range comes from a derived class. The base getter throws NotSupportedException,
            // but it is reached only when HasMotorizedCondenser is true.
            if (!CondenserHeightRangeMicrons.Contains(height))
            {
                throw new ArgumentException(string.Format("Requested height {0:g3} microns does not fall within range of condenser: {1}.", height, CondenserHeightRangeMicrons));
            }
            // A null height means the position is unknown. Any requested height is then sent, even
            // one equal to the last value set.
            if (!mCondenserHeight.HasValue || height != mCondenserHeight.Value)
            {
                SetCondenserHeightImpl(height);

                // This is cached only after SetCondenserHeightImpl returns without throwing.
                mCondenserHeight = height;
                Log.TraceInformation("CondenserHeight set to {0:g3}.", height);
            }
        }

        /// <summary>
        /// When doing something that moves the condenser arbitrarily far, set the condenser height to undefined.
        /// </summary>
        protected void MakeCondenserHeightUndefined()
        {
            // Null forces the next height request to be sent to the hardware.
            mCondenserHeight = null;
        }
        #endregion public members

        #region Serialization
        /// <summary>
        /// Deserializes scope settings from the file at the specified path.
        /// </summary>
        /// <param name="path">Path to the file.</param>
        /// <returns>A Scope object with settings read in from the file.</returns>
        public static Scope LoadFromFile(string path)
        {
            // The element name "Scope" must match the name used by SaveToFile, or files written
            // here cannot be read back.
            var ret = Serializer.DeserializeFromFile<Scope>(path, "Scope");
            // The path is remembered so that SetComPortInfos can write changes back to the same
            // file.
            ret.SerializationPath = path;
            return ret;
        }
        /// <summary>
        /// Saves scope settings to the specified path.
        /// </summary>
        /// <param name="path">The path where the settings file should be saved.</param>
        public void SaveToFile(string path)
        {
            // A null or empty path makes saving a no-op. A Scope not created by LoadFromFile has
            // no SerializationPath, so SetComPortInfos does not persist it.
            if (!string.IsNullOrEmpty(path))
            {
                Serializer.SerializeToFile(path, this, "Scope");
            }
        }
        #endregion Serialization

        #region implementation

        protected void RecordInitialTrinocPosition(TrinocPosition pos)
        {
            // This sets the trinoc position without logging or raising an event. Later changes
            // arrive through Trinoc notifications.
            mTrinocPosition = pos;
        }

        /// <summary>
        /// Logs the change and fires the UserChangedScopeEvent.
        /// Call this instead of firing the event directly.
        /// </summary>
        /// <param name="notification">The notification received from the hardware.</param>
        protected void FireUserChangedScopeEvent(ScopeNotification notification)
        {
            // Cached state is updated before subscribers run, so handlers of UserChangedScopeEvent
            // see the new objective, filter, lamp or shutter values.
            ProcessScopeNotificationFromHW(notification);
            Log.TraceDebug("Scope notification received from hardware: {0}", notification);
            // Without subscribers the event is null, and this null check avoids invoking it.
            if (null != UserChangedScopeEvent) { UserChangedScopeEvent(notification); }
        }

        /// <summary>
        /// Sets the CurrentObjective member to null (undefined) without raising any events.
        /// </summary>
        protected void UndefineCurrentObjective ()
        {
            // No event is raised and nothing is logged. The next SelectObjective with a non-null
            // objective will always move the turret.
            mCurrentObjective = null;
        }

        /// <summary>
        /// Sets the CurrentEpiFilter member to null (undefined) without raising any events.
        /// </summary>
        protected void UndefineCurrentEpiFilter ()
        {
            // After this, the next SelectEpiFilter always goes to the hardware. The distance it
            // counts is measured from the position found for a null filter.
            mCurrentEpiFilter = null;
        }

        /// <summary>
        /// Updates member variables and writes to log as needed,
        /// according to the type of ScopeNotification object.
        /// </summary>
        /// <param name="notification">The notification received from the hardware.</param>
        private void ProcessScopeNotificationFromHW(ScopeNotification notification)
        {
            switch (notification.Type)
            {
                case ScopeNotification.NotificationType.ButtonPressed:
                    // Button notifications are only logged and change no cached state.
                    // Notification types not listed below fall through the switch with no effect
                    // besides the log and the event.
                    Log.TraceInformation("button {0} pressed", notification.ButtonId);
                    break;
                case ScopeNotification.NotificationType.EpiFilterChanged:
                    {
                        // Both positions are looked up while CurrentEpiFilter still holds the old
                        // filter. Assigning the new filter first would make the distance from the
                        // new position to itself, which is 0.
                        int distance = EpiPositionDistance(EpiFilterPosition(CurrentEpiFilter), EpiFilterPosition(notification.FilterPair));
                        mCurrentEpiFilter = notification.FilterPair;
                        Log.TraceInformation("Epi filter changed to {0}.", CurrentEpiFilter == null ? "undefined" : CurrentEpiFilter.IDString);
                        // Moves made at the scope are added to the same counter as moves requested
                        // through SelectEpiFilter, so EpiPositionChangeCount reflects every turret
                        // move reported since the last clear.
                        mEpiPositionChangeCount = EpiPositionChangeCount + distance;
                    }
                    break;
                case ScopeNotification.NotificationType.ImagingModeChanged:
                    // Any imaging mode other than Transmission is recorded as Off, including modes
                    // the lamp itself does not report.
                    mTransLampState = notification.ImagingMode == EImagingMode.im_Brightfield ? LampState.On : LampState.Off;
                    Log.TraceInformation("TransLampState changed to {0}.", LampStateHelper.PublicName(TransLampState));
                    break;
                case ScopeNotification.NotificationType.LampBrightnessChanged:
                    mTransLampLevel = notification.LampBrightness;
                    Log.TraceInformation("TransLampLevel changed to {0}.", TransLampLevel);
                    break;
                case ScopeNotification.NotificationType.ObjectiveChanged:
                    mCurrentObjective = notification.Objective;
                    Log.TraceInformation("Objective changed to {0}.", CurrentObjective == null ? "undefined" : CurrentObjective.Name);
                    break;
                case ScopeNotification.NotificationType.ShutterChanged:
                    mFLShutterState = notification.ShutterState;
                    Log.TraceInformation("FLIlluminatorShutterState changed to {0}.", ShutterStateHelper.PublicName(FLShutterState));
                    break;
                case ScopeNotification.NotificationType.TrinocChanged:
                    mTrinocPosition = notification.TrinocPosition;
                    Log.TraceInformation("TrinocPosition changed to {0}.", NotificationTypeHelper.PublicName (TrinocPosition));
                    break;
            }
        }

        /// <summary>
        /// Conditionally configure member variables that are set during class construction.
        /// </summary>
        /// <param name="comPorts">List of COM ports to configure.</param>
        internal void ConfigureBase(List<ComPortInfo> comPorts)
        {
            // The caller's list is stored as is, not copied, so later changes the caller makes to
            // that list are seen here.
            mComPorts = comPorts;
        }

        /// <summary>
        /// Moves the objective turret to the specified position on the scope hardware.
        /// </summary>
        /// <param name="position">Turret position of the objective.</param>
        protected abstract void SelectObjectiveImpl(int position);

        /// <summary>
        /// Moves the filter turret to the specified position on the scope hardware.
        /// </summary>
        /// <param name="position">Turret position of the filter.</param>
        protected abstract void SelectFilterImpl(int position);

        /// <summary>
        /// Turns the translamp on or off on the scope hardware.
        /// </summary>
        /// <param name="s">Desired lamp state.</param>
        protected abstract void SetTransLampImpl(LampState s);

        /// <summary>
        /// Opens or closes the fluorescent illuminator's shutter on the scope hardware.
        /// </summary>
        /// <param name="s">Desired shutter state.</param>
        protected abstract void SetShutterStateImpl(ShutterState s);

        /// <summary>
        /// If the scope supports translamp levels, this is where you implement the change to scope hardware.
        /// </summary>
        /// <param name="level">Desired level within range of translamp.</param>
        protected virtual void SetTransLampLevelImpl(int level)
        {
            // Derived scopes that support lamp levels override this. Otherwise SetTransLampLevel
            // always throws.
            throw new NotSupportedException("This device does not support control of translamp level.");
        }

        /// <summary>
        /// If the scope supports the UserControlsEnabled functionality, this is where you implement the change to scope hardware.
        /// </summary>
        /// <param name="enabled">Should be normal user controls be enabled when host software exits.</param>
        protected virtual void SetUserControlsEnabledImpl(bool enabled)
        {
            throw new NotSupportedException("The scope does not support disabling user controls.");
        }

        /// <summary>
        /// If the scope supports the settable field stop, this is where you implement the change to scope hardware.
        /// </summary>
        /// <param name="stop">Desired field stop.</param>
        protected virtual void SetFLFieldStopImpl(FieldStop stop)
        {
            throw new NotSupportedException("The scope does not support reporting of this setting");
        }

        /// <summary>
        /// If the scope supports the settable condenser, this is where you implement the change to scope hardware.
        /// </summary>
        /// <param name="stop">Desired field stop.</param>
        protected virtual void SetCondenserStopImpl(FieldStop stop)
        {
            throw new NotSupportedException("Device does not have a condenser.");
        }

        /// <summary>
        /// If the scope supports the settable condenser, this is where you implement the change to scope hardware.
        /// </summary>
        /// <param name="heightMs">Desired height in microns.</param>
        protected virtual void SetCondenserHeightImpl(float heightMs)
        {
            throw new NotSupportedException("Device does not have a condenser.");
        }

        /// <summary>
        /// If the scope supports the settable condenser, this is where you implement the change to scope hardware.
        /// </summary>
        /// <param name="state">Desired condenser state.</param>
        protected virtual void SetCondenserStateImpl(CondenserState state)
        {
            throw new NotSupportedException("Device does not have a condenser.");
        }
        #endregion implementation

        #region IMangoSerializable
        /// <summary>
        /// Defines the way in which members are serialized.
        /// </summary>
        /// <param name="ser">Serializer object used to record scope members.</param>
        public virtual void Serialize(Serializer ser)
        {
            var version = 3;
            // This writes version 3. Deserialize must keep accepting every version it has ever
            // been given, which is currently 1 to 3.
            ser.Serialize(version, "Version");
            ser.Serialize(mComPorts, "ComPortInfos");
        }
        /// <summary>
        /// Defines the way in which members are deserialized.
        /// </summary>
        /// <param name="ser">Serializer object to use in retrieving members.</param>
        public virtual void Deserialize(Serializer ser)
        {
            int version = ser.Deserialize<int>("Version");
            switch (version)
            {
                case 1:
                case 2:
                case 3:
                    // Version 1 stored a single port name. It is appended to whatever mComPorts
                    // already holds, which is empty after the default constructor.
                    if (version < 2)
                    {
                        string toneboxPort = ser.Deserialize<string>("ToneboxPort");
                        mComPorts.Add(new ComPortInfo (toneboxPort, "Tonebox", ComPortInfo.DeviceType.Tonebox, ComPortInfo.ComPortType.RS232));
                    }
                    else
                    {
                        // From version 2 on, the whole list is read and replaces any list built by
                        // the constructor.
                        mComPorts = ser.Deserialize<List<ComPortInfo>>("ComPortInfos");
                    }
                    if (version < 3)
                    {
                        // these were stored before version 3 and are now ignored.
                        ser.Deserialize<int>("LumencorPort");
                        // The value is read and discarded.
                        ser.Deserialize<int>("LightEnginePort");
                    }
                    break;
                default:
                    // Any version outside 1 to 3 is rejected before anything else is read.
                    throw new ArgumentOutOfRangeException("Version", string.Format("Expected a value between 1 and 3 (inclusive), received {0}", version));
            }
        }
        #endregion IMangoSerializable

        #region private members

        private string SerializationPath
        {
            get { return mSerializationPath; }
            set { mSerializationPath = value; }
        }

        private void SelectObjectiveByPosition(int position)
        {
            // The hardware is moved first and the cached objective is set only after it returns.
            // If SelectObjectiveImpl throws, CurrentObjective keeps its previous value.
            SelectObjectiveImpl(position);
            // The position from ObjectivePosition indexes MountedByPosition directly, so the two
            // lists must keep the same ordering.
            mCurrentObjective = ObjectiveStore.MountedByPosition[position];
        }

        private void SelectEpiFilterByPosition(int position)
        {
            // The distance must be taken before the current filter is replaced below, so that it
            // measures the move from the old position to the new one.
            int distance = EpiPositionDistance(position, EpiFilterPosition(CurrentEpiFilter));
            SelectFilterImpl(position);
            // This is set after SelectFilterImpl returns. A throwing hardware call leaves both the
            // cached filter and the counter unchanged.
            mCurrentEpiFilter = FilterStore.MountedByPosition[position];
            mEpiPositionChangeCount = EpiPositionChangeCount + distance;
        }

        /// <summary>
        /// Gets the position for a given objective.
        /// </summary>
        /// <param name="obj">Objective to find the position of.</param>
        /// <returns>The requested position, or -1 if not found.</returns>
        protected int ObjectivePosition (Objective obj)
        {
            // The index in MountedByPosition is the turret position, and FindIndex returns -1 when
            // the objective is absent.
            return ObjectiveStore.MountedByPosition.ToList().FindIndex(e => ObjectivesHaveSameID (obj, e));
        }

        /// <summary>
        /// Returns whether two objectives are the same.
        /// </summary>
        /// <param name="o1">First objective to check.</param>
        /// <param name="o2">Second objective to check.</param>
        /// <returns>Bool that indicates whether objectives have the same info.</returns>
        private bool ObjectivesHaveSameID (Objective o1, Objective o2)
        {
            // Two nulls are equal, a single null is unequal, and otherwise Objective.Equals
            // decides.
            return (null == o1 && null == o2) || ((null != o1 && null != o2) ? o1.Equals(o2) : false);
        }

        /// <summary>
        /// Gets the position for a given epi filter.
        /// </summary>
        /// <param name="filter">Filter to find the position of.</param>
        /// <returns>The requested position, or -1 if not found.</returns>
        protected int EpiFilterPosition (FilterPair filter)
        {
            // The argument order is swapped relative to other calls, but EpiFiltersMatch is
            // symmetric, so the result is the same.
            return FilterStore.MountedByPosition.ToList().FindIndex(e => EpiFiltersMatch(e, filter));
        }

        /// <summary>
        /// Returns whether two filters are the same.
        /// </summary>
        /// <param name="f1">First filter to check.</param>
        /// <param name="f2">Second filter to check.</param>
        /// <returns>Bool that indicates whether filters have the positions/wavelengths.</returns>
        private bool EpiFiltersMatch (FilterPair f1, FilterPair f2)
        {
            // Two nulls match and a single null never does. Otherwise the IDString values are
            // compared with NamesMatch.
            if (null == f1 && null == f2) return true;
            if (null == f1 || null == f2) return false;
            return (f1.IDString.NamesMatch (f2.IDString));
        }
        /// <summary>
        /// Determines the distance of longest shortest path between the epi filters
        ///  at the two specified positions.
        /// </summary>
        /// <param name="p1">The position of one filter.</param>
        /// <param name="p2">The position of the other filter.</param>
        /// <returns>The shortest of the two possible paths between the epi filters.</returns>
        internal int EpiPositionDistance(int p1, int p2)
        {
            // The turret is treated as a ring of TurretSize slots, so the distance is the shorter
            // way round. With TurretSize 8, positions 1 and 7 give min 1, max 7 and wrapped 1 + 8
            // = 9, so the result is Min(7 - 1, 9 - 7) = 2 moves. The result does not depend on
            // argument order, and equal positions give 0.
            int p1m = Math.Min(p1, p2);
            int p2m = Math.Max(p1, p2);
            int p1p = p1m + FilterStore.TurretSize;

            return Math.Min(p2m - p1m, p1p - p2m);
        }

        /// <summary>
        /// Matches filter pairs with a brightfield filter in their epi filter.
        /// </summary>
        private bool BrightfieldSelector(FilterPair fp)
        {
            // A filter pair counts as brightfield when its ToString matches BrightfieldFilterName
            // under NamesMatch.
            return fp.ToString().NamesMatch(BrightfieldFilterName);
        }

        /// <summary>
        /// Matches filter pairs with an epi filter that is not a brightfield filter.
        /// </summary>
        private bool NonBrightfieldSelector(FilterPair fp)
        {
            // This uses plain string inequality against BrightfieldFilterName, not NamesMatch.
            return fp.ToString() != BrightfieldFilterName;
        }

        private float? mCondenserHeight;
        private CondenserState mCondenserState;
        private FieldStop mCondenserStop;
        private FieldStop mFLFieldStop;
        private bool mUserControlsEnabled;
        private TrinocPosition mTrinocPosition;
        private Range<int> mTransLampRange;
        private int mTransLampLevel;
        private Objective mCurrentObjective;
        private FilterPair mCurrentEpiFilter;
        private int mEpiPositionChangeCount;
        private ShutterState mFLShutterState;
        private LampState mTransLampState;
        private List<ComPortInfo> mComPorts;
        private string mSerializationPath;
        #endregion private members
    }
}
