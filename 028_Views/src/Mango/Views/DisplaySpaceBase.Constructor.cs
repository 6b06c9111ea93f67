namespace Mango.Views {
    public abstract partial class DisplaySpaceBase {
        /// <summary>
        /// Both transforms start as the 3x3 identity (homogeneous 2D coordinates) until the
        /// rectangles give them a scale and an offset.
        /// </summary>
        protected DisplaySpaceBase() {
            m_worldToDisplayMatrix = new double[3, 3] { { 1, 0, 0 }, { 0, 1, 0 }, { 0, 0, 1 } };
            m_displayToWorldMatrix = new double[3, 3] { { 1, 0, 0 }, { 0, 1, 0 }, { 0, 0, 1 } };
        }
    }
}
