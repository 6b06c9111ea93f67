using System.Drawing;
using FenteRia;

namespace Mango.Views {
    /// <summary>
    /// Provides a coordinate system for mapping world space to view space
    /// and then to display space.  This class uses Integers for geometric objects.
    /// </summary>
    public partial class DisplaySpace : DisplaySpaceBase {

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="DisplaySpace"/> class.
        /// </summary>
        /// <param name="worldRect">World rectangle.</param>
        /// <param name="viewRect">View rectangle.</param>
        /// <param name="displayRect">Display rectangle.</param>
        public DisplaySpace(Rectangle worldRect, Rectangle viewRect, Rectangle displayRect) {
            // Each assignment recomputes the transforms, so the matrices are only consistent after
            // all three have been set.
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
        public Rectangle WorldRectangle {
            // The stored rectangle is double based; reading it back converts through ToRectangle.
            get { return WorldRect.ToRectangle; }
            set { WorldRect = new RectangleD(value); }
        }

        /// <summary>
        /// Gets or sets the view rectangle.
        /// </summary>
        /// <value>The view rectangle.</value>
        public Rectangle ViewRectangle {
            get { return ViewRect.ToRectangle; }
            set { ViewRect = new RectangleD(value); }
        }

        /// <summary>
        /// Gets or sets the display rectangle.
        /// </summary>
        /// <value>The display rectangle.</value>
        public Rectangle DisplayRectangle {
            get { return DisplayRect.ToRectangle; }
            set { DisplayRect = new RectangleD(value); }
        }
        #endregion Properties

        #region Methods

        /// <summary>
        /// Display to world.
        /// </summary>
        /// <param name="rect">The rectangle.</param>
        /// <returns>A rectangle.</returns>
        public Rectangle DisplayToWorld(Rectangle rect) {
            // Converting to and from integers can lose fractions, so a round trip through world
            // and display need not return the starting rectangle.
            return DisplayToWorldImpl(new RectangleD(rect)).ToRectangle;
        }

        /// <summary>
        /// Display to world.
        /// </summary>
        /// <param name="displayPoint">The display point.</param>
        /// <returns>A point.</returns>
        public Point DisplayToWorld(Point displayPoint) {
            // Result precision is limited by the integer Point returned.
            return DisplayToWorldImpl(new PointD(displayPoint)).ToPoint;
        }

        /// <summary>
        /// World to display.
        /// </summary>
        /// <param name="rect">The rectangle.</param>
        /// <returns>A rectangle.</returns>
        public Rectangle WorldToDisplay(Rectangle rect) {
            return WorldToDisplayImpl(new RectangleD(rect)).ToRectangle;
        }

        /// <summary>
        /// World to display.
        /// </summary>
        /// <param name="worldPoint">The world point.</param>
        /// <returns>A point.</returns>
        public Point WorldToDisplay(Point worldPoint) {
            return WorldToDisplayImpl(new PointD(worldPoint)).ToPoint;
        }
        #endregion Methods
    }
}
