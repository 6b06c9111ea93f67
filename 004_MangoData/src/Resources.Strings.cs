using System.Collections.Generic;

namespace Mango.Resources
{
    // Text and serializer keys of the part, written out plainly.

    /// <summary>Strings of Mango.Data: serializer keys, tags and display names.</summary>
    public static class Strings
    {
        public const string k_VersionNumberName = "VersionNumber";
        public const string k_ExcitedBandIndexName = "ExcitedBandIndex";
        public const string k_FilterPairName = "FilterPair";
        public const string k_ExposureMsName = "ExposureMs";
        public const string k_TunableFilterStateName = "TunableFilterState";
        public const string k_VersionNotSupportedExceptionString = "Version {0} is not supported.";

        /// <summary>Found in the page description of a TIFF page that holds a class map.</summary>
        public const string k_ClassMatch = "ClassInfo";
        /// <summary>Start of the page description of a segmentation label page (then the compartment).</summary>
        public const string k_SegmentationLabelMatchPrefix = "Segmentation ";

        public const string Loc_FPCassette = "Cassette";
        public const string Loc_Stage = "Stage";
        public const string Loc_Missing = "Missing";

        private static readonly Dictionary<string, string> s_named = new Dictionary<string, string>
        {
            { "CellCompartment_Nucleus", "Nucleus" },
            { "CellCompartment_Cytoplasm", "Cytoplasm" },
            { "CellCompartment_Membrane", "Membrane" },
        };

        /// <summary>The text of a named string; the name itself when there is none.</summary>
        public static string Get(string name)
        {
            return s_named.TryGetValue(name, out var text) ? text : name;
        }
    }

    /// <summary>Messages of Mango.Data.</summary>
    public static class Localizations
    {
        public const string InsertNameHere = "White reference ";
        public const string InsertDescriptionHere = "White reference";
        public const string NotAValidCubeForThisCamera = "The cube is not valid for this camera.";
        public const string IgnoringTargetSignalAndCalibratingForLampRespone = "Ignoring target signal level {0}; calibrating for lamp response at drive level {1}.";
        public const string CalibratedExposureTimes = "Calibrated exposure times: {0}";
    }
}
