/*
 * Parses a signal CSV file into header attributes and one Signal per data column. Leading lines
 * that start with '#' and contain "::" become key/value attributes, which must include "type"
 * (matched exactly against the expected type) and "name". The next non-blank, non-comment line is
 * the column header and must start with "wl"; each later row is an integer wavelength followed by
 * one value per column. All columns share the one wavelength list, so rows must ascend in steps of
 * one, which the Signal constructor enforces.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;

namespace Mango.Data.Synthetic
{
    static class SignalReader
    {
        public static
            SignalReaderResult
        Read(string path, string type)
        {
            using (var reader = new StreamReader(path))
            {
                return Read(reader, type);
            }
        }

        public static
            SignalReaderResult
        Read(TextReader reader, string type)
        {
            var result = new SignalReaderResult();

            // Peek does not consume, so a first character other than '#' leaves the header row for
            // ReadLine. A '#' line without "::" is consumed and ends the metadata, and later '#'
            // lines are skipped as comments.
            while (reader.Peek() == '#')
            {
                var line = reader.ReadLine().Trim();

                if (!line.Contains("::"))
                {
                    break;
                }

                // Example: "# type :: sensor response" becomes key "type" and value "sensor
                // response"; the split stops at the first "::", so a value may contain "::".
                line = line.Trim('#', ' ');

                var keyValue =
                    line.Split(new[] { "::" }, 2, StringSplitOptions.RemoveEmptyEntries);

                var key = keyValue[0].Trim();
                var value = keyValue[1].Trim();

                if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(value))
                {
                    throw new ArgumentException($"Incomplete folder metadata header line");
                }

                // A repeated key keeps its last value.
                result.Attributes[key] = value;
            }

            if (!result.Attributes.ContainsKey("type"))
            {
                throw new ArgumentException("missing 'type' header");
            }
            if (!result.Attributes.ContainsKey("name"))
            {
                throw new ArgumentException("missing 'name' header");
            }
            if (!type.Equals(result.Type))
            {
                throw new ArgumentException($"not a {type.ToLowerInvariant()} csv file");
            }

            var names = ReadLine(reader);
            if (names == null)
            {
                throw new ArgumentException($"missing header line for {nameof(type)}");
            }
            else if (!"wl".Equals(names[0]))
            {
                throw new ArgumentException("missing wavelength column header");
            }

            var wlValues = new List<int>();
            var columns = new Dictionary<string, List<double>>();

            foreach (var name in names.Skip(1))
            {
                columns[name] = new List<double>();
            }

            while (true)
            {
                var values = ReadLine(reader);
                if (values == null)
                {
                    break;
                }

                // Fields beyond the header's column count are ignored.
                if (values.Length < names.Length)
                {
                    throw new ArgumentException("values in line does not match number of columns");
                }

                // The wavelength is parsed with the current culture but values use the invariant
                // culture, so decimals must be written with '.'.
                wlValues.Add(int.Parse(values[0]));

                for (int i = 1; i < names.Length; i++)
                {
                    columns[names[i]].Add(double.Parse(values[i], NumberFormatInfo.InvariantInfo));
                }
            }

            foreach (var name in names.Skip(1))
            {
                result.Signals[name] =
                    new Signal(wlValues.ToArray(), columns[name].ToArray());
            }

            return result;
        }

        /// <summary>
        /// Returns the trimmed comma-separated fields of the next line that is neither blank nor
        /// starting with '#', or null at end of input.
        /// </summary>
        private static string[] ReadLine(TextReader reader)
        {
            string line;

            for (;;)
            {
                line = reader.ReadLine();

                if (line == null)
                {
                    return null;
                }

                line = line.Trim();

                if (string.Empty.Equals(line) || line.StartsWith("#"))
                {
                    continue;
                }

                break;
            }

            return
                line.Split(',')
                    .Select(n => n.Trim())
                    .ToArray();
        }

        public class SignalReaderResult
        {
            public SignalReaderResult()
                : base()
            {
                Attributes = new Dictionary<string, string>();
                Signals = new Dictionary<string, Signal>();
            }

            /// <summary>
            /// These throw KeyNotFoundException if the key is absent; Read checks for both keys
            /// before it reads Type.
            /// </summary>
            public string Type => Attributes["type"];
            public string Name => Attributes["name"];

            public Dictionary<string, string> Attributes { get; private set; }
            public Dictionary<string, Signal> Signals { get; private set; }
        }
    }
}
