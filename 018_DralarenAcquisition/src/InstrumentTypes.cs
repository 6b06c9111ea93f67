/*
 * Defines shared acquisition types: instrument error codes with fixed text descriptions, an
 * exception that carries one of those codes and the object that raised it, a background polling
 * loop, motion limit ranges, and a serializable relay lens. InstrumentException takes its message
 * from Instrument.ErrorDescription, so the text a caller sees is whatever the switch returns for
 * the code. PollingHelper keeps one worker thread at a time and is driven by Start and
 * RequestStop. RelayLens writes and reads a version number along with its magnification so stored
 * data can be checked on load.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Drawing.Imaging;
using FenteRia;
using System.Linq;
using Mango.Data;
using Mango.Serialization;

namespace Dralaren.Acquisition
{
    public class Instrument
    {
        /// <summary>
        /// Holds the acceptance criteria for a connection: product id codes, serial number ranges
        /// and a lowest firmware revision. The values can only be set through the constructor.
        /// </summary>
        public class ConnectionInformation
        {
            private string name;           
            private IEnumerable<int> validProductIdCodes;         
            private IEnumerable<FenteRia.Range<int>> validSerialNumberRanges;          
            private int minimumFirmwareRevision;           

            /// <summary>
            /// The sequences are stored as given, not copied into lists. A lazily built sequence is
            /// re-evaluated each time it is enumerated, and later changes to a caller's collection
            /// show through.
            /// </summary>
            public ConnectionInformation(string name, IEnumerable<int> validProductIdCodes, IEnumerable<FenteRia.Range<int>> validSerialNumberRanges, int minimumFirmwareRevision)
            {
                Name = name;                
                ValidProductIdCodes = validProductIdCodes;              
                ValidSerialNumberRanges = validSerialNumberRanges;               
                MinimumFirmwareRevision = minimumFirmwareRevision;
            }

            public string Name { get { return name; } private set { name = value; } }
            public IEnumerable<int> ValidProductIdCodes { get { return validProductIdCodes; } private set { validProductIdCodes = value; } }
            public IEnumerable<FenteRia.Range<int>> ValidSerialNumberRanges { get { return validSerialNumberRanges; } private set { validSerialNumberRanges = value; } }
            public int MinimumFirmwareRevision { get { return minimumFirmwareRevision; } private set { minimumFirmwareRevision = value; } }
        }

        /// <summary>
        /// Values are numbered from zero in declaration order (Canceled is 0, Busy is 1), so
        /// inserting a member shifts every later number. If the numbers are stored or compared, add
        /// new codes at the end.
        /// </summary>
        public enum ErrorCode : int { Canceled, Busy, NoInstrument, NotConnected, CommunicationError, UnInitialized, UnSupported, UnDefinedValue, AutoExposeTooDim, AutoExposeTooBright, AutoExposeInconsistent, AutoExposeIncomplete, AcquisitionAborted, FailedToAutoExpose, ExposureFailed, FocusFailed, FocusSaturatedAtMinimalExposure, BAD_EXPOSURE_LIMIT, SaturationProtectionException };

        /// <summary>
        /// Every declared code has its own case. The default branch only runs for integers cast to
        /// ErrorCode that name no member, such as (ErrorCode)99.
        /// </summary>
        public static string ErrorDescription(ErrorCode e)
        {
            switch (e)
            {
                case ErrorCode.AutoExposeIncomplete:
                    return "The auto exposure conditions were incomplete.  The response contains exposure times for the channels that could be exposed.";
                case ErrorCode.AutoExposeInconsistent:
                    return "The auto exposure conditions were inconcsistent.  The response contains for the channels that could be exposed.";
                case ErrorCode.AutoExposeTooBright:
                    return "The auto exposure conditions indicated that the scene was too bright for accurate measurement.";
                case ErrorCode.AutoExposeTooDim:
                    return "The auto exposure conditions indicated that the scene was too dim for accurate measurement.";
                case ErrorCode.Busy:
                    return "The instrument is presently busy.";
                case ErrorCode.Canceled:
                    return "Operation was canceled.";
                case ErrorCode.CommunicationError:
                    return "Communication to the instrument could not be established.";
                case ErrorCode.NotConnected:
                    return "The instrument is not connected.";
                case ErrorCode.UnDefinedValue:
                    return "The intrument determined a value resulting from a calculation is less than zero.";
                case ErrorCode.UnInitialized:
                    return "Could not initialize instrument.";
                case ErrorCode.UnSupported:
                    return "The instrument does not support this functionality.";
                case ErrorCode.NoInstrument:
                    return "The instrument does not support this functionality.";
                case ErrorCode.AcquisitionAborted:
                    return "The acquisition was aborted.";
                case ErrorCode.FailedToAutoExpose:
                    return "The auto exposure could not find a usable exposure.";
                case ErrorCode.ExposureFailed:
                    return "The exposure could not be taken.";
                case ErrorCode.FocusFailed:
                    return "Focusing failed.";
                case ErrorCode.FocusSaturatedAtMinimalExposure:
                    return "The focus image is saturated even at the shortest exposure.";
                case ErrorCode.BAD_EXPOSURE_LIMIT:
                    return "The exposure is outside the allowed limits.";
                case ErrorCode.SaturationProtectionException:
                    return "The image saturated and the acquisition was stopped to protect the data.";
                default:
                    return "The instrument caused an unknown error.";
            }
        }

        /// <summary>
        /// Used to define the ordering of indexes into an array of captured images.
        /// </summary>
        public enum LiveViewTypes { ELiveRgb, ELiveMono, ELiveMonoSetup, ELiveUncompensatedMono };
    }

    /// <summary>
    /// Denotes errors from spectrometers.
    /// </summary>
    public class InstrumentException : System.Exception
    {
        private Instrument.ErrorCode error;
        private object device;

        /// <summary>
        /// The base message comes from ErrorDescription, so Message always matches the code's text.
        /// The source argument is stored without any check and may be any object.
        /// </summary>
        public InstrumentException(Instrument.ErrorCode e, object source)
            : base(Instrument.ErrorDescription(e))
        {
            ErrorCode = e;
            Device = source;
        }

        public Instrument.ErrorCode ErrorCode { get { return error; } private set { error = value; } }
        public object Device { get { return device; } private set { device = value; } }
    }

    /// <summary>
    /// Runs one delegate repeatedly on a dedicated thread until RequestStop clears the flag.
    /// </summary>
    public class PollingHelper
    {
        private Thread thread;
        private bool polling;

        public bool Polling { get { return polling; } private set { polling = value; } }

        /// <summary>
        /// A second Start while polling is ignored, even with a different delegate or period. The
        /// flag is set before the thread starts, so the loop condition is already true on its first
        /// check.
        /// </summary>
        public void Start(Action pollingDelegate, int periodMS)
        {
            if (!Polling)
            {
                thread = new Thread(() => polling_func(pollingDelegate, periodMS));
                thread.Name = "Polling thread";
                Polling = true;
                thread.Start();
            }
        }

        /// <summary>
        /// Does not wait for the thread. The loop exits only after the current action and sleep
        /// finish, so the action may still be running when this returns.
        /// </summary>
        public void RequestStop()
        {
            Polling = false;
        }

        private void polling_func(Action action, int periodMS)
        {
            // The thread check lets a restart retire the old loop. After RequestStop and then
            // Start, the field points to the new thread, so the old thread exits even though
            // Polling is true again.
            while (Polling && thread == Thread.CurrentThread)
            {
                try
                {
                    action();
                }
                catch (Exception exception)
                {
                    // Exceptions are logged and swallowed, so one failing call does not end
                    // polling.
                    FenteRia.Log.TraceError("Exception referring to action resulted in:", exception);
                }
                // The sleep follows the action, so one cycle takes the action time plus periodMS.
                // For example, a 30 ms action with periodMS 100 repeats about every 130 ms.
                Thread.Sleep(periodMS);
            }
        }
    }

    /// <summary>
    /// Provides the specifics for the speed and accelleration provided by the impl.
    /// </summary>
    public class MotionParameterLimits
    {
        /// <summary>
        /// All four arguments have the same type, so the compiler will not catch swapped positions.
        /// The order is xy speed, z speed, xy acceleration, z acceleration.
        /// </summary>
        public MotionParameterLimits(FenteRia.Range<double> xySpeed, FenteRia.Range<double> zSpeed, FenteRia.Range<double> xyAccel, FenteRia.Range<double> zAccel)
        {
            SpeedLimitRangeXY = xySpeed;
            SpeedLimitRangeZ = zSpeed;
            AccelRangeXY = xyAccel;
            AccelRangeZ = zAccel;
        }

        /// <summary>
        /// Provides speed capabilities of the xy stage in cm/s.
        /// </summary>
        public FenteRia.Range<double> SpeedLimitRangeXY { get; private set; }

        /// <summary>
        /// Provides speed capabilities of the z stage in cm/s.
        /// </summary>
        public FenteRia.Range<double> SpeedLimitRangeZ { get; private set; }

        /// <summary>
        /// Provides acceleration capabilities of the x-y stage cm/s^2.
        /// </summary>       
        public FenteRia.Range<double> AccelRangeXY { get; private set; }

        /// <summary>
        /// Provides acceleration capabilities of the z stage cm/s^2.
        /// </summary>
        public FenteRia.Range<double> AccelRangeZ { get; private set; }
    }

    [MangoSerializationAttribute(SerializeAs = "RelayLensSimulator")]
    public class RelayLens : IMangoSerializable, IOpticsCouplerControl, IOpticsCoupler
    {
        public float Magnification { get; private set; }

        public RelayLens(float magnification)
        {
            Magnification = magnification;
        }

        /// <summary>
        /// Version 1 is written together with the magnification. Deserialize accepts only that
        /// version, so adding fields means writing a new version number and teaching Deserialize to
        /// read it.
        /// </summary>
        public void Serialize(Serializer ser)
        {
            ser.Serialize(1, "Version");
            ser.Serialize(Magnification, "Magnification");
        }

        public void Deserialize(Serializer ser)
        {
            // Any other version throws before Magnification is read, so Magnification keeps
            // whatever value it had.
            if (ser.Deserialize<Int32>("Version") == 1)
            {
                Magnification = ser.Deserialize<Single>("Magnification");
            }
            else
            {
                throw new ArgumentOutOfRangeException("The value captured for version does not represent a defined version.");
            }
        }
    }
};
