/*
 * Stamps and checks a SHA-256 digest that is stored in the description of every directory of a
 * TIFF file. AddHash and ValidateHash each open the file through a short-lived instance and
 * compute one digest with GetHash. AddHash then writes that digest into each directory, and
 * ValidateHash compares it with each directory's stored code. The digest covers the first
 * directory's identifier, a fixed version string and, for each directory, a text summary of its
 * tags followed by its raw strip or tile bytes. The summary leaves out the AcquisitionInfo note,
 * so writing the digest back into that note does not change the digest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using Mango.Tiff;
using Mango.Serialization;
using System.Security.Cryptography;

namespace PelbeTor
{
    public class PelbeTorHash : IDisposable
    {
        private string filename;
        private Tiff TIFF;
        /// <summary>
        /// The running digest state lives on the instance. Each public entry point builds a new
        /// instance, so every digest starts from an empty state.
        /// </summary>
        private HashAlgorithm Hash = new SHA256Managed();
        public PelbeTorHash(string path)
        {
            filename = path;
        }
        /// <summary>
        /// Matches any leading whitespace plus one AcquisitionInfo="..." note. Replace acts on
        /// every match in a description, not only the first.
        /// </summary>
        internal static Regex reNote = new Regex("\\s*AcquisitionInfo=\"[^\"]*\"");
        public static void AddHash(string path)
        {
            using (PelbeTorHash TH = new PelbeTorHash(path)) { TH.AddHashTiff(); }
        }
        public static void ValidateHash(string path)
        {
            using (PelbeTorHash TH = new PelbeTorHash(path)) { TH.ValidateHashTiff(); }
        }
        private void AddHashTiff()
        {
            // The digest is computed before any description is edited, because GetHash reads every
            // directory.
            TIFF = Tiff.Open(filename, "r+"); string hash = HashHead(GetHash());
            for (int i = 0; i < TIFF.NumberOfDirectories; i++)
            {
                TIFF.SetDirectory(i);
                TiffInfo Info = new TiffInfo(TIFF);
                int OldLen = Info.Description.Length;
                // The regex also consumes the whitespace before the note, so the match becomes a
                // newline and a note holding the hash, which CalcTag recognises when validating.
                Info.Description = reNote.Replace(Info.Description, hash);
                Info.PushTo(TIFF);
                // The write call depends on whether the new note changed the description's length.
                if (OldLen == Info.Description.Length)
                    this.TIFF.WriteDirectory();
                else
                    this.TIFF.RewriteDirectory();
            }
        }

        internal static string HashHead(string hash)
        {
            return "\nAcquisitionInfo=\"" + hash + "\"";
        }
        private void ValidateHashTiff()
        {
            TIFF = Tiff.Open(filename, "r"); string shouldbe = GetHash();
            for (int i = 0; i < TIFF.NumberOfDirectories; i++)
            {
                TIFF.SetDirectory(i);
                PelbeTorInfo Info = new PelbeTorInfo(TIFF);
                // The first directory whose code differs from the computed digest stops validation
                // with an exception.
                if (Info.ValidationCode != shouldbe)
                    throw new HashValidationError("TIFF should not be modified since written by PKIFOM");
            }
        }
        private string GetHash()
        {
            // GetHash moves the current directory, so callers set the directory again inside their
            // own loops.
            TIFF.SetDirectory(0);
            Guid id = new PelbeTorInfo(TIFF).Identifier;
            string str = id.ToString();
            Hashit(str);
            Hashit("PelbeTor V1.0");
            for (int i = 0; i < TIFF.NumberOfDirectories; i++)
            {
                TIFF.SetDirectory(i);
                HashDirectory();
            }
            // The empty final block closes the digest. ToHexString then turns the 32-byte SHA-256
            // result into the returned text.
            Hash.TransformFinalBlock(new byte[] { }, 0, 0);
            return Mango.Serialization.HashUtil.ToHexString(Hash.Hash);
        }
        private void HashDirectory()
        {
            TiffInfo Info = new TiffInfo(TIFF);
            Hashit(CalcTag(Info));
            if (TIFF.IsTiled) HashTiles();
            else HashStrips();
        }
        private string CalcTag(TiffInfo Info)
        {
            // A description without the note is rejected, so both adding and validating require
            // the note to be present beforehand.
            if (!reNote.IsMatch(Info.Description))
                throw new InvalidDataException("TIFF info is not PKIFOM TIFF");
            // Removing the note keeps the stored digest out of its own input.
            string note = reNote.Replace(Info.Description, String.Empty);
            bool asfloat = IsFloat(note);
            var Str = new StringBuilder();
            Str.Append(Info.Software).Append(' ');

            Str.Append(note).Append(' ');

            Str.Append(Info.Width).Append(' ');
            Str.Append(Info.Length).Append(' ');
            Str.Append(Info.ResolutionUnit).Append(' ');
            // Resolution and positions are part of the summary only for float-style formats.
            if (asfloat)
            {
                Str.Append(HashFloat(Info.Resolution, asfloat)).Append(' ');
                Str.Append(HashFloat(Info.XPosition, asfloat)).Append(' ');
                Str.Append(HashFloat(Info.YPosition, asfloat)).Append(' ');
            }
            foreach (double SMin in Info.SMinSampleValue)
                Str.Append(HashFloat(SMin, asfloat)).Append(' ');
            foreach (double SMax in Info.SMaxSampleValue)
                Str.Append(HashFloat(SMax, asfloat)).Append(' ');

            // This exact format is part of the hash. Any change to it invalidates stored values.
            // The invariant culture keeps the separators and calendar the same on every machine.
            Str.Append(Info.DateTime.ToString("yyyy:MM:dd')T('HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture)).Append(' ');

            return Str.ToString();
        }

        /// <summary>
        /// The format id decides the style. For example, "2" gives true and "5" gives false. A
        /// missing, blank or non-numeric id also gives true.
        /// </summary>
        internal static bool IsFloat(string note)
        {
            var fmtId = PelbeTorInfo.GetFormatId(note);
            if (!String.IsNullOrWhiteSpace(fmtId))
            {
                int fmtInt;
                if (int.TryParse(fmtId, out fmtInt))
                    return fmtInt < 3;
            }
            return true;
        }
        /// <summary>
        /// When valid is true the value is written with seven decimals, so 0.5 becomes "0.5000000".
        /// Otherwise the raw IEEE bytes are written as hex in little-endian order, so 1.0f becomes
        /// "0000803f" on every machine.
        /// </summary>
        internal static string HashFloat(float f, bool valid)
        {
            if (valid) return f.ToString("0.0000000", System.Globalization.CultureInfo.InvariantCulture);
            IEnumerable<byte> bytes = BitConverter.GetBytes(f);
            if (!BitConverter.IsLittleEndian) bytes = bytes.Reverse();
            return BytesToString(bytes);
        }
        internal static string HashFloat(double d, bool valid)
        {
            if (valid) return d.ToString("0.0000000", System.Globalization.CultureInfo.InvariantCulture);
            IEnumerable<byte> bytes = BitConverter.GetBytes(d);
            if (!BitConverter.IsLittleEndian) bytes = bytes.Reverse();
            return BytesToString(bytes);
        }
        private static string BytesToString(IEnumerable<byte> bytes)
        {
            var Str = new StringBuilder();
            foreach (byte b in bytes)
            {
                Str.Append(b.ToString("x2"));
            }
            return Str.ToString();
        }
        private void HashTiles()
        {
            byte[] buffer = new byte[TIFF.TileSize];
            for (int i = 0; i < TIFF.NumberOfTiles; i++)
            {
                // Only the first size bytes that were read go into the digest. The rest of the
                // reused buffer may hold data from an earlier tile.
                int size = TIFF.ReadRawTile(i, buffer, buffer.Length);
                Hashit(buffer, size);
            }
        }
        private void HashStrips()
        {
            byte[] buffer = new byte[TIFF.StripSize];
            for (int i = 0; i < TIFF.NumberOfStrips; i++)
            {
                int size = TIFF.ReadRawStrip(i, buffer, buffer.Length);
                Hashit(buffer, size);
            }
        }
        /// <summary>
        /// Text is hashed as UTF-8, so the summary and identifier give the same bytes on every
        /// machine.
        /// </summary>
        private void Hashit(string text)
        {
            Hashit(Encoding.UTF8.GetBytes(text));
        }
        private void Hashit(byte[] input)
        {
            Hashit(input, input.Length);
        }
        private void Hashit(byte[] input, int size)
        {
            Hash.TransformBlock(input, 0, size, input, 0);
        }

        /// <summary>
        /// Flushes and closes the file once and clears the field, so a second Dispose, or a Dispose
        /// before any file was opened, does nothing.
        /// </summary>
        public void Dispose()
        {
            if (TIFF != null)
            {
                TIFF.Flush();
                TIFF.Close();
                TIFF.Dispose();
                TIFF = null;
            }
        }
    }
}
