using System.Drawing;

namespace Mango.Views {
    public partial class DisplaySpace {
        /// <summary>
        /// A space whose world, view and display rectangles are all empty until they are set.
        /// </summary>
        public DisplaySpace()
            : this(Rectangle.Empty, Rectangle.Empty, Rectangle.Empty) {
        }
    }
}
