/*
 * Loads cubes either from a file or from a temporary serialized copy. It creates MultiBandCubeInfo
 * instead of plain CubeInfo whenever the cube's image format is cft_MultiBand.
 */
using System.Drawing;
using FenteRia;
using Mango.Serialization;

namespace Mango.Data
{
	[MangoSerializationAttribute(SerializeAs = "MultiBandCubeSource")]
	public partial class MultiBandCubeSource : CubeSourceFromFile
	{
		protected override ICube LoadRawCube()
		{
			// Reuses the cube held by the reference if there is one. Otherwise a temporary path,
			// when set, takes precedence over the original file path.
			var rawCube = (ICube)m_rawCubeReference.Target;
			if (rawCube == null)
			{
				if (m_tempPath != null)
				{
					rawCube = Serializer.DeserializeFromFile<ICube>(m_tempPath, "mScaled");
				}
				else
				{
					rawCube = CubeReader.Read(m_filepath);
				}
				
				// Only multi-band cubes get the wrapping info, because that constructor throws for
				// info that lacks band data.
				m_rawCubeInfo = (rawCube.Info.ImageFormat == EImageFormat.cft_MultiBand)
					? new MultiBandCubeInfo(rawCube.Info) : rawCube.Info;
					m_rawCubeReference.Target = rawCube;
			}
			return rawCube;	
		}
		
		protected override ICubeInfo CreateCubeInfo(ICubeInfo cubeInfo, string filePath)
		{
			return (cubeInfo.ImageFormat != EImageFormat.cft_MultiBand) ?
				new CubeInfo(cubeInfo, filePath) : new MultiBandCubeInfo(cubeInfo, filePath);
		}
		
		protected override ICubeInfo CreateCubeInfo(ICube cube, ResampleSettings resampleSettings, Size arraySize)
		{
			return (cube.Info.ImageFormat != EImageFormat.cft_MultiBand) ?
				new CubeInfo(cube, resampleSettings, arraySize) : new MultiBandCubeInfo(cube.Info, resampleSettings, arraySize);
		}

		public override ICubeSource CloneWithNewFilename(string fileName, ICubeSource cubeSource)
		{
			return new MultiBandCubeSource(fileName, cubeSource);
		}
	}
}
