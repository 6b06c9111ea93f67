/*
 * Holds a slide's acquisition and layout settings as public fields and writes them by name through
 * the serializer under version 3. Deserialize accepts versions 3 and 2. A version-3 stream first
 * reads ImagingMode, the only field it adds, then jumps to the version-2 reader for the shared
 * fields. Any other version throws.
 */
using System;
using FenteRia;
using System.Drawing;
using Mango.Serialization;

namespace Mango.Data
{
    /// <summary>
    /// this class is serializable with the MangoSerialization library.
    /// </summary>
    [MangoSerialization(SerializeAs = "SlideInfo")]
    public class SlideInfo : IMangoSerializable
    {
        /// <summary>
        /// The field declarations below carry defaults (unknown imaging mode, no TMA type, HPF
        /// autofocus on, micrometre units). These defaults survive when a version-2 stream is read
        /// without the newer field.
        /// </summary>
        public enum ESlideType { TMA, Section }

        public enum ETMAType { Single, Double, Quadrant, NA }

        public ESlideType SlideType;
        /// <summary>
        /// Version-2 data has no ImagingMode entry, so this default is kept for such files.
        /// </summary>
        public EImagingMode ImagingMode = EImagingMode.im_Unknown;
        public ETMAType TMAType = ETMAType.NA;
        public Guid ID;
        public string Name;
        public string SlideID;
        public string Manufacturer;
        public string LabID;
        public ComponentInfo AutoFocusComponent;
        public bool AutoFocusHPF = true;
        public Size GridSize;
        public RectangleD CameraArea;
        public double Magnification;
        public SizeD PixelWidth;
        /// <summary>
        /// Unit is a string label for the pixel size and defaults to micrometres.
        /// </summary>
        public String Unit = "um";
        public double SpotRadius;
        public int LampHours;
        public double OofDistance;

        public SlideInfo()
        {

        }


        public virtual void Serialize(Serializer ser)
        {
            //Do not alter any of the existing members.  Only add new members in order to maintain backwards compatibility
            ser.Serialize(3, "version");
            // ImagingMode is the field introduced by version 3. The remaining entries are the
            // version-2 set in name order, and Deserialize reads them back by the same keys.
            ser.Serialize(ImagingMode, "ImagingMode");
            ser.Serialize(AutoFocusComponent, "AutoFocusComponent");
            ser.Serialize(AutoFocusHPF, "AutoFocusHPF");
            ser.Serialize(CameraArea, "CameraArea");
            ser.Serialize(GridSize, "GridSize");
            ser.Serialize(ID, "ID");
            ser.Serialize(LabID, "LabID");
            ser.Serialize(LampHours, "LampHours");
            ser.Serialize(Magnification, "Magnification");
            ser.Serialize(Manufacturer, "Manufacturer");
            ser.Serialize(Name, "Name");
            ser.Serialize(OofDistance, "OofDistance");
            ser.Serialize(PixelWidth, "PixelWidth");
            ser.Serialize(SlideID, "SlideID");
            ser.Serialize(SlideType, "SlideType");
            ser.Serialize(SpotRadius, "SpotRadius");
            ser.Serialize(TMAType, "TMAType");
            ser.Serialize(Unit, "Unit");
        }

        public virtual void Deserialize(Serializer ser)
        {
            //Do not alter any of the existing members.  Only add new members in order to maintain backwards compatibility
            int version;

            // The version is read first and decides which field set the stream is expected to
            // contain.
            version = ser.Deserialize<Int32>("version");
            switch (version)
            {
                case 3:
                    {
                        ImagingMode = ser.Deserialize<EImagingMode>("ImagingMode");
                        // After reading the version-3 field, control jumps into case 2 so the
                        // shared fields are read by the same code for both versions.
                        goto case 2;
                    }

                case 2:
                    {
                        AutoFocusComponent = ser.Deserialize<ComponentInfo>("AutoFocusComponent");
                        AutoFocusHPF = ser.Deserialize<Boolean>("AutoFocusHPF");
                        CameraArea = ser.Deserialize<RectangleD>("CameraArea");
                        GridSize = ser.Deserialize<Size>("GridSize");
                        ID = ser.Deserialize<Guid>("ID");
                        LabID = ser.Deserialize<String>("LabID");
                        LampHours = ser.Deserialize<Int32>("LampHours");
                        Magnification = ser.Deserialize<Double>("Magnification");
                        Manufacturer = ser.Deserialize<String>("Manufacturer");
                        Name = ser.Deserialize<String>("Name");
                        OofDistance = ser.Deserialize<Double>("OofDistance");
                        PixelWidth = ser.Deserialize<SizeD>("PixelWidth");
                        SlideID = ser.Deserialize<String>("SlideID");
                        SlideType = ser.Deserialize<ESlideType>("SlideType");
                        SpotRadius = ser.Deserialize<Double>("SpotRadius");
                        TMAType = ser.Deserialize<ETMAType>("TMAType");
                        Unit = ser.Deserialize<string>("Unit");
                        break;
                    }

                // Version 1 and any version above 3 are rejected.
                default:
                    throw new ArgumentOutOfRangeException("version", String.Format("Tried to deserialize SlideInfo with file version {0}", version));
            }
        }
    }
}
