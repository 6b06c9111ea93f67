/*
 * Runs a focal-plane analysis of three Z-series image stacks through an Acapella script and writes
 * the results as text reports. AnalyzeFocalPlane pushes an ImageStacks and a Parameters into a
 * container, runs the script at ScriptFileName, and copies the script outputs into a Result.
 * Result keeps the surface and bead data as XML strings, which are parsed on demand into
 * SurfaceData (built from Tilt and Eigenvalue) and into Bead lists. Report then writes
 * FocalPlane.txt and BeadAnalysis.txt from that Result. The only shared state is the static script
 * path, which is resolved lazily and can be replaced through ResetScriptPath.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using Acapella;
using FenteRia;
using Mango.Serialization;

namespace Scanner.Data
{
    /// <summary>
    /// Provides analysis of the focal plane calculated from a Z-series of TDI images.
    /// </summary>
    public static class FocalPlaneAnalyzer
    {
        /// <summary>
        /// A container for all of the image stacks.
        /// </summary>
        public class ImageStacks
        {
            /// <summary>
            /// The three lists start as null and are handed unchanged to
            /// BeadAnalysisHelper.PushImages by AnalyzeFocalPlane, so callers set all three before
            /// analysis.
            /// </summary>
            private List<ushort[,]> zStack        = null;
            private List<ushort[,]> zStackOffsetX = null;
            private List<ushort[,]> zStackOffsetY = null;

            /// <summary>
            /// Images taken at the middle of the slide.
            /// </summary>
            public List<ushort[,]> ZStack
            {
                get { return zStack; }
                set { zStack = value; }
            }

            /// <summary>
            /// Images taken top examine the X-axis shift
            /// between adjacent images.
            /// </summary>
            public List<ushort[,]> ZStackOffsetX
            {
                get { return zStackOffsetX; }
                set { zStackOffsetX = value; }
            }

            /// <summary>
            /// Images taken top examine the Y-axis shift
            /// between adjacent images.
            /// </summary>
            public List<ushort[,]> ZStackOffsetY
            {
                get { return zStackOffsetY; }
                set { zStackOffsetY = value; }
            }
        }

        /// <summary>
        /// The parameters required by the Acapella script.
        /// </summary>
        public class Parameters : IMangoSerializable
        {
            /// <summary>
            /// Defaults of zero are serialized as they are. Only NominalMagnification is also
            /// checked, and that check happens when ZStepMicrons is read.
            /// </summary>
            private double xStepMicrons     = 0.0;
            private double yStepMicrons     = 0.0;
            private double nominalMagnification = 0.0;

            public double XStepMicrons
            {
                get { return xStepMicrons; }
                set { xStepMicrons = value; }
            }

            /// <summary>
            /// The Y step - this value will be the same whether the
            /// TDI or the area array camera is used.
            /// </summary>
            public double YStepMicrons
            {
                get { return yStepMicrons; }
                set { yStepMicrons = value; }
            }

            public double NominalMagnification
            {
                get { return nominalMagnification; }
                set { nominalMagnification = value; }
            }

            /// <summary>
            /// Derived only from NominalMagnification and never serialized. The magnification is
            /// rounded to the nearest integer first, so 9.6 maps to 10 and gives 1.0. Math.Round
            /// rounds a midpoint to the even number, so 4.5 gives 4 and returns 4.0. Any value that
            /// does not round to 4, 10 or 20, including the default 0.0, throws ArgumentException.
            /// </summary>
            public double ZStepMicrons
            {
                get
                {
                    switch ((int)Math.Round(NominalMagnification))
                    {
                        case 4:
                            return 4.0;
                        case 10:
                            return 1.0;
                        case 20:
                            return 0.5;
                        default:
                            throw new ArgumentException(
                                "Unexpected nominal magnification");
                    }
                }
            }

            /// <summary>
            /// Writes a version tag of 1 first and then each value under its own key, which
            /// Deserialize reads back by the same keys.
            /// </summary>
            public void Serialize(Serializer ser)
            {
                ser.Serialize(1, "Version");
                ser.Serialize(NominalMagnification, "NominalMagnification");
                ser.Serialize(XStepMicrons, "XStepMicrons");
                ser.Serialize(YStepMicrons, "YStepMicrons");
            }

            /// <summary>
            /// Only version 1 is understood. Any other version throws before any property is
            /// assigned, so a failed read leaves the object unchanged.
            /// </summary>
            public void Deserialize(Serializer ser)
            {
                int version = ser.Deserialize<int>("Version");
                if (version == 1)
                {
                    NominalMagnification = ser.Deserialize<double>("NominalMagnification");
                    XStepMicrons = ser.Deserialize<double>("XStepMicrons");
                    YStepMicrons = ser.Deserialize<double>("YStepMicrons");
                }
                else
                    throw SerializerUtilities.MakeBadVersionException(this, version, "Bad version");
            }
        }

        /// <summary>
        /// Pairs the inputs of one analysis with its outcome. Both fields are public and start as
        /// null.
        /// </summary>
        public class TestDescription
        {
            public Parameters Parameters = null;
            public Result Result = null;
        }

        /// <summary>
        /// The results returned from the Acapella script.
        /// </summary>
        public class Result : IMangoSerializable
        {
            /// <summary>
            /// The surface and bead data stay as raw XML strings here. The SurfaceData and BeadData
            /// properties parse them again on every read.
            /// </summary>
            private string       surfaceDataXml     = null;

            private double       spotSize           = 0.0;
            private double       sigmaSpotSize      = 0.0;
            private double       averagePlane       = 0.0;

            private string       beadData           = null;

            /// <summary>
            /// SizeD is a value here, so a Result built by the default constructor holds the
            /// default SizeD for both shifts.
            /// </summary>
            private SizeD        xStepImageShift;
            private SizeD        yStepImageShift;


            /// <summary>
            /// Provides the raw surface data from the Z-series images.
            /// </summary>
            public string SurfaceDataXml
            {
                get { return surfaceDataXml; }
                set { surfaceDataXml = value; }
            }

            /// <summary>
            /// Provides the measurement of average spot size.
            /// </summary>
            public double SpotSize
            {
                get { return spotSize; }
                set { spotSize = value; }
            }

            /// <summary>
            /// Provides the sigma associated with measurement of
            /// average spot size.
            /// </summary>
            public double SigmaSpotSize
            {
                get { return sigmaSpotSize; }
                set { sigmaSpotSize = value; }
            }

            /// <summary>
            /// Provides the overall value of the average plane from the
            /// large set of all the spot sizes.
            /// </summary>
            public double AveragePlane
            {
                get { return averagePlane; }
                set { averagePlane = value; }
            }

            /// <summary>
            /// Provides the measured (X, Y, Z, spot size) of each bead. 
            /// </summary>
            public string BeadTableXml
            {
                get { return beadData; }
                set { beadData = value; }
            }

            /// <summary>
            /// Provides the shift in pixels of successive images
            /// along the scanning axis.
            /// </summary>
            public SizeD XStepImageShift
            {
                get { return xStepImageShift; }
                set { xStepImageShift = value; }
            }

            /// <summary>
            /// Provides the shift in pixels of successive images
            /// along the cross scanning axis.
            /// </summary>
            public SizeD YStepImageShift
            {
                get { return yStepImageShift; }
                set { yStepImageShift = value; }
            }

            /// <summary>
            /// A convenient way to get the Surface Data as needed.
            /// </summary>
            public SurfaceData SurfaceData
            {
                // Parses the XML each time it is read and throws if SurfaceDataXml is null or is
                // not a SurfaceData document. Callers that need several fields should read it once
                // into a local.
                get { return SurfaceData.FromXmlString(SurfaceDataXml); }
            }

            /// <summary>
            /// A convenient way to get the bead data as needed.
            /// </summary>
            public List<Bead> BeadData
            {
                // Parses BeadTableXml on every access, so each read returns a new list.
                get { return Bead.FromXmlString(BeadTableXml); }
            }

            /// <summary>
            /// Serializes the XML strings as they are, so null strings from a failed analysis are
            /// written too. Serialize and Deserialize must keep the same keys under version 1.
            /// </summary>
            public void Serialize(Serializer ser)
            {
                ser.Serialize(1, "Version");
                ser.Serialize(SurfaceDataXml, "SurfaceDataXml");
                ser.Serialize(BeadTableXml, "BeadTableXml");
                ser.Serialize(SpotSize, "SpotSize");
                ser.Serialize(SigmaSpotSize, "SigmaSpotSize");
                ser.Serialize(AveragePlane, "AveragePlane");
                ser.Serialize(XStepImageShift, "XStepImageShift");
                ser.Serialize(YStepImageShift, "YStepImageShift");
            }

            /// <summary>
            /// The SizeD shifts are read back through the serializer's generic path, just as they
            /// were written.
            /// </summary>
            public void Deserialize(Serializer ser)
            {
                int version = ser.Deserialize<int>("Version");
                if (version == 1)
                {
                    SurfaceDataXml = ser.Deserialize<string>("SurfaceDataXml");
                    BeadTableXml = ser.Deserialize<string>("BeadTableXml");
                    SpotSize = ser.Deserialize<double>("SpotSize");
                    SigmaSpotSize = ser.Deserialize<double>("SigmaSpotSize");
                    AveragePlane = ser.Deserialize<double>("AveragePlane");
                    XStepImageShift = ser.Deserialize<SizeD>("XStepImageShift");
                    YStepImageShift = ser.Deserialize<SizeD>("YStepImageShift");
                }
                else
                    throw SerializerUtilities.MakeBadVersionException(this, version, "Bad version");
            }
        }

        /// <summary>
        /// Null until first use. The ScriptFileName getter fills it in, and ResetScriptPath can
        /// overwrite it.
        /// </summary>
        private static string scriptFileName = null;

        /// <summary>
        /// Built lazily from AcapellaScriptRunner.ScriptFolder. Passing null or an empty string to
        /// ResetScriptPath makes the next read fall back to this default path.
        /// </summary>
        private static string ScriptFileName
        {
            get
            {
                if (string.IsNullOrEmpty(scriptFileName))
                    scriptFileName = Path.Combine(AcapellaScriptRunner.ScriptFolder,
                        "FocalPlaneAnalysis.asc");
                return scriptFileName;
            }
        }

        /// <summary>
        /// Replaces the script path for every later AnalyzeFocalPlane call in the process, because
        /// the field is static.
        /// </summary>
        internal static void ResetScriptPath(string newPath)
        {
            scriptFileName = newPath;
        }

        /// <summary>
        /// Extension method on the engine. It fills a container, runs the script, and maps the
        /// named outputs into a Result. A script failure is logged and turns into an empty Result
        /// rather than an exception. Report rejects that empty Result because its XML strings are
        /// null.
        /// </summary>
        public static Result AnalyzeFocalPlane(
            this AcapellaEngine engine,
            ImageStacks stacks, 
            Parameters args,
            string outputDir = null)
        {
            // The container holds every input and output of one run and is disposed when the
            // method returns, so all outputs are copied into the Result inside this block.
            using (var container = new AcapellaContainer())
            {
                // The stacks are pushed under different script names: the centre series, the
                // X-shift series and the Y-shift series.
                BeadAnalysisHelper.PushImages(engine, container, stacks.ZStack, AcapellaName.InSeriesC);
                BeadAnalysisHelper.PushImages(engine, container, stacks.ZStackOffsetX, AcapellaName.InSeriesXShift);
                BeadAnalysisHelper.PushImages(engine, container, stacks.ZStackOffsetY, AcapellaName.InSeriesYShift);
                // Each step size is passed as a two-element vector along its own axis. For
                // example, XStepMicrons 10 becomes {10, 0} and YStepMicrons 5 becomes {0, 5}.
                container.SetArray(new double[] { args.XStepMicrons, 0.0 }, 
                    AcapellaName.XStepSize);
                container.SetArray(new double[] { 0, args.YStepMicrons }, 
                    AcapellaName.YStepSize);
                container.SetScalar(args.NominalMagnification, 
                    AcapellaName.NominalMagnification);

                // The debug output directory is set only when a non-blank path is given. Otherwise
                // the script gets no value under that name.
                if (!string.IsNullOrWhiteSpace(outputDir))
                    container.SetScalar(outputDir, AcapellaName.DebugOutputDir);

                // The script is parsed from file on every call, and the parse and the run share
                // this one try.
                try
                {
                    using (var script = new AcapellaScript())
                    {
                        engine.ParseScript(script, ScriptFileName);
                        engine.RunScript(script, container);
                    }
                }
                catch (AcapellaException ex)
                {
                    // Only AcapellaException is caught here. Any other exception from parsing or
                    // running passes through to the caller.
                    Log.TraceError(
                        "Error analyzing the focal plane data from the " +
                        "Z Series, the\n" +
                        "raw data returned must not represent our slide.", ex,
                        ex.Message);

                    // A default Result has null XML strings and zero numbers, which tells the
                    // caller that the analysis produced nothing.
                    return new Result();
                }

                // Each output is read by name from the container. The X and Y pixel components of
                // each step shift are paired into a SizeD, with the X component as width and the Y
                // component as height.
                return new Result()
                {
                    SurfaceDataXml      =
                        container.GetString(AcapellaName.OutSurfaceData),
                    SpotSize            =
                        container.GetDouble(AcapellaName.OutAvgSpotSize),
                    SigmaSpotSize       =
                        container.GetDouble(AcapellaName.OutSigmaSpotSize),
                    AveragePlane        =
                        container.GetDouble(AcapellaName.OutAveragePlane),
                    BeadTableXml        =
                        container.GetString(AcapellaName.OutBeadTable),
                    XStepImageShift     = new SizeD(
                        container.GetDouble(AcapellaName.OutXStepPixelsX),
                        container.GetDouble(AcapellaName.OutXStepPixelsY)),
                    YStepImageShift     = new SizeD(
                        container.GetDouble(AcapellaName.OutYStepPixelsX),
                        container.GetDouble(AcapellaName.OutYStepPixelsY))
                };
            }
        }

        /// <summary>
        /// Checks the result up front and then writes the two reports in order. Both files go into
        /// outputDir and overwrite any existing file of the same name.
        /// </summary>
        public static void Report(
            Parameters args,
            Result result, 
            string outputDir, string objectiveName)
        {
            // A null result, or a result whose surface or bead XML is blank, throws
            // ArgumentNullException before any file is created. This includes the empty Result
            // that AnalyzeFocalPlane returns on script failure.
            if (result == null || string.IsNullOrWhiteSpace(result.SurfaceDataXml) ||
                string.IsNullOrWhiteSpace(result.BeadTableXml))
            {
                throw new ArgumentNullException();
            }

            // The focal-plane report is written first. If parsing the surface XML throws,
            // BeadAnalysis.txt is not written.
            ReportFocalPlaneResults(args, result, outputDir, objectiveName);
            ReportBeadData(result, outputDir, objectiveName);
        }

        /// <summary>
        /// Writes the image shift, the two tilts, the two eigenvalues and the spot size as readable
        /// lines. It reads positions 0 and 1 of the eigenvalue array, which
        /// SurfaceData.FromXmlString always fills.
        /// </summary>
        private static void ReportFocalPlaneResults(
            Parameters args, Result result, string outputDir, string objectiveName)
        {
            // Parsed once here and reused for every line below.
            var s = result.SurfaceData;
            using (var writer = new StreamWriter(
                Path.Combine(outputDir, "FocalPlane.txt")))
            {
                writer.WriteLine("Analysis of the Focal Plane of the " + objectiveName + 
                    " Objective");
                writer.WriteLine();
                // The shift length is scaled by r and divided by the X step. For example, a shift
                // distance of 2 pixels with XStepMicrons 10 gives l = 10 and f = 1.
                double r = 5.0;
                SizeD t = result.XStepImageShift;
                double l = r * t.Distance;
                double z = args.XStepMicrons;
                // An XStepMicrons of zero gives infinity, or NaN if l is also zero, rather than an
                // exception, because this is double arithmetic.
                double f = l / z;
                t = result.XStepImageShift;
                double residue = t.Height;
                t = result.XStepImageShift;
                // The angle of the shift from the horizontal comes from its height over its width.
                // A shift of (100, 1) gives about 0.01 radians, reported as roughly 10
                // milliradians. A zero width gives a division result of infinity, so Atan returns
                // plus or minus π/2.
                double theta = Math.Atan(residue / t.Width);
                writer.WriteLine("Pixels shifted between images along the scanning axis: {0}", f);
                writer.WriteLine("Residue image shift from horizontal: {0} milliradians", 1000.0 * theta);
                writer.WriteLine();
                // Each tilt is reported as its tangent, its sigma and the matching angle in
                // degrees. For example, a tangent of 0.01 gives about 0.573 degrees.
                var xTilt = s.XTilt;
                writer.WriteLine(string.Format("Tilt around X Axis: {0}, sigma = {1}, angle={2}",
                    xTilt.Tan, xTilt.Sigma, Math.Atan(xTilt.Tan) * 180.0 / Math.PI));

                var yTilt = s.YTilt;
                writer.WriteLine(string.Format("Tilt around Y Axis: {0}, sigma = {1}, angle={2}",
                    yTilt.Tan, yTilt.Sigma, Math.Atan(yTilt.Tan) * 180.0 / Math.PI));

                writer.WriteLine();
                writer.WriteLine("Eigenvalues");

                // The two eigenvalues are written in the order they appear in the surface XML.
                var e = s.Eigenvalues[0];
                writer.WriteLine(string.Format("Eigenvalue = {0}, sigma = {1}, Direction = {2}",
                    e.Value, e.Sigma, e.Direction));
                e = s.Eigenvalues[1];
                writer.WriteLine(string.Format("Eigenvalue = {0}, sigma = {1}, Direction = {2}",
                    e.Value, e.Sigma, e.Direction));

                writer.WriteLine();
                writer.WriteLine(string.Format(
                    "Default Spot Size = {0} microns, sigma = {1}",
                    result.SpotSize, result.SigmaSpotSize));
            }
        }

        /// <summary>
        /// Writes one comma-separated line per bead under a header line. An empty bead table gives
        /// a file with only the header.
        /// </summary>
        private static void ReportBeadData(Result result,
            string outputDir, string objectiveName)
        {
            // Parsing happens before the file is opened, so malformed bead XML throws without
            // creating BeadAnalysis.txt.
            var beadData = result.BeadData;
            using (var writer = new StreamWriter(
                Path.Combine(outputDir, "BeadAnalysis.txt")))
            {
                writer.WriteLine("X, Y, Z, SpotSize");
                // The numbers are formatted with the current culture, unlike the XML parsing,
                // which uses the invariant culture.
                foreach (var bead in beadData)
                {
                    writer.WriteLine(string.Format("{0}, {1}, {2}, {3}",
                        bead.Location.X, bead.Location.Y, bead.Location.Z, bead.Size));
                }
            }
        }

        /// <summary>
        /// A bead is a 3-D location and a size read from one element of the bead table.
        /// </summary>
        public class Bead
        {
            public PointD_3D Location;
            public double Size;

            /// <summary>
            /// The root element must be named BeadTable, and each child node becomes one Bead, in
            /// document order. The Cast to XmlElement throws if a child node is not an element.
            /// </summary>
            public static List<Bead> FromXmlString(string xml)
            {
                var doc = new XmlDocument();
                doc.LoadXml(xml);
                var xel = doc.DocumentElement;
                // The name check is exact and case-sensitive.
                if (!xel.Name.Equals("BeadTable"))
                    throw new InvalidDataException(
                        $"Expected BeadTable element, but found {xel.Name}");

                return xel.ChildNodes.Cast<XmlElement>().
                    Select(elem => Bead.FromXml(elem)).ToList();
            }

            public static Bead FromXml(XmlElement elem)
            {
                // X, Y and Z are child elements of the bead element. A missing element makes this
                // throw, and the numbers are parsed with the invariant culture.
                var location = new PointD_3D(
                    double.Parse(((XmlElement)elem.SelectSingleNode("X")).InnerText, CultureInfo.InvariantCulture),
                    double.Parse(((XmlElement)elem.SelectSingleNode("Y")).InnerText, CultureInfo.InvariantCulture),
                    double.Parse(((XmlElement)elem.SelectSingleNode("Z")).InnerText, CultureInfo.InvariantCulture));

                // A missing Size element makes this throw, just as a missing coordinate does.
                var size = 
                    double.Parse(elem.SelectSingleNode("Size").InnerText, CultureInfo.InvariantCulture);

                return new Bead()
                {
                    Location = location,
                    Size = size
                };
            }
        }

        /// <summary>
        /// One eigenvalue of the fitted surface, with its sigma and a 2-D direction.
        /// </summary>
        public class Eigenvalue
        {
            public double Value;
            public double Sigma;
            public PointD Direction;

            /// <summary>
            /// Value and Sigma come from child element text, while the direction comes from the X
            /// and Y attributes of a Direction child element.
            /// </summary>
            public static Eigenvalue FromXml(XmlElement elem)
            {
                // GetAttribute returns an empty string for a missing attribute, so a missing X or
                // Y makes double.Parse throw FormatException. A missing Direction element throws
                // NullReferenceException.
                var direction = new PointD(
                    double.Parse(((XmlElement)elem.SelectSingleNode(
                        "Direction")).GetAttribute("X"), CultureInfo.InvariantCulture),
                    double.Parse(((XmlElement)elem.SelectSingleNode(
                        "Direction")).GetAttribute("Y"), CultureInfo.InvariantCulture));

                // Parsed with the invariant culture, so the decimal separator must be a period
                // whatever the machine's locale.
                return new Eigenvalue()
                {
                    Value = double.Parse(elem.SelectSingleNode("Value").InnerText, CultureInfo.InvariantCulture),
                    Sigma = double.Parse(elem.SelectSingleNode("Sigma").InnerText, CultureInfo.InvariantCulture),
                    Direction = direction
                };
            }
        }

        /// <summary>
        /// Built only by FromXmlString, which always sets both tilts and exactly two eigenvalues.
        /// </summary>
        public class SurfaceData
        {
            public Tilt XTilt;
            public Tilt YTilt;
            public Eigenvalue[] Eigenvalues;

            /// <summary>
            /// Reads children by position, not by name. The first child must hold the X tilt and
            /// then the Y tilt, and the second child must hold two eigenvalue elements. Reordering
            /// the XML silently swaps values or throws.
            /// </summary>
            public static SurfaceData FromXmlString(string xmlDescription)
            {
                var doc = new XmlDocument();
                doc.LoadXml(xmlDescription);
                var xel = doc.DocumentElement;
                if (!xel.Name.Equals("SurfaceData"))
                    throw new InvalidDataException(
                        $"Expected SurfaceData element, but found {xel.Name}");

                // Because elements are picked by index, any extra node at these positions, such as
                // an XML comment, shifts what is read.
                var tiltData = xel.FirstChild;
                var x = Tilt.FromXml((XmlElement)tiltData.FirstChild);
                var y = Tilt.FromXml((XmlElement)tiltData.ChildNodes[1]);
                // Only the first two children of the eigenvalue element are read. Any further
                // children are ignored.
                var eData = xel.ChildNodes[1];
                var e1 = Eigenvalue.FromXml((XmlElement)eData.FirstChild);
                var e2 = Eigenvalue.FromXml((XmlElement)eData.ChildNodes[1]);
                return new SurfaceData()
                {
                    XTilt = x,
                    YTilt = y,
                    Eigenvalues = new Eigenvalue[] { e1, e2 }
                };
            }
        }

        /// <summary>
        /// A tilt is stored as a tangent rather than an angle. ReportFocalPlaneResults converts it
        /// to degrees with Atan.
        /// </summary>
        public class Tilt
        {
            public double Tan;
            public double Sigma;

            /// <summary>
            /// Both Tan and Sigma child elements are required. A missing one makes SelectSingleNode
            /// return null, and reading its text throws.
            /// </summary>
            public static Tilt FromXml(XmlElement elem)
            {
                return new Tilt()
                {
                    Tan = double.Parse(elem.SelectSingleNode("Tan").InnerText, CultureInfo.InvariantCulture),
                    Sigma = double.Parse(elem.SelectSingleNode("Sigma").InnerText, CultureInfo.InvariantCulture)
                };
            }
        }
    }
}
