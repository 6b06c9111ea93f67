/*
 * Records a spectral unmixing library together with its source path, load time and a
 * negative-components flag. Outside code can only read these fields, because they are set only by
 * the public constructor or by Deserialize. DeepCopy and ValueEquals both depend on serialized
 * forms: the copy is a serializer round trip, and library contents are compared as JSON. Serialize
 * always writes version 3, while Deserialize accepts versions 1 to 3 and fills in defaults for the
 * fields that older versions lack.
 */
using FenteRia;
using Mango.Data;
using Mango.Serialization;
using System;

namespace Scanner.Data
{
	public class ScanUnmixingLibrary : IMangoSerializable, IDeepCopyable<ScanUnmixingLibrary>, IValueEqualityComparable<ScanUnmixingLibrary>
	{
		public MotifSpectra Library
		{
			get
			{
				return this.m_Library;
			}
		}

		private void SetLibrary(MotifSpectra value)
		{
			this.m_Library = value;
		}

		public DateTime LoadDate
		{
			get
			{
				return this.m_LoadDate;
			}
		}

		private void SetLoadDate(DateTime value)
		{
			this.m_LoadDate = value;
		}

		public string Path
		{
			get
			{
				return this.m_Path;
			}
		}

		private void SetPath(string value)
		{
			this.m_Path = value;
		}

		public bool EnableNegativeComponents
		{
			get
			{
				return this.m_EnableNegativeComponents;
			}
		}

		private void SetEnableNegativeComponents(bool value)
		{
			this.m_EnableNegativeComponents = value;
		}

		/// <summary>
		/// Leaves every field at its default, library null included, until Deserialize fills them.
		/// </summary>
		private ScanUnmixingLibrary() { }  // for the serializer

		public ScanUnmixingLibrary(string path, DateTime loadDate, MotifSpectra library, bool enableNegative)
		{
			if (library == null)
			{
				throw new ArgumentNullException("library");
			}
			this.SetLibrary(library);
			this.SetLoadDate(loadDate);
			this.SetPath(path);
			this.SetEnableNegativeComponents(enableNegative);
		}

		public ScanUnmixingLibrary DeepCopy()
		{
			return (ScanUnmixingLibrary)Serializer.DeepCopyOf(this);
		}

		public bool ValueEquals(ScanUnmixingLibrary sls)
		{
			// sls must not be null. Libraries count as equal when their JSON strings match, so any
			// textual difference in ToJSON output makes them unequal.
			return sls.Path == this.Path && sls.LoadDate == this.LoadDate && sls.Library.ToJSON() == this.Library.ToJSON() && sls.EnableNegativeComponents == this.EnableNegativeComponents;
		}

		public void Serialize(Serializer ser)
		{
			ser.Serialize(3, "version");
			ser.Serialize(this.LoadDate, "loadDate");
			ser.Serialize(this.EnableNegativeComponents, "enableNegativeComponents");
			ser.Serialize(this.Path, "path");
			ser.Serialize(this.Library.ToJSON(), "library");
		}

		public void Deserialize(Serializer ser)
		{
			int version = ser.Deserialize<int>("version");
			// Defaults come first, so version 1 keeps false and MinValue, and version 2 keeps
			// MinValue.
			this.SetEnableNegativeComponents(false);
			this.SetLoadDate(DateTime.MinValue);
			switch (version)
			{
			case 1:
				break;
			case 2:
				this.SetEnableNegativeComponents(ser.Deserialize<bool>("enableNegativeComponents"));
				break;
			case 3:
				this.SetLoadDate(ser.Deserialize<DateTime>("loadDate"));
				this.SetEnableNegativeComponents(ser.Deserialize<bool>("enableNegativeComponents"));
				break;
			default:
				throw SerializerUtilities.MakeBadVersionException(this, version, "ScanUnmixingLibrary");
			}
			this.SetPath(ser.Deserialize<string>("path"));
			// Versions below 3 also hold an originalPath string, which is read and discarded.
			if (version < 3)
			{
				ser.Deserialize<string>("originalPath");
			}
			string json = ser.Deserialize<string>("library");
			this.SetLibrary(MotifSpectra.FromJSON(json));
		}

		private MotifSpectra m_Library;

		private DateTime m_LoadDate;

		private string m_Path;

		private bool m_EnableNegativeComponents;
	}
}
