using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Drawing;
using Mango.Tiff;
using FenteRia;
using System.Xml;
using Mango.Serialization;
using LibTIFF;

namespace PelbeTor
{
    /// <summary>
    /// Object to represent the metadata associated with a GalleVan Tiff file.  Writes to 
    /// and from the image description field of the Tiff information. 
    /// </summary>
    public partial class PelbeTorInfo : TiffInfo
    {
        /// <summary>The number of micrometers per centimeter.</summary>
        public const int UM_PER_CM = 10000;

        string m_version;
        string m_acquireSoftware;
        ImageType m_imageType;
        Guid m_identifier;
        string m_slideID;
        string m_barcode;
        string m_computerName;
        bool m_isUnmixedComponent;
        int m_exposureTime;
        byte m_signalUnits;
        string m_name;
        Color m_color;
        List<ResponseData> m_calibrationResponses;
        string m_objective;
        SensorType m_cameraType;
        string m_validationCode;
        float m_scaleFactor;
        bool m_subtractAutofluorescence;
        int m_imagingCycle;
        string m_biomarker;
        string m_protocolName;
        string m_sampleDescription;
        string m_studyName;
        string m_operatorName;
        double m_normalizedUnitsFactor;
        FilterInfo<ExcitationBandInfo> m_excitationFilter;
        FilterInfo<EmissionBandInfo> m_emissionFilter;
        CameraSettingsInfo m_cameraSettings;
        ImagingInstrument m_instrument;
        LampType m_flLampType;
        
        // Holds the intact XmlElement of the ScanProfile tag, if there is one.
        XmlNode m_rawScanProfileInfo;

        /// <summary>
        /// Creates a default <see cref="PelbeTorInfo"/>.
        /// </summary>
		public PelbeTorInfo()
		{
            // These defaults line up with the omission rules in WriteImageDescription. A scale
            // factor of 1, cycle 0, Unknown enums, a zero units factor, null filters and empty
            // strings are all left out of the XML, so an object built here serializes with only
            // the mandatory elements.
            DescriptionVersion = FenteRia.Common.DefaultPelbeTorUID;
            ScaleFactor = 1F;
            ImagingCycle = 0;
            AutofluorescenceSubtracted = false;
            FLLampType = LampType.Unknown;
            InstrumentType = ImagingInstrument.Unknown;
            CameraType = SensorType.Unknown;
            NormalizedUnitsFactor = 0;
            ExcitationFilter = null;
            EmissionFilter = null;
            CameraSettings = null;
            AcquisitionSoftware = string.Empty;
            Identifier = Guid.Empty;
            SlideID = string.Empty;
            Barcode = string.Empty;
            ComputerName = string.Empty;
            ValidationCode = string.Empty;
            Biomarker = string.Empty;
            ProtocolName = string.Empty;
            SampleDescription = string.Empty;
            StudyName = string.Empty;
            OperatorName = string.Empty;
        }

        /// <summary>
        /// Deserializes the metadata in the <paramref name="tiff"/> image.
        /// </summary>
        /// <param name="tiff">The Tiff file object.</param>
        public PelbeTorInfo(Tiff tiff) :
            base(tiff)
        {
            // The base constructor has already read the TIFF tags. Validation runs after that, so
            // a file that breaks any format rule throws FileFormatException and no half-valid
            // object escapes.
            CheckForValidPelbeTor();
        }

        /// <summary>
        /// The version information for the current <see cref="PelbeTorInfo"/> object.
        /// </summary>
        public string DescriptionVersion
        {
            get
            {
                return m_version;
            }
            set
            {
                m_version = value;
            }
        }

        /// <summary>
        /// The acquisition software used to capture this <see cref="PelbeTorInfo"/> object.
        /// </summary>
        public string AcquisitionSoftware
        {
            get
            {
                return m_acquireSoftware;
            }
            set
            {
                m_acquireSoftware = value;
            }
        }

        /// <summary>
        /// The image type
        /// </summary>
        public ImageType ImageType
        {
            get
            {
                return m_imageType;
            }
            set
            {
                m_imageType = value;
            }
        }

        /// <summary>
        /// The identifier
        /// </summary>
        public Guid Identifier
        {
            get
            {
                return m_identifier;
            }
            set
            {
                m_identifier = value;
            }
        }

        /// <summary>
        /// The slide identifier
        /// </summary>
        public string SlideID
        {
            get
            {
                return m_slideID;
            }
            set
            {
                m_slideID = value;
            }
        }

        /// <summary>
        /// The barcode
        /// </summary>
        public string Barcode
        {
            get
            {
                return m_barcode;
            }
            set
            {
                m_barcode = value;
            }
        }

        /// <summary>
        /// The name of the computer used in the aquisition of the information
        /// </summary>
        public string ComputerName
        {
            get
            {
                return m_computerName;
            }
            set
            {
                m_computerName = value;
            }
        }

        /// <summary>
        /// Whether this image is an unmixed component
        /// </summary>
        public bool IsUnmixedComponent
        {
            get
            {
                return m_isUnmixedComponent;
            }
            set
            {
                m_isUnmixedComponent = value;
            }
        }

        /// <summary>
        /// The exposure time
        /// </summary>
        public int ExposureTime
        {
            get
            {
                return m_exposureTime;
            }
            set
            {
                m_exposureTime = value;
            }
        }

        public byte SignalUnits
        {
            get
            {
                return m_signalUnits;
            }
            set
            {
                m_signalUnits = value;
            }
        }

        /// <summary>
        /// The name
        /// </summary>
        public string Name
        {
            get
            {
                return m_name;
            }
            set
            {
                m_name = value;
            }
        }

        /// <summary>
        /// The instance specific color
        /// </summary>
        public Color Color
        {
            get
            {
                return m_color;
            }
            set
            {
                m_color = value;
            }
        }

        /// <summary>
        /// The information about the calibration response used to normalize this image
        /// </summary>
        public List<ResponseData> CalibrationResponse
        {
            get
            {
                return m_calibrationResponses;
            }
            set
            {
                m_calibrationResponses = value;
            }
        }

        /// <summary>
        /// The objective used for imaging
        /// </summary>
        public string Objective
        {
            get
            {
                return m_objective;
            }
            set
            {
                m_objective = value;
            }
        }

        /// <summary>
        /// The <see cref="SensorType"/> of this image
        /// </summary>
        public SensorType CameraType
        {
            get
            {
                return m_cameraType;
            }
            set
            {
                m_cameraType = value;
            }
        }
        
        /// <summary>
        /// A validation code stored with the image.
        /// </summary>
        public string ValidationCode
        {
            get
            {
                return m_validationCode;
            }
            set
            {
                m_validationCode = value;
            }
        }
        
        /// <summary>
        /// The calibration element name follows IsUnmixedComponent: unmixed components use Band and
        /// all other images use Response.
        /// </summary>
        private string BandInfoCalibrationName()
        {
            if (this.IsUnmixedComponent)
            {
                return "Band";
            }

            return "Response";
        }

        /// <summary>
        /// A scale factor to be used when displaying
        /// </summary>
        public float ScaleFactor
        {
            get
            {
                return m_scaleFactor;
            }
            set
            {
                m_scaleFactor = value;
            }
        }
      
        /// <summary>
        /// Whether or not this Tiff
        /// had autofluorescence subtracted
        /// </summary>
        public bool AutofluorescenceSubtracted
        {
            get
            {
                return m_subtractAutofluorescence;
            }
            set
            {
                m_subtractAutofluorescence = value;
            }
        }
        
        /// <summary>
        /// The imaging cycle used to create this image
        /// </summary>
        public int ImagingCycle
        {
            get
            {
                return m_imagingCycle;
            }
            set
            {
                m_imagingCycle = value;
            }
        }

        /// <summary>
        /// The biomarker associated with the underlying image
        /// </summary>
        public string Biomarker
        {
            get
            {
                return m_biomarker;
            }
            set
            {
                m_biomarker = value;
            }
        }

        /// <summary>
        /// The protocol name
        /// </summary>
        public string ProtocolName
        {
            get
            {
                return m_protocolName;
            }
            set
            {
                m_protocolName = value;
            }
        }

        /// <summary>
        /// The description of the sample
        /// </summary>
        public string SampleDescription
        {
            get
            {
                return m_sampleDescription;
            }
            set
            {
                m_sampleDescription = value;
            }
        }

        /// <summary>
        /// The name of the study
        /// </summary>
        public string StudyName
        {
            get
            {
                return m_studyName;
            }
            set
            {
                m_studyName = value;
            }
        }

        /// <summary>
        /// The name of the operator
        /// </summary>
        public string OperatorName
        {
            get
            {
                return m_operatorName;
            }
            set
            {
                m_operatorName = value;
            }
        }

        /// <summary>
        /// The normalized units code
        /// </summary>
        public double NormalizedUnitsFactor
        {
            get
            {
                return m_normalizedUnitsFactor;
            }
            set
            {
                m_normalizedUnitsFactor = value;
            }
        }

        /// <summary>
        /// The <see cref="FilterInfo"/> for the excitation
        /// filter used with this image
        /// </summary>
        public FilterInfo<ExcitationBandInfo> ExcitationFilter
        {
            get
            {
                return m_excitationFilter;
            }
            set
            {
                m_excitationFilter = value;
            }
        }

        /// <summary>
        /// The <see cref="FilterInfo"/> for the emission
        /// filter used with this image
        /// </summary>
        public FilterInfo<EmissionBandInfo> EmissionFilter
        {
            get
            {
                return m_emissionFilter;
            }
            set
            {
                m_emissionFilter = value;
            }
        }

        /// <summary>
        /// The <see cref="CameraSettingsInfo"/> values that will
        /// be used in converting an image to an panel image
        /// </summary>
        public CameraSettingsInfo CameraSettings
        {
            get
            {
                return m_cameraSettings;
            }
            set
            {
                m_cameraSettings = value;
            }
        }

        /// <summary>
        /// the <see cref="ImagingInstrument"/> used for data acquisition
        /// </summary>
        public ImagingInstrument InstrumentType
        {
            get
            {
                return m_instrument;
            }
            set
            {
                m_instrument = value;
            }
        }

        /// <summary>
        /// the <see cref="LampType"/> used for data acquisition
        /// </summary>
        public LampType FLLampType
        {
            get
            {
                return m_flLampType;
            }
            set
            {
                m_flLampType = value;
            }
        }

        /// <summary>
        /// The image description.  Reading it serializes the current properties,
        /// setting it parses the properties from the given text.
        /// </summary>
        public override string Description
        {
            get
            {
                // Every read rebuilds the XML from the current property values. The returned text
                // therefore always reflects the latest property changes, at the cost of a full
                // serialization per access.
                WriteImageDescription();
                return m_description;
            }
            set
            {
                // Parsing runs first, so if ReadImageDescription throws, m_description keeps its
                // previous text and is never left pointing at text the properties don't match.
                ReadImageDescription(value);
                m_description = value;
            }
        }

        /// <summary>
        /// Gets or sets the raw XML describing the Scan Profile from the original Tiff image,
        /// or <see langword="null"/> if the element is not present.
        /// </summary>
        public string ScanProfile
        {
            get
            {
                return GetScanProfile();
            }
            set
            {
                SetScanProfile(value);
            }
        }

        /// <summary>
        /// The position of the image in micrometers
        /// </summary>
        public PointD Origin
        {
            get
            {
                // XPosition and YPosition are in centimeters, because CheckForValidPelbeTor
                // requires ResolutionUnit 3. Multiplying by UM_PER_CM gives micrometers, so 1.25
                // cm becomes 12500 um.
                return new PointD(XPosition * UM_PER_CM, YPosition * UM_PER_CM);
            }
        }

        /// <summary>
        /// The extent of the image in micrometers
        /// </summary>
        public RectangleD Extent
        {
            get
            {
                // Resolution is pixels per centimeter, so pixels / Resolution gives centimeters
                // and the factor gives micrometers. For example, 2000 pixels at 20000 pixels/cm is
                // 0.1 cm, which is 1000 um.
                var size = new SizeD(Width * UM_PER_CM / Resolution, Length * UM_PER_CM / Resolution);
                return new RectangleD(Origin, size);
            }
        }

        /// <summary>
        /// The .NET type of a single sample of this image
        /// </summary>
        public Type PixelType
        {
            get
            {
                // Only these format and bit-depth pairs map to a .NET type. Signed integers are
                // accepted only at 16 bits, and any other pair throws NotSupportedException rather
                // than guessing a type.
                switch (SampleFormat)
                {
                    case SampleFormatType.UINT:
                        switch (BitsPerSample)
                        {
                            case 8:
                                return typeof(byte);
                            case 16:
                                return typeof(ushort);
                            case 32:
                                return typeof(uint);
                            case 64:
                                return typeof(ulong);
                            default:
                                throw new NotSupportedException("The bits per sample of this image are not supported.");
                        }
                    case SampleFormatType.Int:
                        if (BitsPerSample == 16)
                        {
                            return typeof(short);
                        }
                        throw new NotSupportedException("The bits per sample of this image are not supported.");
                    case SampleFormatType.IEEEFP:
                        switch (BitsPerSample)
                        {
                            case 32:
                                return typeof(float);
                            case 64:
                                return typeof(double);
                            default:
                                throw new NotSupportedException("The bits per sample of this image are not supported.");
                        }
                    default:
                        throw new NotSupportedException("The sample format of this image is not supported.");
                }
            }
        }

        /// <summary>
        /// The string representation of this image information
        /// </summary>
        /// <returns>The string representation of this image information</returns>
        public override string ToString()
        {
            return string.Format("{0}, ImageType: {1}", base.ToString(), this.ImageType.ToString());
        }

        /// <summary>
        /// Reads the protocol name stored in the scan profile.
        /// </summary>
        /// <returns>The protocol name, or an empty string if there is none.</returns>
        public string GetProtocolNameFromScanProfile()
        {
            try
            {
                // A missing Name child gives null, which is turned into an empty string. Any
                // exception, not just XmlException, is swallowed, so callers always get a non-null
                // string.
                string protocolName = GetChildFromScanProfile<string>("Name");
                if (protocolName == null)
                {
                    protocolName = string.Empty;
                }
                return protocolName;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Deserializes the named child of the scan profile.
        /// </summary>
        /// <typeparam name="T">The type of the child.</typeparam>
        /// <param name="name">The name of the child element.</param>
        /// <returns>The child, or the default value if it cannot be read.</returns>
        public T GetChildFromScanProfile<T>(string name)
        {
            // A null, empty or whitespace profile short-circuits to default(T), which is null for
            // reference types and zero for value types. Only XmlException is caught below; other
            // deserialization errors reach the caller.
            if (string.IsNullOrWhiteSpace(ScanProfile))
            {
                return default(T);
            }

            try
            {
                return Serializer.DeserializeChildFromString<T>(ScanProfile, name);
            }
            catch (XmlException)
            {
                return default(T);
            }
        }

        /// <summary>
        /// Stores the raw scan profile, wrapping it in a ScanProfile element.
        /// </summary>
        private void SetScanProfile(string rawScanProfile)
        {
            // Passing null clears the stored profile, so WriteImageDescription then omits the
            // ScanProfile element entirely.
            if (rawScanProfile == null)
            {
                m_rawScanProfileInfo = null;
                return;
            }

            XmlDocument tmp = new XmlDocument();
            XmlElement node;
            try
            {
                // The declaration is stripped because an XML declaration is only legal at the very
                // start of a document. Inside the ScanProfile wrapper it would make LoadXml fail.
                string strippedScanProfile = XmlUtils.StripXmlDeclaration(rawScanProfile);
                // Wrapping in a single ScanProfile element lets content with several top-level
                // elements, or bare text, load as one document.
                tmp.LoadXml(@"<ScanProfile>" + strippedScanProfile + @"</ScanProfile>");
            }
            catch (XmlException)
            {
                // When the text is not well-formed XML, it is stored as escaped text content of
                // ScanProfile instead. Arbitrary strings are kept rather than rejected, and
                // XmlWriter escapes characters such as < and &.
                StringBuilder sb = new StringBuilder();
                XmlWriter writer = XmlWriter.Create(sb);
                writer.WriteStartElement("ScanProfile");
                writer.WriteValue(rawScanProfile);
                writer.WriteEndElement();
                writer.Flush();
                tmp.LoadXml(sb.ToString());
            }
            
            node = tmp.DocumentElement;
            if (node == null)
            {
                throw new System.IO.FileFormatException("The scan profile has no document element.");
            }
            m_rawScanProfileInfo = node;
        }

        private string GetScanProfile()
        {
            if (m_rawScanProfileInfo == null)
            {
                return null;
            }
            // InnerXml excludes the ScanProfile wrapper added by SetScanProfile. The test load
            // checks whether that inner markup forms a single well-formed document.
            string innerResult = m_rawScanProfileInfo.InnerXml;
            try
            {
                XmlDocument rawInfo = new XmlDocument();
                rawInfo.LoadXml(innerResult);
                return innerResult;
            }
            catch (XmlException)
            {
                // If the inner markup is not a loadable document, InnerText is returned. For a
                // value stored through the escaped-text fallback, this unescapes it back to the
                // original string.
                return m_rawScanProfileInfo.InnerText;
            }
        }

        private void CheckForValidPelbeTor()
        {
            // Check that the ResolutionUnit is centimeter
            if (ResolutionUnit != 3)
            {
                throw new System.IO.FileFormatException(string.Format(
                    "The resolution units used in this Tiff image are is {0}, but to be a valid GalleVan Tiff, the units must be centimeter.",
                    ResolutionUnit));
            }

            // Check that the Software value starts with GalleVan
            if (!this.Software.StartsWith("GalleVan"))
            {
                throw new System.IO.FileFormatException(string.Format(
                    "The software used to acquire this Tiff is '{0}', but to be a valid GalleVan Tiff the software must start with \"{1}\".",
                    this.Software, "GalleVan"));
            }

            // Check the sample format
            if ((this.SampleFormat != SampleFormatType.UINT) &&
                (this.SampleFormat != SampleFormatType.IEEEFP) &&
                (this.SampleFormat != SampleFormatType.Int))
            {
                throw new System.IO.FileFormatException(string.Format(
                    "The sample format of this Tiff file is \"{0}\", but to be a valid GalleVan Tiff, the sample format must be unsigned or floating-point.",
                    this.SampleFormat));
            }

            // Both arrays must be present before their lengths and elements are inspected below.
            if (SMinSampleValue == null || SMaxSampleValue == null)
            {
                throw new System.IO.FileFormatException(
                    "The minimum or maximum sample values are specified in this Tiff file.  They must be specified to be a valid GalleVan Tiff.");
            }

            // Check that SMinSampleValue and SMaxSampleValue are the right length
            if (SMinSampleValue.Length != SamplesPerPixel ||
                SMaxSampleValue.Length != SamplesPerPixel)
            {
                throw new System.IO.FileFormatException(
                    "The minimum or maximum sample values are not specified for each channel.  This is required to be a valid GalleVan Tiff.");
            }

            // Now check that SMinSampleValue and SMaxSampleValue have the max bigger
            // than the min
            for (int i = 0; i < SamplesPerPixel; i++)
            {
                if (SMinSampleValue[i] > SMaxSampleValue[i])
                {
                    throw new System.IO.FileFormatException("The minumum sample value is greater than the maximum sample value in this Tiff file.");
                }
            }

            // Check that monochrome images have one sample per pixel and that
            // RGB images use a contiguous planar configuration
            switch (Photometric)
            {
                case PhotometricType.MINISBLACK:
                    if (SamplesPerPixel != 1)
                    {
                        throw new System.IO.FileFormatException("Monochrome images must have one sample per pixel.");
                    }
                    break;
                case PhotometricType.RGB:
                    if (this.PlanarConfig != PlanarConfigType.CONTIG)
                    {
                        throw new System.IO.FileFormatException("GalleVan Tiff images with RGB photometric interpretation must use a Contiguous planar configuration.");
                    }
                    break;
                default:
                    throw new System.IO.FileFormatException(string.Format("The Photometric Interpreation tag is {0}, which is not valid for a GalleVan Tiff.", Photometric));
            }

        }

        internal static string GetDescriptionVersion(string description)
        {
            try
            {
                // Try to read in the string as XML
                XmlDocument doc = new XmlDocument();
                // Any failure returns an empty string: malformed XML, a null description, or a
                // root without a DescriptionVersion child. Callers cannot tell these cases apart.
                doc.LoadXml(description);
                // Read the DescriptionVersion element below the root node
                return GetDescriptionVersion(doc.DocumentElement);
            }
            catch
            {
                return String.Empty;
            }
        }

        private static string GetDescriptionVersion(XmlElement root)
        {
            // SelectSingleNode returns null when the element is absent, so this throws
            // NullReferenceException. Only the public overload above catches that.
            return root.SelectSingleNode("DescriptionVersion").InnerText;
        }

        /// <summary>
        /// Helper method to return an enum corresponding to the text in the specified <see cref="XmlNode"/>.
        /// </summary>
        /// <typeparam name="T">The type of the enum.</typeparam>
        /// <param name="node">The node containing the text that corresponds to an enum value.</param>
        /// <returns>
        /// The enum value corresponding to the text found in the <paramref name="node"/>
        /// </returns>
        private T EnumFromXML<T>(XmlNode node)
        {
            Type t = typeof(T);
            // Enum.Parse accepts either a member name or a numeric string. This matters because
            // the writer stores enums in numeric "d" form, while hand-edited descriptions may use
            // names. Text that matches neither throws ArgumentException.
            return (T)Enum.Parse(t, node.InnerText);
        }

        /// <summary>
        /// Writes all of the <see cref="PelbeTorInfo"/> properties to the
        /// <see cref="Description"/> property in an XML-ish format
        /// </summary>
        private void WriteImageDescription()
        {
            // The elements below are written in a fixed order under a GalleVan root. Elements for
            // default values are skipped, so readers must treat a missing element as the
            // constructor default.
            var description = new StringBuilder();

            var settings = new XmlWriterSettings { Indent = true, IndentChars = "  " };
            var writer = XmlWriter.Create(description, settings);
            try
            {
                writer.WriteStartElement("GalleVan");
                writer.WriteElementString("DescriptionVersion", this.DescriptionVersion);
                writer.WriteElementString("AcquisitionSoftware", this.AcquisitionSoftware);
                // The "d" format writes the enum's numeric value, so renaming a member keeps old
                // files readable, but renumbering one does not.
                writer.WriteElementString("ImageType", this.ImageType.ToString("d"));
                writer.WriteElementString("Identifier", this.Identifier.ToString());
                writer.WriteElementString("SlideID", this.SlideID);
                writer.WriteElementString("Barcode", this.Barcode);
                writer.WriteElementString("ComputerName", this.ComputerName);
                writer.WriteElementString("UnmixedComponent", this.IsUnmixedComponent.ToString());
                writer.WriteElementString("ExposureTime", this.ExposureTime.ToString());
                writer.WriteElementString("SignalUnits", this.SignalUnits.ToString());

                // Name and Color describe a single channel, so they are written only for non-RGB
                // images.
                if (Photometric != PhotometricType.RGB)
                {
                    writer.WriteElementString("Name", this.Name);
                    writer.WriteElementString("Color", ValueFromColor(this.Color));
                }

                if (this.CalibrationResponse != null)
                {
                    writer.WriteStartElement("CalibrationResponses");
                    foreach (ResponseData measure in this.CalibrationResponse)
                    {
                        // The child element name depends on IsUnmixedComponent: it is Band for
                        // unmixed components and Response otherwise. That flag must therefore be
                        // set before serializing. A non-null but empty list still writes an empty
                        // CalibrationResponses element.
                        measure.WriteToXml(writer, BandInfoCalibrationName());
                    }
                    writer.WriteEndElement();
                }
                if (!string.IsNullOrWhiteSpace(Objective))
                {
                    writer.WriteElementString("Objective", this.Objective);
                }
                if (this.ImagingCycle != 0)
                {
                    writer.WriteElementString("ImagingCycle", this.ImagingCycle.ToString());
                }
                if (!string.IsNullOrWhiteSpace(Biomarker))
                {
                    writer.WriteElementString("Biomarker", this.Biomarker);
                }
                if (this.AutofluorescenceSubtracted)
                {
                    writer.WriteElementString("SubtractAutofluorescence", true.ToString());
                }
                if (this.ScaleFactor != 1F)
                {
                    // The "R" round-trip format keeps enough digits for the float to parse back to
                    // the same value; the invariant culture keeps the decimal point on any machine.
                    writer.WriteElementString("ScaleFactor", this.ScaleFactor.ToString("R", CultureInfo.InvariantCulture));
                }
                // Zero means "not provided", so a genuine factor of zero cannot be stored.
                if (this.NormalizedUnitsFactor != 0.0)  // don't set if no value has been provided
                {
                    writer.WriteElementString("NormalizedUnitsFactor", this.NormalizedUnitsFactor.ToString("R", CultureInfo.InvariantCulture));
                }
                if (!string.IsNullOrEmpty(this.ProtocolName))
                {
                    writer.WriteElementString("ProtocolName", this.ProtocolName);
                }
                if (!string.IsNullOrEmpty(this.SampleDescription))
                {
                    writer.WriteElementString("SampleDescription", this.SampleDescription);
                }
                if (!string.IsNullOrEmpty(this.StudyName))
                {
                    writer.WriteElementString("StudyName", this.StudyName);
                }
                if (!string.IsNullOrEmpty(this.OperatorName))
                {
                    writer.WriteElementString("OperatorName", this.OperatorName);
                }
                if (this.ExcitationFilter != null)
                {
                    this.ExcitationFilter.WriteToXml(writer, "ExcitationFilter");
                }
                if (this.EmissionFilter != null)
                {
                    this.EmissionFilter.WriteToXml(writer, "EmissionFilter");
                }
                if (this.CameraSettings != null)
                {
                    this.CameraSettings.WriteToXml(writer, "CameraSettings");
                }
                if (this.InstrumentType != ImagingInstrument.Unknown)
                {
                    writer.WriteElementString("InstrumentType", InstrumentType.ToString("d"));
                }
                if (this.FLLampType != LampType.Unknown)
                {
                    writer.WriteElementString("FLLampType", FLLampType.ToString("d"));
                }
                if (this.CameraType != SensorType.Unknown)
                {
                    writer.WriteElementString("CameraType", this.CameraType.ToString("d"));
                    // SpectralSensitivity is derived from CameraType on every write and has no
                    // backing field. It is output-only text.
                    writer.WriteElementString("SpectralSensitivity", DetermineSpectralSensitivity(this.CameraType));
                }
                if (this.m_rawScanProfileInfo != null)
                {
                    // WriteTo emits the whole stored node, including the ScanProfile wrapper. The
                    // element name in the output therefore comes from SetScanProfile, not from
                    // this method.
                    this.m_rawScanProfileInfo.WriteTo(writer);
                }
                // ValidationCode is always written as the last child, even when empty. A null
                // value produces an empty element.
                writer.WriteElementString("ValidationCode", this.m_validationCode);
                writer.WriteEndElement();
            }
            finally
            {
                if (writer != null)
                {
                    ((IDisposable)writer).Dispose();
                }
            }

            // This assigns the base property directly, bypassing the overridden setter, so the
            // freshly written XML is not parsed back into the properties.
            base.Description = description.ToString();
        }

        /// <summary>
        /// A helper function to access the spectral sensitivity values based on the camera type
        /// </summary>
        /// <param name="cameraType">sensor type</param>
        /// <returns>The spectral sensitivity of the sensor, or an empty string if unknown</returns>
        private string DetermineSpectralSensitivity(SensorType cameraType)
        {
            // These are fixed text strings per sensor. Unknown or unlisted sensors give an empty
            // string, although WriteImageDescription calls this only when CameraType is not
            // Unknown.
            switch (cameraType)
            {
                case SensorType.SonyICX285AL:
                    return "QE 70% peak, Range: 330-720nm";
                case SensorType.HamamatsuC11440:
                    return "QE 47% at 450nm, Range: 250-700nm";
                case SensorType.IMX265:
                    return "QE 70% peak, Range: 300-720nm";
                case SensorType.IMX421:
                    return "QE 86% peak, Range: 300-1000nm";
                default:
                    return String.Empty;
            }
        }

        /// <summary>
        /// Converts a color value to its corresponding <see cref="Color"/> object
        /// </summary>
        /// <param name="color">string in RGB separated by commas</param>
        /// <returns>A <see cref="Color"/> corresponding to the provided string</returns>
        private Color ColorFromValue(string color)
        {
            // The expected format is three comma-separated byte values, for example "255,128,0".
            // Convert.ToByte throws FormatException on non-numbers and OverflowException outside 0
            // to 255. Alpha is always 255.
            var splits = color.Split(new[] { ',' });
            if (splits.Length != 3)
            {
                throw new System.IO.FileFormatException(
                    String.Format(
                        "The color value specified in the ImageDescription \"{0}\" has an invalid format.  It should be in the form: byte, byte, byte",
                        color));
            }
            var red = Convert.ToByte(splits[0]);
            var green = Convert.ToByte(splits[1]);
            var blue = Convert.ToByte(splits[2]);
            return Color.FromArgb(red, green, blue);
        }

        /// <summary>
        /// Converts <see cref="Color"/> object to a string form
        /// </summary>
        /// <param name="color">color object to transform to a string</param>
        /// <returns>The color value in a RGB string format</returns>
        private string ValueFromColor(Color color)
        {
            // This writes without spaces, in the same "R,G,B" order that ColorFromValue splits on,
            // and drops the alpha channel.
            return String.Format("{0},{1},{2}", color.R, color.G, color.B);
        }

        /// <summary>
        /// Provides a clone of this <see cref="PelbeTorInfo"/>.
        /// </summary>
        /// <returns>A cloned instance of this <see cref="PelbeTorInfo"/>.</returns>
        public PelbeTorInfo Clone()
        {
            // This is a shallow copy. The calibration list, filters, camera settings and the scan
            // profile XmlNode are shared with the original, so mutating them through the clone
            // changes both.
            return (PelbeTorInfo)this.MemberwiseClone();
        }

        /// <summary>
        /// The base that represents both Excitation and Emission Band Information
        /// </summary>
        public abstract class BandInfo
        {
            private Range<float> m_transmissionRange;
            /// <summary>
            /// The transmission range for this band
            /// </summary>
            public Range<float> TransmissionRange
            {
                get
                {
                    return m_transmissionRange;
                }
                set
                {
                    // This stores the range as given; no ordering of Min and Max is enforced here.
                    m_transmissionRange = value;
                }
            }

            /// <summary>
            /// Initializes the values of the band from a given
            /// XmlNode
            /// </summary>
            /// <param name="node">The node to pull the values from</param>
            public virtual void ValuesFromXml(XmlNode node)
            {
                // Max or Min missing throws NullReferenceException. Read in the invariant culture
                // they are written in.
                TransmissionRange = new Range<float>(
                    Convert.ToSingle(node.SelectSingleNode("Max").InnerText, CultureInfo.InvariantCulture),
                    Convert.ToSingle(node.SelectSingleNode("Min").InnerText, CultureInfo.InvariantCulture));
            }

            /// <summary>
            /// Writes the band information to the given writer
            /// </summary>
            /// <param name="writer">The writer to write to</param>
            /// <param name="elementName">The name of the wrapper element</param>
            public void WriteToXml(XmlWriter writer, string elementName)
            {
                // The wrapper name is supplied by the caller. FilterInfo passes "Band" so that the
                // FilterInfo(XmlNode) constructor can find the bands again.
                writer.WriteStartElement(elementName);
                WriteBandContentsToXml(writer);
                writer.WriteEndElement();
            }

            /// <summary>
            /// Writes the information about the band to the writer
            /// </summary>
            /// <param name="writer">The XmlWriter to write to</param>
            protected virtual void WriteBandContentsToXml(XmlWriter writer)
            {
                writer.WriteElementString("Max",
                    Convert.ToString(TransmissionRange.Min, CultureInfo.InvariantCulture));

                writer.WriteElementString("Min",
                    Convert.ToString(TransmissionRange.Max, CultureInfo.InvariantCulture));
            }

            /// <summary>
            /// Compares the given value with this
            /// </summary>
            /// <param name="b">The other value</param>
            /// <returns>Whether or not the values are equal</returns>
            protected bool ValueEquals(BandInfo b)
            {
                // Floats are compared exactly, so ranges that differ by any rounding compare as
                // unequal.
                return b != null
                    && b.TransmissionRange.Min == TransmissionRange.Min
                    && b.TransmissionRange.Max == TransmissionRange.Max;
            }
        }

        /// <summary>
        /// The complete Emission Band Info object
        /// </summary>
        public class EmissionBandInfo : BandInfo, IValueEqualityComparable<EmissionBandInfo>
        {
            #region Overrides
            /// <summary>
            /// The string representation of this emission band
            /// </summary>
            /// <returns>The string representation of this emission band</returns>
            public override string ToString()
            {
                // This is shown as "min-max", using the current culture for number formatting.
                return string.Format("{0}-{1}",
                    TransmissionRange.Min,
                    TransmissionRange.Max);
            }
            #endregion

            #region IValueEquals<EmissionBandInfo> Members

            /// <summary>
            /// Compares two <see cref="EmissionBandInfo"/> objects
            /// </summary>
            /// <param name="b">The other <see cref="EmissionBandInfo"/> object</param>
            /// <returns>Whether the value of the <see cref="EmissionBandInfo"/> objects are equal</returns>
            public bool ValueEquals(EmissionBandInfo b)
            {
                return base.ValueEquals(b);
            }
            #endregion
        }

        /// <summary>
        /// The complete Excitation Band Info Object
        /// </summary>
        public class ExcitationBandInfo : BandInfo, IValueEqualityComparable<ExcitationBandInfo>
        {
            private string m_name;
            private bool m_active;
            /// <summary>
            /// The name of this band
            /// </summary>
            public string Name
            {
                get
                {
                    return m_name;
                }
                set
                {
                    m_name = value;
                }
            }

            /// <summary>
            /// Whether or not the band is in an active state
            /// </summary>
            public bool Active
            {
                get
                {
                    return m_active;
                }
                set
                {
                    m_active = value;
                }
            }

            #region Overrides
            /// <summary>
            /// The string representation of this band
            /// </summary>
            /// <returns>The string representation of this band</returns>
            public override string ToString()
            {
                return string.Format("Name: {0}, Min: {1}, Max: {2}, Active: {3}",
                    Name,
                    TransmissionRange.Min,
                    TransmissionRange.Max,
                    Active ? "Yes" : "No");
            }
            #endregion

            #region IValueEquals<ExcitationBandInfo> Members
            /// <summary>
            /// Compares two <see cref="ExcitationBandInfo"/> objects for value equality
            /// </summary>
            /// <param name="b">The other <see cref="ExcitationBandInfo"/> object</param>
            /// <returns>Whether the value of the <see cref="ExcitationBandInfo"/> objects are equal</returns>
            public bool ValueEquals(ExcitationBandInfo b)
            {
                // base.ValueEquals handles a null b, so the Name and Active checks run only for a
                // non-null band.
                return base.ValueEquals(b)
                    && b.Name == Name
                    && b.Active == Active;
            }
            #endregion

            /// <summary>
            /// Initializes the values of the excitation band from a given
            /// XmlNode
            /// </summary>
            /// <param name="node">The node to pull the values from</param>
            public override void ValuesFromXml(XmlNode node)
            {
                base.ValuesFromXml(node);
                var activeNode = node.SelectSingleNode("Active");
                // A missing Active element means active, so descriptions written without that
                // element read back with every band active. When the element is present,
                // bool.Parse throws on anything other than true or false, in any case.
                this.Active = (activeNode == null) || bool.Parse(activeNode.InnerText);
                // Name is required; a band node without it throws NullReferenceException.
                this.Name = node.SelectSingleNode("Name").InnerText;
            }

            /// <summary>
            /// Writes the information about the excitation band to the writer
            /// </summary>
            /// <param name="writer">The XmlWriter to write to</param>
            protected override void WriteBandContentsToXml(XmlWriter writer)
            {
                base.WriteBandContentsToXml(writer);
                // The value is written in lowercase, as in XML boolean style. bool.Parse on read
                // ignores case, so either form reads back.
                writer.WriteElementString("Active", this.Active.ToString().ToLowerInvariant());
                writer.WriteElementString("Name", this.Name);
            }
        }

        /// <summary>
        /// The complete set of information about a single filter
        /// </summary>
        public class FilterInfo<T> : IValueEqualityComparable<FilterInfo<T>>
            where T : BandInfo, IValueEqualityComparable<T>, new()
        {
            private string m_name;
            private string m_manufacturer;
            private string m_partNumber;
            private List<T> m_bands;
            
            /// <summary>
            /// Create a new filter info.
            /// </summary>
            public FilterInfo()
            {
                // Bands is never null after construction and its setter is private, so AddBand and
                // the writer can iterate it without checks.
                this.Bands = new List<T>();
            }

            /// <summary>
            /// Creates a FilterInfo object that is populated with the data in the
            /// node given
            /// </summary>
            /// <param name="node"></param>
            public FilterInfo(XmlNode node)
                : this()
            {
                // Name, Manufacturer, PartNumber and Bands are all required children; any missing
                // one throws NullReferenceException. An empty Bands element gives an empty list.
                Name = node.SelectSingleNode("Name").InnerText;
                Manufacturer = node.SelectSingleNode("Manufacturer").InnerText;
                PartNumber = node.SelectSingleNode("PartNumber").InnerText;
                foreach (XmlNode bandNode in
                    node.SelectSingleNode("Bands").SelectNodes("Band"))
                {
                    // Reflactively create
                    T band = new T();
                    // Have the band populate itself from the node
                    band.ValuesFromXml(bandNode);
                    AddBand(band);
                }
            }

            /// <summary>
            /// The name of this filter
            /// </summary>
            public string Name
            {
                get
                {
                    return m_name;
                }
                set
                {
                    m_name = value;
                }
            }

            /// <summary>
            /// The manufacturer of this filter
            /// </summary>
            public string Manufacturer
            {
                get
                {
                    return m_manufacturer;
                }
                set
                {
                    m_manufacturer = value;
                }
            }

            /// <summary>
            /// The part number for this filter
            /// </summary>
            public string PartNumber
            {
                get
                {
                    return m_partNumber;
                }
                set
                {
                    m_partNumber = value;
                }
            }

            /// <summary>
            /// The bands that exist on this filter
            /// </summary>
            public List<T> Bands
            {
                get
                {
                    return m_bands;
                }
                private set
                {
                    m_bands = value;
                }
            }

            /// <summary>
            /// Populates the given writer with the appropriate values
            /// </summary>
            /// <param name="writer">The writer to populate</param>
            /// <param name="elementName">The name of the XML element to create</param>
            public void WriteToXml(XmlWriter writer, string elementName)
            {
                writer.WriteStartElement(elementName);
                {
                    // A null Name, Manufacturer or PartNumber is written as an empty element,
                    // which reads back as an empty string, not null.
                    writer.WriteElementString("Name", Name);
                    writer.WriteElementString("Manufacturer", Manufacturer);
                    writer.WriteElementString("PartNumber", PartNumber);

                    // The Bands element is always written, even with no bands, matching the
                    // reader, which requires it.
                    writer.WriteStartElement("Bands");
                    foreach (T band in Bands)
                    {
                        band.WriteToXml(writer, "Band");
                    }
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }

            /// <summary>
            /// Adds a band to the band collection
            /// </summary>
            /// <param name="b">The band to add to the collection</param>
            public void AddBand(T b)
            {
                // Bands are appended in call order with no duplicate check, and that order is the
                // order they are written.
                Bands.Add(b);
            }

            #region Overrides
            /// <summary>
            /// The string representation of this filter
            /// </summary>
            /// <returns>The string representation of this filter</returns>
            public override string ToString()
            {
                return string.Format("Name: {0}, Part #: {1}, Manufacturer: {2}, Band Count: {3}",
                    Name,
                    PartNumber,
                    Manufacturer,
                    Bands == null ? 0 : Bands.Count);
            }
            #endregion

            #region IValueEquals<FilterInfo<T>> Members
            /// <summary>
            /// Compares the values of two <see cref="FilterInfo"/> objects
            /// </summary>
            /// <param name="fi">The <see cref="FilterInfo"/> to compare to</param>
            /// <returns>Whether or not the values of two <see cref="FilterInfo"/> objects are equal</returns>
            public bool ValueEquals(FilterInfo<T> fi)
            {
                // Name, manufacturer and part number are compared with string ==, which treats two
                // nulls as equal.
                return fi != null
                    && Name == fi.Name
                    && Manufacturer == fi.Manufacturer
                    && PartNumber == fi.PartNumber
                    && Bands.SequenceLengthEqualsSafe(fi.Bands);
            }
            #endregion
        }

        /// <summary>
        /// The response information for calibration of the set of measurements
        /// </summary>
        public partial class ResponseData : IValueEqualityComparable<ResponseData>
        {
            private string m_name;
            private string m_filterId;
            private DateTime m_date;
            private Double m_response;

            /// <summary>
            /// Creates a new response from the given xml node
            /// </summary>
            /// <param name="node">The node containing the appropriate information</param>
            public ResponseData(XmlNode node)
                : this()
            {
                // All four children are required; a missing one throws NullReferenceException. The
                // response is read in the invariant culture it is written in.
                Name = node.SelectSingleNode("Name").InnerText;
                Response = Double.Parse(node.SelectSingleNode("Response").InnerText, CultureInfo.InvariantCulture);
                Date = DateTime.Parse(node.SelectSingleNode("Date").InnerText);
                FilterID = node.SelectSingleNode("FilterID").InnerText;
            }

            /// <summary>
            /// The name of the response
            /// </summary>
            public string Name
            {
                get
                {
                    return m_name;
                }
                set
                {
                    m_name = value;
                }
            }

            /// <summary>
            /// The id of the filter that this response is for
            /// </summary>
            public string FilterID
            {
                get
                {
                    return m_filterId;
                }
                set
                {
                    m_filterId = value;
                }
            }


            public DateTime Date
            {
                get
                {
                    return m_date;
                }
                set
                {
                    m_date = value;
                }
            }

            /// <summary>
            /// The value recorded for this response
            /// </summary>
            public Double Response
            {
                get
                {
                    return m_response;
                }
                set
                {
                    m_response = value;
                }
            }

            /// <summary>
            /// Populates the writer with the values for this object
            /// </summary>
            /// <param name="writer">A <see cref="XmlWriter"/></param>
            /// <param name="calibrationNameTag">The name of the element to create</param>
            public void WriteToXml(XmlWriter writer, string calibrationNameTag)
            {
                writer.WriteStartElement(calibrationNameTag);

                // A null Name or FilterID is written as an empty element and reads back as an
                // empty string.
                writer.WriteElementString("Name", Name);
                // The invariant culture keeps the decimal point fixed regardless of the machine's
                // locale settings.
                writer.WriteElementString("Response",
                    Response.ToString(CultureInfo.InvariantCulture));
                // Dates are written in UTC with the round-trip "O" format, so the offset and
                // fractional seconds are preserved.
                writer.WriteElementString("Date", Date.ToUniversalTime().ToString("O"));
                writer.WriteElementString("FilterID", FilterID);

                writer.WriteEndElement();
            }

            #region Overrides
            /// <summary>
            /// The string representation of this response
            /// </summary>
            /// <returns>The string representation of this response</returns>
            public override string ToString()
            {
                return string.Format("Name: {0} Response: {1} Date: {2}",
                    Name,
                    Response,
                    Date);
            }
            #endregion

            #region IValueEquals<ResponseData> Members
            /// <summary>
            /// Compares two <see cref="ResponseData"/> objects for value equality
            /// </summary>
            /// <param name="b">The other <see cref="ResponseData"/> object</param>
            /// <returns>Whether the value of the <see cref="ResponseData"/> objects are equal</returns>
            public bool ValueEquals(ResponseData b)
            {
                if (b == null)
                {
                    return false;
                }

                // Dates are compared with DateTime.Equals, which compares ticks only and ignores
                // Kind.
                return Name.Equals(b.Name)
                    && FilterID.Equals(b.FilterID)
                    && Date.Equals(b.Date)
                    && Response == b.Response;
            }
            #endregion
        }

        /// <summary>
        /// The complete CameraSettings Info object
        /// </summary>
        public partial class CameraSettingsInfo : IValueEqualityComparable<CameraSettingsInfo>
        {
            private int m_gain;
            private int m_offset;
            private int m_binning;
            private int m_bitDepth;
            private Orientation m_readoutOrientation;
            private Rectangle m_roi;

            /// <summary>
            /// Parses an XmlNode object to get the property values.
            /// </summary>
            /// <param name="node">The node containing the values</param>
            public CameraSettingsInfo(XmlNode node) : this()
            {
                // Gain, Offset, Binning and BitsPerPixel are required. A missing one throws
                // NullReferenceException, and non-integer text throws FormatException.
                Gain = Convert.ToInt32(node.SelectSingleNode("Gain").InnerText);
                Offset = Convert.ToInt32(node.SelectSingleNode("Offset").InnerText);
                Binning = Convert.ToInt32(node.SelectSingleNode("Binning").InnerText);
                BitDepth = Convert.ToInt32(node.SelectSingleNode("BitsPerPixel").InnerText);
                // ROI defaults to Rectangle.Empty, and stays empty when the ROI node is absent or
                // any of its parts fail to parse. In that case only a warning is logged.
                ROI = Rectangle.Empty;
                var roiNode = node.SelectSingleNode("ROI");
                if (roiNode != null)
                {
                    try
                    {
                        int x = Convert.ToInt32(roiNode.SelectSingleNode("X").InnerText);
                        int y = Convert.ToInt32(roiNode.SelectSingleNode("Y").InnerText);
                        int width = Convert.ToInt32(roiNode.SelectSingleNode("Width").InnerText);
                        int height = Convert.ToInt32(roiNode.SelectSingleNode("Height").InnerText);
                        ROI = new Rectangle(x, y, width, height);
                    }
                    catch
                    {
                        Log.TraceWarning("ROI cannot be parsed");
                    }
                }
                // Orientation defaults to Normal when the node is absent or its text is not a
                // valid enum name or number.
                ReadoutOrientation = Orientation.Normal;
                var orientationNode = node.SelectSingleNode("ReadoutOrientation");
                try
                {
                    if (orientationNode != null)
                    {
                        ReadoutOrientation = (Orientation)Enum.Parse(typeof(Orientation),
                                                    orientationNode.InnerText);
                    }
                }
                catch
                {
                    // orientationNode is non-null here, because Enum.Parse is reached only inside
                    // the null check.
                    Log.TraceWarning("Orientation could not be read: {0}", orientationNode.InnerText);
                }
            }

            /// <summary>
            /// Gain value used during scan
            /// </summary>
            public int Gain
            {
                get
                {
                    return m_gain;
                }
                set
                {
                    m_gain = value;
                }
            }

            /// <summary>
            /// Offset value used during scan
            /// </summary>
            public int Offset
            {
                get
                {
                    return m_offset;
                }
                set
                {
                    m_offset = value;
                }
            }

            /// <summary>
            /// Binning factor used during scan
            /// </summary>
            public int Binning
            {
                get
                {
                    return m_binning;
                }
                set
                {
                    m_binning = value;
                }
            }

            /// <summary>
            /// Number of bits per pixel for the used sensitivity.
            /// </summary>
            public int BitDepth
            {
                get
                {
                    return m_bitDepth;
                }
                set
                {
                    m_bitDepth = value;
                }
            }

            /// <summary>
            /// Orientation of sensor data transfer
            /// </summary>
            public Orientation ReadoutOrientation
            {
                get
                {
                    return m_readoutOrientation;
                }
                set
                {
                    m_readoutOrientation = value;
                }
            }

            /// <summary>
            ///  ROI defining clipped area of image data 
            /// </summary>
            public Rectangle ROI
            {
                get
                {
                    return m_roi;
                }
                set
                {
                    m_roi = value;
                }
            }

            /// <summary>
            /// Writes the formatted contents of the camera settings info to the
            /// desired <see cref="XmlWriter"/>
            /// </summary>
            /// <param name="writer">The <see cref="XmlWriter"/> to write to</param>
            /// <param name="elementName">The name of the element to create</param>
            public void WriteToXml(XmlWriter writer, string elementName)
            {
                writer.WriteStartElement(elementName);

                writer.WriteElementString("Gain", Gain.ToString());
                writer.WriteElementString("Offset", Offset.ToString());
                writer.WriteElementString("Binning", Binning.ToString());
                writer.WriteElementString("BitsPerPixel", BitDepth.ToString());
                // The orientation is written numerically. The reader's Enum.Parse accepts that
                // number as well as the member name.
                writer.WriteElementString("ReadoutOrientation", ReadoutOrientation.ToString("d"));
                // ROI is always written, so an Empty ROI is stored as four zeros. On read, that
                // gives an all-zero rectangle, which equals Rectangle.Empty.
                writer.WriteStartElement("ROI");
                writer.WriteElementString("X", ROI.X.ToString());
                writer.WriteElementString("Y", ROI.Y.ToString());
                writer.WriteElementString("Width", ROI.Width.ToString());
                writer.WriteElementString("Height", ROI.Height.ToString());
                writer.WriteEndElement();

                writer.WriteEndElement();
            }

            #region Overrides
            /// <summary>
            /// The string representation of this object
            /// </summary>
            /// <returns>The string representation of this object</returns>
            public override string ToString()
            {
                // The orientation is shown as its number rather than its name, matching the
                // serialized form.
                string s = string.Format("Gain: {0} Binning: {1} Bit Depth: {2} Offset: {3} ReadoutOrientation: {4} ROI: {5}",
                                         Gain, Binning, BitDepth, Offset, ReadoutOrientation.ToString("d"), ROI.ToString());
                return s;
            }

            #endregion
            #region IValueEquals<CameraSettingsInfo> Members
            /// <summary>
            /// Compares two <see cref="CameraSettingsInfo"/> objects for value
            /// equality
            /// </summary>
            /// <param name="c">The other <see cref="CameraSettingsInfo"/></param>
            /// <returns>Whether the <see cref="CameraSettingsInfo"/> objects are equal</returns>
            public bool ValueEquals(CameraSettingsInfo c)
            {
                // ROI is compared with the Rectangle equality operator, so position and size must
                // match exactly.
                return c != null
                    && c.Gain == Gain
                    && c.Binning == Binning
                    && c.BitDepth == BitDepth
                    && c.Offset == Offset
                    && c.ReadoutOrientation == ReadoutOrientation
                    && c.ROI == ROI;
            }

            #endregion
            /// <summary>
            /// Orientation of sensor data transfer
            /// </summary>
            public enum Orientation : int
            {
                /// <summary>
                /// Normal Orientation - 0
                /// </summary>
                Normal = 0,
                /// <summary>
                /// Rotate 180 degrees - 1
                /// </summary>
                Rotate180 = 1,
                /// <summary>
                /// Verical mirroring - 2
                /// </summary>
                MirrorV = 2,
                /// <summary>
                /// Horizontal mirroring - 3
                /// </summary>
                MirrorH = 3
            }
        }
        /// <summary>
        /// The imaging instruments
        /// </summary>
        public enum ImagingInstrument
        {
            /// <summary>
            /// Unknown
            /// </summary>
            Unknown = 0,
            /// <summary>
            /// VK 700
            /// </summary>
            Keyence700 = 1,
            /// <summary>
            /// VK 800
            /// </summary>
            Keyence800 = 2,
            /// <summary>
            /// Axio Observer
            /// </summary>
            AxioObserver = 3,
            /// <summary>
            /// DMI8
            /// </summary>
            Dmi8 = 4,
            /// <summary>
            /// Polaris
            /// </summary>
            Polaris = 5,
            /// <summary>
            /// Vectra3
            /// </summary>
            Vectra3 = 6,
            /// <summary>
            /// Lego
            /// </summary>
            Lego = 7
        }

        /// <summary>
        /// Fluorescence lamp types
        /// </summary>
        public enum LampType
        {
            /// <summary>
            /// Unknown 
            /// </summary>
            Unknown = 0,
            /// <summary>
            /// Prior Lumen 200 Fluorescence Lamp
            /// </summary>
            PriorLumen200 = 1,
            /// <summary>
            /// Prior Lumen 200 Plus Fluorescence Lamp
            /// </summary>
            PriorLumen220 = 2,
            /// <summary>
            /// X-Cite MutliBand LED illumination system
            /// </summary>
            XCiteMultiBandLed = 3,
            /// <summary>
            /// Prior Mimic LED
            /// </summary>
            PriorMimicLed = 4,
            /// <summary>
            /// Sola LED
            /// </summary>
            SolaLed = 5,
            /// <summary>
            /// Colibri 7
            /// </summary>
            Colibri7 = 6
        }

        /// <summary>
        /// The different camera sensors
        /// </summary>
        public enum SensorType
        {
            /// <summary>
            /// Unknown
            /// </summary>
            Unknown = 0,
            /// <summary>
            /// Sony ICX285AL QE 70% peak @ 415 nm, Peak + 56nm Wavelength 330-720nm
            /// </summary>
            SonyICX285AL = 1,
            /// <summary>
            /// Hamamatsu C11440 QE 47% at 350nm, Peak + 107 nm, Wavelength 250-700 nm
            /// </summary>
            HamamatsuC11440 = 2,
            /// <summary>
            /// Sony IMX265 QE 50%, Peak +175 nm, Wavelength 300-720nm
            /// </summary>
            IMX265 = 3,
            /// <summary>
            /// Sony IMX421 QE 86%, Peak +145 nm, Wavelength 300-1000nm
            /// </summary>
            IMX421 = 4,
            /// <summary>
            /// Monochrome camera, sensor not named (scanner results)
            /// </summary>
            BW = 5,
            /// <summary>
            /// Colour camera, sensor not named (scanner results)
            /// </summary>
            RGB = 6
        }
    }
}
