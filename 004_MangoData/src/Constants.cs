namespace Mango.Data
{
    /// <summary>Key of the version entry that several classes write first.</summary>
    internal static class SerializationTokens
    {
        internal const string Version = "Version";
    }

    /// <summary>Serialization versions of Phenotype and PhenotypeResult.</summary>
    internal enum PhenotypeObjectVersion
    {
        Version1 = 1,
        Version2 = 2,
        Version3 = 3,
    }

    /// <summary>Name of the archive entry that holds a date and time (a Class entry read as one value).</summary>
    internal static class TimeDateFields
    {
        internal const string ArchiveName = Sections.ACQUIRED_TIME;
    }

    /// <summary>Folder names inside a study.</summary>
    public static class AppFolders
    {
        /// <summary>Folder, inside the study folder, that holds snapshots.</summary>
        public const string SnapshotsFolder = "Snapshots";
    }

    /// <summary>Annotation files of slides.</summary>
    public static class QPAnnot
    {
        /// <summary>Appended to the slide's name without extension to name its annotation file.</summary>
        public const string AnnotationExt = "_annotations.xml";
    }

    /// <summary>File names of the fluorescence reference store.</summary>
    internal static class C
    {
        internal const string FLUORESCENCE_REFERENCE_FILENAME = "FluorescenceReferences.xml";
        /// <summary>Objective name, then excited filter ID.</summary>
        internal const string FLUORESCENCE_REFERENCE_FORMAT = "{0} {1}";
    }
}

namespace Mango.Data.Synthetic
{
    /// <summary>Folders of the synthetic-data model files (relative to the model path).</summary>
    public static class DirectoryNames
    {
        public const string SyntheticsDirectory = "Synthetics";
        public const string RadiometricModelDirectory = "RadiometricModel";
        public const string FluorsDirectory = "Fluors";
    }
}
