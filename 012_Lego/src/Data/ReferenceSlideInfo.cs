/*
 * Gives fixed nominal rectangles for the cover-slipped and flow-cell slide types, and each
 * property read builds a new RectangleD.
 */
using FenteRia;

namespace Lego.Data
{
    public static class ReferenceSlideInfo
    {
        public static RectangleD CoverSlippedNominalExtent =>
            new RectangleD(1500d, 51000d, 22000d, 22000d);


        public static RectangleD FlowCellNominalExtent =>
            new RectangleD(1500d, 25000d, 22000d, 22000d);
    }
}
