/*
 * Pairs a preview region with its byte mask, both fixed by the constructor. The mask array is kept
 * by reference, so changes made to it by the caller or by a reader show through this object.
 */
namespace Mango.Data
{
    public class CellSegPreviewResult
    {
        private Mango.Data.PreviewRegion m_previewRegion;
        private byte[,] m_previewMask;

        public CellSegPreviewResult(Mango.Data.PreviewRegion previewRegion, byte[,] previewMask)
        {
            this.PreviewRegion = previewRegion;
            this.PreviewMask = previewMask;
        }

        public Mango.Data.PreviewRegion PreviewRegion
        {
            get
            {
                return this.m_previewRegion;
            }
            private set
            {
                this.m_previewRegion = value;
            }
        }

        public byte[,] PreviewMask
        {
            get
            {
                return this.m_previewMask;
            }
            private set
            {
                this.m_previewMask = value;
            }
        }
    }
}
