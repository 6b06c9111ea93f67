/*
 * Carries an XY stage limit rectangle, stored in a readonly field at construction and returned by
 * Limit.
 */
using System.Windows;
using FenteRia;

namespace Lego.Util
{
    public class XYStageLimitsMessage
    {
        private readonly RectangleD limit;

        public XYStageLimitsMessage(RectangleD rectangle)
        {
            this.limit = rectangle;
        }

        public RectangleD Limit
        {
            get { return this.limit; }
        }
    }
}
