/*
 * Maps each Conflict value, which names a problem found with a queued task, to a fixed message
 * string, and GetConflictString looks that message up. The messages live in internal static fields
 * that the private dictionary reads while the class initializes, so a new conflict needs an enum
 * member, a field and a map entry together. Three public strings for annotation-file problems sit
 * outside the map and are read by name.
 */
using System.Collections.Generic;

namespace Scanner.Data
{
    /// <summary>
    /// Contains enums and maps that pertain to problems with the queued tasks.
    /// New errors can/should be added to the enum and to the map.
    /// </summary>
    public static class Conflicts
    {
        /// <summary>
        /// There are 25 members, and the map below has an entry for each one; None maps to an empty
        /// string.
        /// </summary>
        public enum Conflict { None, MissingCarrier, MissingSlideID, InvalidSlideID, DuplicateSlideID, MissingStudy, StudyNotOnDisk, MissingProtocol, ProtocolNotOnDisk, ProtocolUnreadable, MissingTask, InvalidSequenceNumber, ScanNotPresent, ProtocolMissingObjective, ProtocolMissingFilter, ProtocolMissingAlgorithm, HWLacksFilter, NoPendingAnnotations, AmbiguousScanSelection, MultipleResolutionsRequested, IncorrectMSIProtocolObjective, BarcodeNotRead, UnexpectedBarcode, WrongSlide, AnnotationLockFailed }

        /// <summary>
        /// Static fields initialize in declaration order, so these strings must stay above the map
        /// that reads them; if they were moved below it, the map would be built with nulls. The map
        /// keeps the string each field held at that moment, so assigning a field later does not
        /// change what GetConflictString returns.
        /// </summary>
        internal static string none = string.Empty;
        internal static string missingCarrier = "No carrier present";
        internal static string missingSlideID = "Missing Slide ID";
        internal static string invalidSlideID = "Invalid Slide ID";
        internal static string duplicateSlideID = "Duplicate Slide ID";
        internal static string missingStudy = "Missing Study";
        internal static string studyNotOnDisk = "Study Not Found on Disk";
        internal static string missingProtocol = "Missing Protocol";
        internal static string protocolNotOnDisk = "Protocol Not Found on Disk";
        internal static string protocolUnreadable = "Protocol Could Not be Read";
        internal static string missingTask = "Missing Task";
        internal static string invalidSequenceNumber = "Invalid Sequence Number";
        internal static string scanNotPresent = "Protocol References Non-Defined Scan";
        internal static string protocolMissingObjective = "Protocol Missing Objective";
        internal static string protocolMissingFilter = "Protocol Missing Filter";
        internal static string protocolMissingAlgorithm = "Protocol Missing Algorithm";
        internal static string hwLacksFilter = "Hardware Absent the Selected Filter";
        internal static string noPendingAnnotations = "No pending annotations";
        internal static string ambiguousScanSelection = "Protocol contains scan selections that cannot be satisfied";
        internal static string multipleResolutionsRequested = "Protocol specifies multiple resolutions";
        internal static string incorrectMSIProtocolObjective = "MSI Scan cannot be 10x";
        /// <summary>
        /// Field names mirror the enum member names in camel case, with hwLacksFilter standing for
        /// HWLacksFilter.
        /// </summary>
        internal static string barcodeNotRead= "Barcode Not Read";
        internal static string unexpectedBarcode = "Unexpected Barcode";
        internal static string wrongSlide = "Wrong Slide Placed";
        internal static string annotationLockFailed = "Could not lock the annotation file";

        // Task error messages for an acquire-only task that finds no, no valid, or several annotation files.
        public static string NoAnnotationsFile = "No annotations file with pending annotations";
        /// <summary>
        /// These are public and are not in the map, so callers read them directly rather than
        /// through GetConflictString.
        /// </summary>
        public static string NoValidAnnotationsFile = "No annotations file matches the protocol";
        public static string TooManyAnnotationsFiles = "More than one annotations file matches the protocol";

        // Add new errors/warnings to this map
        private static Dictionary<Conflict, string> conflicts = new Dictionary<Conflict, string>()
        {   {Conflict.None,                 none},
            {Conflict.MissingCarrier,       missingCarrier},
            {Conflict.MissingSlideID,       missingSlideID},
            {Conflict.InvalidSlideID,       invalidSlideID},
            {Conflict.DuplicateSlideID,     duplicateSlideID},
            {Conflict.MissingStudy,         missingStudy},
            {Conflict.StudyNotOnDisk,       studyNotOnDisk},
            {Conflict.MissingProtocol,      missingProtocol},
            {Conflict.ProtocolNotOnDisk,    protocolNotOnDisk},
            {Conflict.ProtocolUnreadable,   protocolUnreadable},
            {Conflict.MissingTask,          missingTask},
            {Conflict.InvalidSequenceNumber,invalidSequenceNumber},
            {Conflict.ScanNotPresent,       scanNotPresent},
            {Conflict.ProtocolMissingObjective, protocolMissingObjective},
            {Conflict.ProtocolMissingFilter,    protocolMissingFilter},
            {Conflict.ProtocolMissingAlgorithm, protocolMissingAlgorithm},
            {Conflict.HWLacksFilter,            hwLacksFilter},
            {Conflict.NoPendingAnnotations,     noPendingAnnotations},
            {Conflict.AmbiguousScanSelection,   ambiguousScanSelection},
            {Conflict.MultipleResolutionsRequested,multipleResolutionsRequested},
            {Conflict.IncorrectMSIProtocolObjective, incorrectMSIProtocolObjective},
            {Conflict.BarcodeNotRead,           barcodeNotRead},
            {Conflict.UnexpectedBarcode,        unexpectedBarcode},
            {Conflict.WrongSlide,               wrongSlide},
            {Conflict.AnnotationLockFailed, annotationLockFailed},
        };

        /// <summary>
        /// Uses the dictionary indexer, so a value with no entry, such as an integer cast to
        /// Conflict outside the enum's members, throws KeyNotFoundException instead of returning a
        /// default.
        /// </summary>
        public static string GetConflictString(Conflict conflict)
        {
            return conflicts[conflict];
        }
    }
}
