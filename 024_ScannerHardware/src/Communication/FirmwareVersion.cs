/*
 * Pairs a two-part firmware version with an integer FPGA version, built from three ushorts, and
 * compares, formats and hashes both parts together.
 */
using System;

namespace Scanner.Hardware.Communication
{
    public class FirmwareVersion
    {
        private Version m_FirmwareVersion;
        public Version FWVersion
        {
            get { return m_FirmwareVersion; }
            protected set { m_FirmwareVersion = value; }
        }

        private int m_FPGAVersion;
        public int FPGAVersion
        {
            get { return m_FPGAVersion; }
            protected set { m_FPGAVersion = value; }
        }

        public FirmwareVersion(ushort major, ushort minor, ushort fpga)
        {
            FWVersion = new Version(major, minor);
            FPGAVersion = fpga;
        }

        /// <summary>
        /// True when either part is older; firmware 2.0 with FPGA 3 against firmware 1.5 with FPGA
        /// 4 still returns true, because only the FPGA is checked once the firmware is not older.
        /// </summary>
        public bool AnyVersionOlderThan(FirmwareVersion other)
        {
            if (FWVersion < other.FWVersion)
                return true;
            else
                return (FPGAVersion < other.FPGAVersion);
        }

        public override string ToString()
        {
            int firmwareMajorVersion = FWVersion.Major;
            int firmwareMinorVersion = FWVersion.Minor;
            int fpgaMajorVersion = FPGAVersion;

            // Prints only major and minor, such as "Firmware: 2.1; FPGA: 7".
            return string.Format("Firmware: {0}.{1}; FPGA: {2}"
                , firmwareMajorVersion.ToString()
                , firmwareMinorVersion.ToString()
                , fpgaMajorVersion.ToString());
        }

        public override bool Equals(object obj)
        {
            FirmwareVersion other = default;
            // A null argument fails this type test and returns false.
            if (!(obj is FirmwareVersion))
                return false;

            other = obj as FirmwareVersion;

           if (FWVersion.Equals(other.FWVersion))
                return FPGAVersion.Equals(other.FPGAVersion);
            else
               return false;
        }

        public override int GetHashCode()
        {
            // Combines both parts, so objects that Equals matches get the same hash.
            return (FPGAVersion.GetHashCode() + FWVersion.GetHashCode());
        }
    }
}
