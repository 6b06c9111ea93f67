using FenteRia;

namespace Mango.Data
{
    public partial class RectangleAnnotation
    {
        /// <summary>For the serializer.</summary>
        private RectangleAnnotation() { }

        /// <summary>A rectangle (in image units at the given resolution) annotated by createdBy.</summary>
        public RectangleAnnotation(RectangleD bounds, double resolution, string createdBy)
            : base(bounds, resolution, createdBy)
        {
        }
    }
}
