/*
 * Loads a cube from a file on first use, post-processes it and caches the result. Post-processing
 * resamples by the working factor and then applies the load processing. The Cube getter fills the
 * cache and CubeInfo reads that getter to compute the info. RawCube reuses the cache only when the
 * settings apply no transform. Assigning settings whose working values differ drops the cache, so
 * the next read rebuilds it. Serialize writes a version 7 record, and Deserialize reads versions 5
 * to 7 and re-runs PostProcess on any stored raw cube.
 */
using System;
using System.IO;
using System.Drawing;

using FenteRia;
using Mango.Serialization;

namespace Mango.Data
{
	public abstract class AbstractCubeSource : ICubeSource, IMangoSerializable, IDisposable
	{
        /// <summary>
        /// Cached processed cube; null means not built yet or dropped. It is set only through
        /// SetCube, which keeps m_cubeInfo in step with it.
        /// </summary>
        private ICube cube;
        /// <summary>
        /// Always stored as an absolute path by SetFilepath.
        /// </summary>
        protected string m_filepath;
        /// <summary>
        /// Temporary file written by Deserialize when the source file is missing; Dispose deletes
        /// it.
        /// </summary>
        protected string m_tempPath;
        /// <summary>
        /// One-shot flag: Serialize reads it and then resets it to false.
        /// </summary>
        private bool serializeSourceOnly;
        protected ICubeInfo m_cubeInfo;
        protected ICubeInfo m_rawCubeInfo;
        private ECubeSourceType type;
        private ImageLoadSettings settings = new ImageLoadSettings();
        
        protected abstract ICube LoadRawCube();
        protected abstract ICubeInfo CreateCubeInfo(ICubeInfo cubeInfo, string filePath);
        protected abstract ICubeInfo CreateCubeInfo(ICube cube, ResampleSettings resampleSettings, Size size);
        public abstract ICubeSource CloneWithNewFilename(string fileName, ICubeSource cubeSource);
        
		#region Constructor and Builder Pattern
	    /// <summary>
	    /// GetFullPath resolves a relative path against the current working directory, so "a.cube"
	    /// becomes an absolute path.
	    /// </summary>
	    private void SetFilepath(string path)
	    {
	        m_filepath = Path.GetFullPath(path);
	    }

	    protected AbstractCubeSource(string filepath, ImageLoadSettings settings)
		{
			SetFilepath (filepath);
			Settings = settings;
		}

		/// <summary>
		/// Copies from another source under a new path. The cast throws if cubeSource is not an
		/// AbstractCubeSource. Both infos are rebuilt for the new path, while the cube itself is
		/// not copied and is built lazily.
		/// </summary>
		protected AbstractCubeSource(string filepath, ICubeSource cubeSource)
		{
			SetFilepath(filepath);
            Settings = cubeSource.Settings;

            AbstractCubeSource acs = (AbstractCubeSource)cubeSource;
            if (acs.m_cubeInfo != null)
            {
                m_cubeInfo = CreateCubeInfo(acs.m_cubeInfo, filepath);
            }
            if (acs.m_rawCubeInfo != null)
            {
                m_rawCubeInfo = CreateCubeInfo(acs.m_rawCubeInfo, filepath);
            }
		}
        protected AbstractCubeSource()
		{
		}
		#endregion
        
		#region Properties
		/// <summary>
		/// On a cache miss this releases memory, loads the raw cube and post-processes it. It then
		/// caches the result, and SetCube also sets m_cubeInfo from it.
		/// </summary>
		public ICube Cube
		{
			get
			{
				var c = GetCube();
				if (c == null)
				{
					MemUtil.ReleaseMemory ();
					c = PostProcess (RawCube);
                    SetCube(c);
				}

				return c;
			}
		}
		public ICubeInfo CubeInfo
		{
			get
			{
				//to compute, just call the Cube property as side effect setting setInfo
				if (m_cubeInfo == null)
				{
					var c = Cube;
				}
				return m_cubeInfo;
			}
		}
	    private void SetCubeInfo(ICubeInfo ci)
	    {
	        m_cubeInfo = ci;
	    }

        /// <summary>
        /// The cache is reused only while IsDataTransformed is false. Otherwise LoadRawCube runs on
        /// every read, and its result is not cached here.
        /// </summary>
        public ICube RawCube
        {
            get
            {
                if (cube != null && !IsDataTransformed())
                    return cube;
                return LoadRawCube();
            }
        }

        /// <summary>
        /// Returns whatever LoadRawCube leaves in m_rawCubeInfo; the cube it loads is discarded.
        /// </summary>
        public ICubeInfo RawCubeInfo
        {
            get
            {
                if (m_rawCubeInfo == null)
                    LoadRawCube();
                return m_rawCubeInfo;
            }
        }

        public virtual AbstractSpectralLibrary SpectralLibrary => null;

        public string Source => this.m_filepath;
        
		/// <summary>
		/// Write-only; setting it before Serialize leaves the raw cube out of the next record.
		/// </summary>
		public bool SerializeSourceOnly
		{
			set { this.serializeSourceOnly = value; }
		}        

		public ResampleSettings ResampleFactor
		{
			get { return Settings.WorkingResampleFactor; }
		}

	    /// <summary>
	    /// The cache is dropped only when the working settings differ (WorkingEquals is false).
	    /// Settings that differ in other ways replace the old ones without a reload.
	    /// </summary>
	    public ImageLoadSettings Settings
	    {
	        get { return settings; }
            set
            {
                if (!settings.Equals(value))
                {
                    if (settings == null || !settings.WorkingEquals(value))
                    {
                        SetCube(null);
                    }
                    settings = value;
                }
            }
	    }

	    private ICube GetCube()
        {
            return cube;
        }

	    private void SetCube(ICube c) {
	        cube = c;
	        if (c == null)
	        {
	            SetCubeInfo(null);
	        }
	        else
	        {
	            SetCubeInfo(c.Info);
	        }
	    }

        /// <summary>
        /// Example: a factor of 2 gives true. A factor of 1 with a white spectrum gives true. A
        /// factor of 1 with neither spectrum gives false.
        /// </summary>
        private bool IsDataTransformed()
        {
            if (Settings.WorkingResampleFactor.Factor != 1)
                return true;
            if (Settings.WorkingWhiteSpectrum != null)
                return true;
            else
                if (Settings.WorkingBaselineSpectrum != null)
                return true;

            return false;
        }
		#endregion

		#region Enumerations
        public virtual ECubeSourceType CubeSourceType => this.type;

	    private void SetCubeSourceType(ECubeSourceType t)
	    {
	        type = t;
	    }
		#endregion

        /// <summary>
        /// Resampling comes first and wraps the result in a new Cube, whose info CreateCubeInfo
        /// builds for the resampled size. Load processing then runs on that cube.
        /// </summary>
        protected virtual ICube PostProcess(ICube cube)
        {
            if (ResampleFactor.Factor != 1)
            {
                Log.TraceInformation(String.Format("Resampling with factor {0}", ResampleFactor));
                var resampled = ImageOperations.Resample(cube, ResampleFactor);

                var r_cubeInfo = CreateCubeInfo(cube, ResampleFactor, resampled.Size());
				cube = new Cube( resampled, r_cubeInfo );
            }

            var processed = CubeSourceHelpers.ApplyLoadProcessing(this, cube);

            return processed;
        }

        #region IMangoSerializable Members

        /// <summary>
        /// Reading RawCube here may load the file, and reading CubeInfo may build the processed
        /// cube. With the flag set, a null cube is written under "cube".
        /// </summary>
        public virtual void Serialize(Serializer ser)
        {
            ICube c = serializeSourceOnly ? null : RawCube;
            serializeSourceOnly = false;

            ser.Serialize(7, "version");  // Must add conditional to 'Deserialize' when incrementing 
            ser.Serialize(CubeSourceType, "type");
            ser.Serialize(RawCubeInfo, "rawCubeInfo");
            ser.Serialize(CubeInfo, "info");
            ser.Serialize(Settings, "settings");
            ser.SerializeWithoutAliasPreservation(c, "cube");
            ser.Serialize(Source, "filepath");
            if (ser.SerializeCallbackEvent != null)
                ser.SerializeCallbackEvent(Source);
        }

        /// <summary>
        /// Versions 1 to 4 are rejected. Version 5 has no type entry, and version 6 carries a
        /// SpectralLibrary entry that is read and dropped. Entries are read in the order Serialize
        /// writes them.
        /// </summary>
        public virtual void Deserialize(Serializer ser)
        {
            ICube rawcube = null;

            int ver = ser.Deserialize<int>("version");
            switch (ver)
            {
                case 1:
                case 2:
                case 3:
                case 4:
                    throw new Mango.Data.DeprecatedException(String.Format("Attempted to deserialize deprecated version {0}", ver));
                case 5:
                case 6:
                case 7:
                    {
                        if (ver != 5)
                        {
                            SetCubeSourceType(ser.Deserialize<ECubeSourceType>("type"));
                        }
                        if (ver == 6)
                        {
                            ser.Deserialize<AbstractSpectralLibrary>("SpectralLibrary");  // Included in 'Settings' (since ver 7)
                        }
                        m_rawCubeInfo = ser.Deserialize<ICubeInfo>("rawCubeInfo");
                        SetCubeInfo(ser.Deserialize<ICubeInfo>("info"));
                        // Assigns the field directly, bypassing the setter, so the info just read
                        // is not cleared.
                        settings = ser.Deserialize<ImageLoadSettings>("settings");
                        // Null when the record was written with SerializeSourceOnly set.
                        rawcube = ser.Deserialize<ICube>("cube");
                        SetFilepath(ser.Deserialize<string>("filepath"));
                        if (ser.SerializeCallbackEvent != null)
                            ser.SerializeCallbackEvent(Source);

                        break;
                    }
                default:    //unrecognized version
                    throw new System.ArgumentOutOfRangeException("ver", String.Format("Unrecognized version {0}", ver));
            }

            
            //restore the cube and process it.
            if (rawcube != null)
            {
                // With no file at the path, the raw cube is kept in a temp file whose path
                // m_tempPath holds until Dispose.
                if (!File.Exists(m_filepath))
                {
                    m_tempPath = Path.GetTempFileName();
                    Serializer.SerializeToFile(m_tempPath, rawcube, "cube");
                }

                // SetCube replaces the "info" read above with the Info of the newly post-processed
                // cube.
                var postprocessed = PostProcess(rawcube);
                SetCube(postprocessed);
            }
        }
        #endregion

        #region Dispose
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Setting m_tempPath to null after the delete makes a second call skip the delete.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (m_tempPath != null) {File.Delete(m_tempPath);}
            m_tempPath = null;
            this.cube = null;
        }
        #endregion
	}
}
