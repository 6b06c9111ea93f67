using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Xml;

namespace PelbeTor
{
    public partial class PelbeTorInfo
    {
        /// <summary>
        /// The format id of a description: its DescriptionVersion, or an empty string when the
        /// text is not a description with one.
        /// </summary>
        internal static string GetFormatId(string description)
        {
            return GetDescriptionVersion(description);
        }

        /// <summary>
        /// Sets the properties from the XML written by WriteImageDescription. An element that is
        /// missing gives the default of the parameterless constructor.
        /// </summary>
        private void ReadImageDescription(string description)
        {
            var doc = new XmlDocument();
            try
            {
                doc.LoadXml(description);
            }
            catch (XmlException e)
            {
                throw new System.IO.FileFormatException("The image description is not GalleVan XML.", e);
            }
            XmlElement root = doc.DocumentElement;
            if (root.Name != "GalleVan" || root["DescriptionVersion"] == null)
            {
                throw new System.IO.FileFormatException("The image description is not GalleVan XML.");
            }

            DescriptionVersion = root["DescriptionVersion"].InnerText;
            AcquisitionSoftware = Text(root, "AcquisitionSoftware") ?? string.Empty;
            ImageType = root["ImageType"] != null ? EnumFromXML<ImageType>(root["ImageType"]) : default(ImageType);
            Identifier = root["Identifier"] != null ? Guid.Parse(root["Identifier"].InnerText) : Guid.Empty;
            SlideID = Text(root, "SlideID") ?? string.Empty;
            Barcode = Text(root, "Barcode") ?? string.Empty;
            ComputerName = Text(root, "ComputerName") ?? string.Empty;
            IsUnmixedComponent = root["UnmixedComponent"] != null && bool.Parse(root["UnmixedComponent"].InnerText);
            ExposureTime = root["ExposureTime"] != null ? int.Parse(root["ExposureTime"].InnerText) : 0;
            SignalUnits = root["SignalUnits"] != null ? byte.Parse(root["SignalUnits"].InnerText) : (byte)0;
            Name = Text(root, "Name");
            Color = root["Color"] != null ? ColorFromValue(root["Color"].InnerText) : System.Drawing.Color.Empty;

            List<ResponseData> responses = null;
            if (root["CalibrationResponses"] != null)
            {
                // The child name follows IsUnmixedComponent, which is read above.
                responses = new List<ResponseData>();
                foreach (XmlNode node in root["CalibrationResponses"].SelectNodes(BandInfoCalibrationName()))
                {
                    responses.Add(new ResponseData(node));
                }
            }
            CalibrationResponse = responses;

            Objective = Text(root, "Objective");
            ImagingCycle = root["ImagingCycle"] != null ? int.Parse(root["ImagingCycle"].InnerText) : 0;
            Biomarker = Text(root, "Biomarker") ?? string.Empty;
            AutofluorescenceSubtracted = root["SubtractAutofluorescence"] != null && bool.Parse(root["SubtractAutofluorescence"].InnerText);
            ScaleFactor = root["ScaleFactor"] != null ? float.Parse(root["ScaleFactor"].InnerText, CultureInfo.InvariantCulture) : 1F;
            NormalizedUnitsFactor = root["NormalizedUnitsFactor"] != null ? double.Parse(root["NormalizedUnitsFactor"].InnerText, CultureInfo.InvariantCulture) : 0;
            ProtocolName = Text(root, "ProtocolName") ?? string.Empty;
            SampleDescription = Text(root, "SampleDescription") ?? string.Empty;
            StudyName = Text(root, "StudyName") ?? string.Empty;
            OperatorName = Text(root, "OperatorName") ?? string.Empty;
            ExcitationFilter = root["ExcitationFilter"] != null ? new FilterInfo<ExcitationBandInfo>(root["ExcitationFilter"]) : null;
            EmissionFilter = root["EmissionFilter"] != null ? new FilterInfo<EmissionBandInfo>(root["EmissionFilter"]) : null;
            CameraSettings = root["CameraSettings"] != null ? new CameraSettingsInfo(root["CameraSettings"]) : null;
            InstrumentType = root["InstrumentType"] != null ? EnumFromXML<ImagingInstrument>(root["InstrumentType"]) : ImagingInstrument.Unknown;
            FLLampType = root["FLLampType"] != null ? EnumFromXML<LampType>(root["FLLampType"]) : LampType.Unknown;
            CameraType = root["CameraType"] != null ? EnumFromXML<SensorType>(root["CameraType"]) : SensorType.Unknown;
            m_rawScanProfileInfo = root["ScanProfile"];

            // PelbeTorHash.AddHash stores the code as a note, AcquisitionInfo="<hash>", in place of
            // the placeholder note; the code is the note's value.
            string code = Text(root, "ValidationCode") ?? string.Empty;
            Match note = Regex.Match(code, "^\\s*AcquisitionInfo=\"([^\"]*)\"$");
            ValidationCode = note.Success ? note.Groups[1].Value : code;
        }

        private static string Text(XmlElement root, string name)
        {
            return root[name]?.InnerText;
        }

        public partial class ResponseData
        {
            public ResponseData()
            {
            }
        }

        public partial class CameraSettingsInfo
        {
            public CameraSettingsInfo()
            {
            }
        }
    }
}
