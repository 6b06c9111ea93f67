using FenteRia;

namespace Mango.Views {
    /// <summary>
    /// Provides a coordinate system for mapping world space to view space
    /// and then to display space.  This class uses doubles for geometric objects.
    /// </summary>
    public class DisplaySpaceD : DisplaySpaceBase {

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="DisplaySpaceD"/> class.
        /// </summary>
        /// <param name="worldRect">World rectangle.</param>
        /// <param name="viewRect">View rectangle.</param>
        /// <param name="displayRect">Display rectangle.</param>
        public DisplaySpaceD(RectangleD worldRect, RectangleD viewRect, RectangleD displayRect) {
            // Same order rule as the integer space: all three rectangles must be set before the
            // mapping is meaningful.
            WorldRectangle = worldRect;
            ViewRectangle = viewRect;
            DisplayRectangle = displayRect;
        }
        #endregion Construction

        #region Properties

        /// <summary>
        /// Gets or sets the world rectangle.
        /// </summary>
        /// <value>The world rectangle.</value>
        public RectangleD WorldRectangle {
            // Unlike the integer space, values pass through without rounding.
            get { return WorldRect; }
            set { WorldRect = value; }
        }

        /// <summary>
        /// Gets or sets the view rectangle.
        /// </summary>
        /// <value>The view rectangle.</value>
        public RectangleD ViewRectangle {
            get { return ViewRect; }
            set { ViewRect = value; }
        }

        /// <summary>
        /// Gets or sets the display rectangle.
        /// </summary>
        /// <value>The display rectangle.</value>
        public RectangleD DisplayRectangle {
            get { return DisplayRect; }
            set { DisplayRect = value; }
        }
        #endregion Properties

        #region Methods

        /// <summary>
        /// Display to world.
        /// </summary>
        /// <param name="displayRect">The rectangle.</param>
        /// <returns>A rectangle.</returns>
        public RectangleD DisplayToWorld(RectangleD displayRect) {
            // No integer rounding is applied, so results keep their fractions.
            return DisplayToWorldImpl(displayRect);
        }

        /// <summary>
        /// Display to world.
        /// </summary>
        /// <param name="displayPoint">The display point.</param>
        /// <returns>A point.</returns>
        public PointD DisplayToWorld(PointD displayPoint) {
            // Suited to exact round trips where the integer space would snap to whole pixels.
            return DisplayToWorldImpl(displayPoint);
        }

        /// <summary>
        /// World to display.
        /// </summary>
        /// <param name="rect">The rectangle.</param>
        /// <returns>A rectangle.</returns>
        public RectangleD WorldToDisplay(RectangleD rect) {
            // The result size can be negative if the transform flips an axis.
            return WorldToDisplayImpl(rect);
        }

        /// <summary>
        /// World to display.
        /// </summary>
        /// <param name="worldPoint">The world point.</param>
        /// <returns>A point.</returns>
        public PointD WorldToDisplay(PointD worldPoint) {
            // Direct access to the shared implementation.
            return WorldToDisplayImpl(worldPoint);
        }
        #endregion Methods
    }
}
