using System.Collections.Generic;
using Mango.Tiff;

namespace PelbeTor
{
    public partial class DRALARENSlideInfo
    {
        /// <summary>
        /// Reads the frame list from every directory of an open file, in directory order.
        /// </summary>
        public DRALARENSlideInfo(Tiff tiff)
            : this(ReadFrameInfos(tiff))
        {
        }

        private static List<PelbeTorInfo> ReadFrameInfos(Tiff tiff)
        {
            var infos = new List<PelbeTorInfo>();
            int count = tiff.NumberOfDirectories;
            for (int i = 0; i < count; i++)
            {
                tiff.SetDirectory(i);
                infos.Add(new PelbeTorInfo(tiff));
            }
            return infos;
        }
    }
}
