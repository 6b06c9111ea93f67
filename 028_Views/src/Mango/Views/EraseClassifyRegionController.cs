using System.Windows.Forms;

namespace Mango.Views
{
    /// <summary>
    /// Implements the interface for the eraser tool.
    /// </summary>
    public class EraseClassifyRegionController : ManualClassificationRegionController
    {
        /// <summary>
        /// Constructs a new EraseClassifyRegionController instance.
        /// </summary>
        public EraseClassifyRegionController()
            : base(Cyvirel.ClassifierData.ClassInfo.CreateEraseClassInfo())
        {
            // A minimum region size of 1 lets even a very small eraser stroke count as a region.
            MIN_REGION_SIZE = 1;
        }

        #region Public Properties
        /// <summary>
        /// Gets the cursor that displays while the controller is active.
        /// </summary>
        public override System.Windows.Forms.Cursor Cursor
        {
            get { return System.Windows.Forms.Cursors.Cross; }
        }
        #endregion

        #region System.ICloneable Implementation
        /// <summary>
        /// Clones this EraseClassifyRegionController.
        /// </summary>
        /// <returns>Returns a deep copy.</returns>
        public override object Clone()
        {
            // A fresh eraser carries no state, so the clone is a new instance built on a new erase
            // class info.
            return new EraseClassifyRegionController();
        }
        #endregion

        #region Protected Methods
        /// <summary>
        ///  Indicates whether or not drawing, can occur.
        /// </summary>
        /// <returns>True if drawing is permitted, otherwise false.</returns>
        protected override bool CanDraw()
        {
            bool canDraw = ClassInfo != null || !ClassInfo.IsEraseClass;
            if (!canDraw)
            {
                DialogResult result = MessageBox.Show(CPTEXT.Static.msgObs_UseManualClassificationTools_WithSelectedClassification, 
                                                      CPTEXT.Static.msgObs_NoSelectedClassification, 
                                                      MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }

            return canDraw;
        }

        /// <summary>
        /// Gets the color to draw the line with as a function of the class.
        /// </summary>
        /// <returns>The color to draw the line.</returns>
        protected override System.Drawing.Color GetColorToDrawLine()
        {
            return System.Drawing.Color.Gray;
        }

        /// <summary>
        /// Makes a bitmap selecting an region based on the perimeter and sets the origin.
        /// </summary>
        /// <param name="perimeter">The collection of points that make up the perimeter.</param>
        /// <param name="bmp">The bitmap to receive the calculation.</param>
        /// <param name="origin">The origin of the points to receive the calculation.</param>
        protected override void MakeBitmapRegionImpl(System.Collections.Generic.List<System.Drawing.Point> perimeter, out System.Drawing.Bitmap bmp, out System.Drawing.Point origin)
        {
            // The stroke width comes from the current view width, so the erased band follows the
            // pen width at the current zoom.
            int penWidth = (int)ImageView.GetPenWidth(ImageView.Space.ViewRectangle.Width);
            // This makes a curve-shaped band along the stroke rather than a filled polygon, so the
            // eraser clears only what the pen passes over.
            ControllerHelper.CreateCurveRegionBitmap(perimeter, penWidth, out bmp, out origin);
        }
        #endregion	
    }
}
