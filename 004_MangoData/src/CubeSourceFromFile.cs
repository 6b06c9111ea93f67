/*
 * Loads a cube from a file on demand and keeps it only through a weak reference, so the garbage
 * collector may reclaim it and a later request loads it again. LoadRawCube reads from m_tempPath
 * through the serializer when a temp copy exists, otherwise from m_filepath through CubeReader. It
 * rebuilds m_rawCubeInfo on every load. CubeSourceType derives the source kind from the detected
 * file type of m_filepath. The factory and clone overrides let base-class code build CubeInfo and
 * CubeSourceFromFile instances of this concrete type.
 */
using System;
using Norvevik.Data;
using System.Drawing;

using Cyvirel.ImageMath;
using FenteRia;

using Mango.Serialization;

namespace Mango.Data
{
    [MangoSerializationAttribute(SerializeAs = "CubeSourceFromFile")]
    public class CubeSourceFromFile : AbstractCubeSource
    {
        #region Members

       
        /// <summary>
        /// Starts with a null target, so the first LoadRawCube call always loads; the cube stays
        /// alive only while some caller holds it.
        /// </summary>
        protected WeakReference m_rawCubeReference = new WeakReference(null);


        #endregion Members

        #region Constructors

        protected CubeSourceFromFile() { }

        public CubeSourceFromFile(string filepath, ImageLoadSettings settings)
            : base(filepath, settings) { }

        public CubeSourceFromFile(string filepath, ICubeSource cubeSource)
            : base(filepath, cubeSource) { }

        #endregion Constructors

        #region IMicroscopeFile Members

        /// <summary>
        /// Cached version of result of LoadCube()
        /// </summary>
        protected override ICube LoadRawCube()
        {
            // Reading Target once into a local means a collection between the check and the return
            // cannot turn the result into null.
            ICube rawCube = m_rawCubeReference.Target as ICube;
            if (rawCube != null)
                return rawCube;

            // If we have a temp copy that saved a cube close to the 
            // upper memory bounds - load ascombined.
            if (m_tempPath != null)
                rawCube = Serializer.DeserializeFromFile<ICube>(m_tempPath, "cube");
            else
                rawCube = CubeReader.Read(m_filepath);

            // Rebuilt on every reload so the cached info always describes the cube that was
            // actually read.
            m_rawCubeInfo = new CubeInfo(rawCube);
            m_rawCubeReference.Target = rawCube;
            return rawCube;
        }

        protected override ICubeInfo CreateCubeInfo(ICubeInfo cubeInfo, string filePath) =>  new CubeInfo(cubeInfo, filePath);
       
        #region IMicroscopeImageSource Members

        public override ECubeSourceType CubeSourceType
        {
            get
            {
                // RGB files map to cs_Unknown instead of failing; any file type not listed here
                // throws.
                switch(ImageFileStats.GetFileTypeForImage(m_filepath))
                {
                    case FileTypes.FileType.Multispectral:
                        return ECubeSourceType.cs_IM3;

                    case FileTypes.FileType.RGB:
                        return ECubeSourceType.cs_Unknown; 

                    case FileTypes.FileType.QPExport:
                        return ECubeSourceType.cs_QPExport;

                    default:
                        throw new Exception("Unknown cube source type.");
                }
            }
        }

        public override ICubeSource CloneWithNewFilename(string fileName, ICubeSource cubeSource) => new CubeSourceFromFile(fileName, cubeSource);

        protected override ICubeInfo CreateCubeInfo(ICube cube, ResampleSettings resampleSettings, Size arraySize) => new CubeInfo(cube, resampleSettings, arraySize);
        #endregion
        #endregion
    }
}
