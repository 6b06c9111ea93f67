using System;
using System.Collections.Generic;
using FenteRia;
using Mango.Data;
using Mango.Serialization;

namespace Dralaren.Acquisition
{
   /// <summary>
   /// Represents the LEICA DMI 6000 microscope.
   /// </summary>
   public interface IMicroscope : IMicroscopeInfo, IMangoSerializable, IComplexSetup, IDisposable
   {
      /// <summary>
      /// Raised for changes the user makes at the scope; the payload's type matches
      /// NotificationType.
      /// </summary>
      event Action<ScopeNotification> UserChangedScopeEvent;

      string Name { get; }
      string BrightfieldFilterName { get; }
      ObjectiveStore ObjectiveStore { get; set; }
      FilterPairStore FilterStore { get; set; }
      IEnumerable<ComPortInfo> ComPortInfos { get; }
      /// <summary>
      /// Time in milliseconds that an epi filter change takes.
      /// </summary>
      int EpiSwitchingTimeMs { get; }
      #region Methods
      void SetCondenserHeight(float heightMicrons);
      void SetCondenserState(CondenserState st);
      void SetCondenserStop(FieldStop state);
      /// <summary>
      /// Resets EpiPositionChangeCount so that later filter changes can be detected by comparing
      /// with zero.
      /// </summary>
      void ClearEpiPositionChangeCount();

      void SetComPortInfos(IEnumerable<ComPortInfo> infos);
      /// <summary>
      /// Moving the objective turret is a hardware action, so callers should expect it to take
      /// time.
      /// </summary>
      void SelectObjective(Objective obj);

      void SelectEpiFilter(FilterPair filt);

      void SetFLShutterState(ShutterState state);

      void SetFLFieldStop(FieldStop stop);

      void SetTransLampOn(LampState state);

      void SetTransLampLevel(int brightnessValue);

      /// <summary>
      /// While disabled, changes made with the scope's own controls are not accepted.
      /// </summary>
      void SetUserControlsEnabled(bool enabled);
      /// <summary>
      /// Looks up magnification by objective name.
      /// </summary>
      double Magnification(string objectiveName);
      #endregion
   }

   /// <summary>
   /// Read-only scope state that callers can query without being able to change the scope.
   /// </summary>
   public interface IMicroscopeInfo
   {
      /// <summary>
      /// Indicates whether the user currently has control over the microscope.
      /// </summary>
      bool UserChangeEventsPending { get; }

      /// <summary>
      /// Indicates whether the user's controls are presently accepted.
      /// </summary>
      bool UserControlsEnabled { get; }


      /// <summary>
      /// Gets the list of objectives from the microscope.
      /// </summary>
      /// <value>The complete list of objectives present on the microscope.</value>
      IEnumerable<Objective> Objectives { get; }

      /// <summary>
      /// Gets the objective currently in the optical path.
      /// If the scope is in motion and is not at any objective position
      /// the value shall be NoneObjective.
      /// </summary>
      /// <value>The current objective.</value>
      Objective CurrentObjective { get; }

      /// <summary>
      /// Gets the filters currently mounted in the microscope.
      /// </summary>
      /// <value>The filters.</value>
      IEnumerable<FilterPair> Filters { get; }

      /// <summary>
      /// Gets the current epi-level illuminator filter.
      /// When used in a multifilter microscope, if the instrument
      /// is in the midst of a filter change, the value shall be NoFilter.
      /// </summary>
      /// <value>The current filter pair.</value>
      FilterPair CurrentEpiFilter { get; }

      /// <summary>
      /// True if the microscope has the brightfield filter mounted in any filter
      /// cassette position.  False if not mounted.  The brightfield filter is permitted
      /// to have a subset (possibly zero) of its arrays used in brightfield imaging mode.  Therefore, 
      /// it may be possible to do just a subset of the brightfield spectral unmixing without
      /// the filter set.
      /// </summary>
      bool HasBrightfieldFilterMounted { get; }

      /// <summary>
      /// The object of the filter with brightfield attributes.  Null if none is found mounted
      /// in the scope.
      /// </summary>
      FilterPair BrightfieldFilter { get; }

      /// <summary>
      /// The first filter listed in the microscope that is not a brightfield virtual filter.  Used
      /// as the filter in the scope's objective during calibration imaging.
      /// </summary>
      FilterPair FirstNonBrightfieldFilter { get; }

      /// <summary>
      /// Indicates whether the microscope has a motorized condenser.
      /// </summary>
      bool HasMotorizedCondenser { get; }

      /// <summary>
      /// Range of acceptable motorized condenser height, in measurement units. If adjustments
      /// were to be made, this range would be [0, 0].
      /// </summary>
      Range<float> CondenserHeightRangeMicrons { get; }

      /// <summary>
      /// The height of the condenser, in measurement units, relative to the sample glass. Null if no motorized
      /// condenser is present. Zero means the condenser lens is touching the sample.
      /// </summary>
      float? CondenserHeight { get; }

      /// <summary>
      /// Gets the condenser state.
      /// </summary>
      /// <value>The state of the condenser.</value>
      CondenserState CondenserState { get; }

      /// <summary>
      /// Query current condenser stop state.
      /// </summary>
      FieldStop CondenserStop { get; }

      #region Translight lamp

      /// <summary>
      /// TransLampLevel and values passed to SetTransLampLevel are expected to fall within this
      /// range.
      /// </summary>
      Range<int> TransLampRange { get; }

      int TransLampLevel { get; }

      LampState TransLampState { get; }

      /// <summary>
      /// Reports where the trinocular port is directing light.
      /// </summary>
      TrinocPosition TrinocPosition { get; }
      Objective GetObjectiveByName(string name);

      #endregion

      /// <summary>
      /// The change count is updated each time the scope notices a change in filter position 
      /// on the epifluorescence illuminator. Allows other software to detect when a new filter is selected
      /// without knowing which filter was selected, which can require waiting for the scope to
      /// get there before querying the illuminator.
      /// </summary>
      int EpiPositionChangeCount { get; }

      /// <summary>
      /// State of the fluorescence shutter.
      /// </summary>
      ShutterState FLShutterState { get; }

      /// <summary>
      /// When false, FLFieldStop cannot be read from the hardware.
      /// </summary>
      bool HasFLFieldStop { get; }
      /// <summary>
      /// Gets the condenser fluorescent field stop aperture state. Pinhole or UNKNOWN if
      /// this state is unavailable.
      /// </summary>
      /// <value>FL field stop state.</value>
      FieldStop FLFieldStop { get; }
   }
}
