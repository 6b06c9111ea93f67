using System.Collections.Generic;
using Slidescanner;

using FenteRia;

using Slidescanner.Properties;

namespace Scanner.Data
{
    /// <summary>
    /// Status of a carrier or slot in the Scanner.
    /// Includes physical status and processing status.
    /// </summary>
    public struct CarrierStatus
    {
        #region public enums
        /// <summary>
        /// Represents a slot's physical status
        /// </summary>
        public enum SlotStatus
        {
            /// <summary> Slot is reported to be empty.</summary> 
            Empty,
             /// <summary> Carrier is inserted, but sensor indicates it is not fully seated.</summary> 
            NotFullyInserted,
            /// <summary>Error reading status sensor.</summary> 
            SensorError,
            /// <summary> Carrier is present and fully inserted.</summary>
            Present,


        }

        /// <summary>
        /// Represents the possible task status for each slide. 
        /// This is the status used by the Queue Manager to determine 
        /// what it should do with a given slot.
        /// </summary>
        public enum TaskStatus
        {
            /// <summary> Slide is queued for processing, determine by PhysicalStatus</summary>
            None,
            /// <summary> Slide is scheduled for processing, but processing has not yet stated. </summary>
            Pending,
            /// <summary> Slide is known to be invalid (e.g. barcode errors). This is permanent </summary>
            Invalid,
            /// <summary> Slide is being processed. </summary>
            Processing,
            /// <summary> Slide processing finished successfully. </summary>
            CompletedSuccess,
            /// <summary> Slide processing finished with an error. Can be fixed by user Try Again. </summary>
            CompletedError
        }
        #endregion

        /// <summary>
        /// Get/sets the Processing status for this carrier.
        /// </summary>
        public TaskStatus ProcessingStatus { get; set; }
        /// <summary>
        /// Get/sets the Physical status for this carrier.
        /// </summary>
        public SlotStatus PhysicalStatus { get; set; }

        /// <summary>
        /// Returns true if this carrier is being processed,
        /// or is out of its slot while it still has a task
        /// (in the process of being transported).
        /// </summary>
        public bool InProcessOrInTransit
        {
            // A carrier that is processing counts regardless of where the sensor says it is, so
            // this check must come before the physical-status test.
            get
            {
                //being processed
                if (ProcessingStatus == TaskStatus.Processing)
                {
                    return true;
                }

                // Any non-empty physical state, including NotFullyInserted and SensorError, means
                // the carrier is not in transit.
                if (PhysicalStatus != SlotStatus.Empty)
                {
                    return false;
                }

                //out of the slot but still has a task, so in transit
                return ProcessingStatus != TaskStatus.None;
            }
        }

        /// <summary> Default Status - nothing there. </summary>
        public static CarrierStatus Empty
        {
            get
            {
                // Same value as default(CarrierStatus) only while Empty and None stay the first
                // members of their enums.
                return new CarrierStatus() { PhysicalStatus = SlotStatus.Empty, ProcessingStatus = TaskStatus.None };
            }
        }

        /// <summary>
        /// Enumerates the valid states for a carrier in the queue.
        /// Only ProcessingStatus will change for a given slot.
        /// </summary>
        public static IEnumerable<CarrierStatus> AllowedStates
        {
            get
            {
                // A new array is built on every call, so callers may modify the result without
                // affecting later calls.
                CarrierStatus[] states = new CarrierStatus[10];

                states[0] = new CarrierStatus() { PhysicalStatus = SlotStatus.NotFullyInserted, ProcessingStatus = TaskStatus.None };
                states[1] = new CarrierStatus() { PhysicalStatus = SlotStatus.Present, ProcessingStatus = TaskStatus.None };
                states[2] = new CarrierStatus() { PhysicalStatus = SlotStatus.Present, ProcessingStatus = TaskStatus.Pending };
                states[3] = new CarrierStatus() { PhysicalStatus = SlotStatus.Present, ProcessingStatus = TaskStatus.Invalid };
                states[4] = new CarrierStatus() { PhysicalStatus = SlotStatus.Present, ProcessingStatus = TaskStatus.Processing };
                // States 5 and 6 let a carrier keep Processing while it is not seated or is out of
                // its slot.
                states[5] = new CarrierStatus() { PhysicalStatus = SlotStatus.NotFullyInserted, ProcessingStatus = TaskStatus.Processing };
                states[6] = new CarrierStatus() { PhysicalStatus = SlotStatus.Empty, ProcessingStatus = TaskStatus.Processing };
                states[7] = new CarrierStatus() { PhysicalStatus = SlotStatus.Present, ProcessingStatus = TaskStatus.CompletedError };
                states[8] = new CarrierStatus() { PhysicalStatus = SlotStatus.Present, ProcessingStatus = TaskStatus.CompletedSuccess };
                // A sensor error is only allowed with no task; there is no entry for an Empty
                // slot.
                states[9] = new CarrierStatus() { PhysicalStatus = SlotStatus.SensorError, ProcessingStatus = TaskStatus.None };

                return states;
            }
        }

        /// <summary>
        /// Readable version of CarrierStatus.
        /// </summary>
        /// <returns>String Summary.</returns>
        public override string ToString()
        {
            // The resource format receives PhysicalStatus as {0} and ProcessingStatus as {1}.
            return string.Format(Resources.CARRIER_STATUS_FORMAT_STRING, PhysicalStatus, ProcessingStatus);
        }

    }
}
