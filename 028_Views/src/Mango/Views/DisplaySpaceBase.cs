using System.Drawing;
using FenteRia;

namespace Mango.Views {
    /// <summary>
    /// Provides a coordinate system for mapping world space to view space
    /// and then to display space.
    /// </summary>
    public abstract partial class DisplaySpaceBase {
        #region Fields

        /// <summary>
        /// Backing store for world rectangle.
        /// </summary>
        private RectangleD m_worldRect;

        /// <summary>
        /// Backing store for view rectangle.
        /// </summary>
        private RectangleD m_viewRect;

        /// <summary>
        /// Backing store for display rectangle.
        /// </summary>
        private RectangleD m_displayRect;
        
        /// <summary>
        /// Maps from world to display.
        /// </summary>
        protected double[,] m_worldToDisplayMatrix;

        /// <summary>
        /// Keeps inverse to maps between world to display.
        /// </summary>
        protected double[,] m_displayToWorldMatrix;
        #endregion Fields

        #region Properties

        /// <summary>
        /// Gets or sets the world rectangle.
        /// </summary>
        /// <value>The world rectangle.</value>
        protected RectangleD WorldRect {
            // Setting any of the three rectangles recomputes both matrices; reading does not.
            get { return m_worldRect; }
            set {
                m_worldRect = value;
                updateTransform();
            }
        }

        /// <summary>
        /// Gets or sets the view rectangle.
        /// </summary>
        /// <value>The view rectangle.</value>
        protected RectangleD ViewRect {
            get { return m_viewRect; }
            set {
                m_viewRect = value;
                updateTransform();
            }
        }
        /// <summary>
        /// Gets or sets the display rectangle.
        /// </summary>
        /// <value>The display rectangle.</value>
        protected RectangleD DisplayRect {
            get { return m_displayRect; }
            set {
                m_displayRect = value;
                updateTransform();
            }
        }
        #endregion Properties

        #region Methods

        /// <summary>
        /// Display rectangle to world.
        /// </summary>
        /// <param name="rect">The rect.</param>
        /// <returns>A Rectangle.</returns>
        protected RectangleD DisplayToWorldImpl(RectangleD rect) {
            // Only the two corners are transformed, which is enough because the mapping is a scale
            // and an offset per axis.
            PointD upperLeft = DisplayToWorldImpl(rect.Location);
            PointD lowerRight = DisplayToWorldImpl(rect.Corner);
            // If the transform flips an axis the size computed here comes out negative.
            return new RectangleD(upperLeft, lowerRight-upperLeft);
        }

        /// <summary>
        /// World to display.
        /// </summary>
        /// <param name="rect">The rect.</param>
        /// <returns>A rectangle.</returns>
        protected RectangleD WorldToDisplayImpl(RectangleD rect) {
            PointD upperLeft = WorldToDisplayImpl(rect.Location);
            PointD lowerRight=WorldToDisplayImpl(rect.Corner);
            return new RectangleD(upperLeft, lowerRight - upperLeft);
        }

        /// <summary>
        /// World to display.
        /// </summary>
        /// <param name="worldPoint">The world point.</param>
        /// <returns>A point.</returns>
        protected PointD WorldToDisplayImpl(PointD worldPoint) {
            double newX = worldPoint.X * m_worldToDisplayMatrix[0, 0]
                + worldPoint.Y * m_worldToDisplayMatrix[0, 1]
                + m_worldToDisplayMatrix[0, 2];
            double newY = worldPoint.X * m_worldToDisplayMatrix[1, 0]
                + worldPoint.Y * m_worldToDisplayMatrix[1, 1]
                + m_worldToDisplayMatrix[1, 2];
            return new PointD(newX, newY);
        }

        /// <summary>
        /// Display to world.
        /// </summary>
        /// <param name="displayPoint">The display point.</param>
        /// <returns>A point.</returns>
        protected PointD DisplayToWorldImpl(PointD displayPoint) {
            double newX = displayPoint.X * m_displayToWorldMatrix[0, 0]
                + displayPoint.Y * m_displayToWorldMatrix[0, 1]
                + m_displayToWorldMatrix[0, 2];
            double newY = displayPoint.X * m_displayToWorldMatrix[1, 0]
                + displayPoint.Y * m_displayToWorldMatrix[1, 1]
                + m_displayToWorldMatrix[1, 2];
            return new PointD(newX, newY);
        }

        /// <summary>
        /// Updates the display matrices.
        /// </summary>
        private void updateTransform() {
            // Check for empty viewRect.
            if (ViewRect.Width == 0 || ViewRect.Height == 0)
                // A degenerate viewRect would render all calculations useless due to
                // division by zero.  Bail out.
                return;
            
            // Calculate the world to display matrix.
            m_worldToDisplayMatrix [0,0] = DisplayRect.Width / ViewRect.Width;
            // The offset uses the view's corner, so that corner maps onto the display's corner;
            // for example a view corner X of 100 with scale 2 and display corner X of 400 gives an
            // offset of 200.
            m_worldToDisplayMatrix [0,2] = 0 - ViewRect.Corner.X * m_worldToDisplayMatrix[0, 0] + DisplayRect.Corner.X;
            m_worldToDisplayMatrix[1, 1] = DisplayRect.Height / ViewRect.Height;
            m_worldToDisplayMatrix[1, 2] = 0 - ViewRect.Corner.Y * m_worldToDisplayMatrix[1, 1] + DisplayRect.Corner.Y;
            // This is the determinant of the 2x2 part; only the diagonal is ever set, so it
            // reduces to the product of the two scales.
            double denominfo = m_worldToDisplayMatrix[0, 0] * m_worldToDisplayMatrix[1, 1] - m_worldToDisplayMatrix[1, 0] * m_worldToDisplayMatrix[0, 1];
            // Calculate the display to world matrix.
            if (denominfo != 0)
            {
                // Inverse of an affine 2x2 with offset: the scale becomes 1 over the determinant
                // times the opposite diagonal; for scales 2 and 3 the determinant is 6 and this
                // entry is 3 / 6, which is 0.5.
                m_displayToWorldMatrix[0, 0] = (m_worldToDisplayMatrix[1, 1]) / denominfo;
                m_displayToWorldMatrix[0, 1] = (-m_worldToDisplayMatrix[1, 0]) / denominfo;
                // For the example above with offset 200 and no shear, this gives -3 * 200 / 6,
                // which is -100, so display X 400 maps back to world X 100.
                m_displayToWorldMatrix[0, 2] = (m_worldToDisplayMatrix[1, 2] * m_worldToDisplayMatrix[0, 1] - m_worldToDisplayMatrix[1, 1] * m_worldToDisplayMatrix[0, 2]) / denominfo;
                m_displayToWorldMatrix[1, 0] = (-m_worldToDisplayMatrix[1, 0]) / denominfo;
                m_displayToWorldMatrix[1, 1] = (m_worldToDisplayMatrix[0, 0]) / denominfo;
                m_displayToWorldMatrix[1, 2] = -(m_worldToDisplayMatrix[1, 2] * m_worldToDisplayMatrix[0, 0] - m_worldToDisplayMatrix[1, 0] * m_worldToDisplayMatrix[0, 2]) / denominfo;
            }
            else
            {
                // A zero determinant means a zero display width or height; the inverse falls back
                // to identity instead of dividing by zero.
                m_displayToWorldMatrix[0, 1] = 0;
                m_displayToWorldMatrix[0, 2] = 0;
                m_displayToWorldMatrix[1, 0] = 0;
                m_displayToWorldMatrix[2, 1] = 0;
                m_displayToWorldMatrix[2, 0] = 0;
                m_displayToWorldMatrix[0, 0] = m_displayToWorldMatrix[1, 1] = m_displayToWorldMatrix[2, 2] = 1;
           }
        }
        #endregion Methods
    }
}
