using System.Windows.Forms;
using Mango.Data;
using Cyvirel.ClassifierData;
using Cyvirel.ImageMath;
using FenteRia;
using System.Collections.Generic;
using System.Drawing;

namespace Mango.Views
{
    /// <summary>
    /// Implements drawing edit regions.
    /// </summary>
    public class EditRegionDrawController : RegionCollectionDrawController<EditRegion, EditRegionCollection>
    {
        /// <summary>
        /// Constructs a new EditRegionDrawController instance.
        /// </summary>
        /// <param name="info">The information about the class that the regions will reclassify as.</param>
        /// <param name="classInfoIndex">The index of the info in the current list of class infos.</param>
        /// <param name="stepID">The id of the step that will be created as a result of executing edit regions.</param>
        public EditRegionDrawController(ClassInfo info, byte classInfoIndex, string stepID)
        {
            // ClassInfo may be null here. CanDraw later blocks drawing in that case, but
            // GetColorToDrawLine and GetTypedRegion read it without a check.
            ClassInfo = info;
            SetClassInfoIndex(classInfoIndex);
            SetStepID(stepID);
        }

        #region Public Properties
        /// <summary>
        /// Gets the cursor that displays while the controller is active.
        /// </summary>
        public override System.Windows.Forms.Cursor Cursor
        {
            get { return System.Windows.Forms.Cursors.Default; }
        }

        /// <summary>
        /// Gets or sets the class info for the class that will end up being reclassified as.
        /// </summary>
        public ClassInfo ClassInfo
        {
            get { return m_classInfo; }
            set { m_classInfo = value; }
        }
        #endregion

        #region Private Properties
        /// <summary>
        /// Gets the index of the class info for the class that will end up being reclassified as.
        /// </summary>
        private byte ClassInfoIndex
        {
            get { return m_classInfoIndex; }
        }

        /// <summary>
        /// Gets the id of the step to be created as a result of executing edit regions.
        /// </summary>
        private string StepID
        {
            get { return m_stepID; }
        }

        /// <summary>
        /// Sets the index of the class info for the class that will end up being reclassified as.
        /// </summary>
        private void SetClassInfoIndex(byte classInfoIndex)
        {
            this.m_classInfoIndex = classInfoIndex;
        }

        /// <summary>
        /// Sets the id of the step to be created as a result of executing edit regions.
        /// </summary>
        private void SetStepID(string stepID)
        {
            this.m_stepID = stepID;
        }
        #endregion

        #region System.ICloneable Implementation
        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns>Returns a deep copy of this</returns>
        public override object Clone()
        {
            // Builds a new controller from the same class info reference, index and step id; the
            // ClassInfo object itself is shared with the clone.
            return new EditRegionDrawController(ClassInfo, ClassInfoIndex, StepID);
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// Perform cleanup after finishing region drawing.
        /// </summary>
        /// <param name="r">The region returned.</param>
        protected override void FinishRegionDrawing(Mango.Data.Region r)
        {
            base.FinishRegionDrawing(r);
            // Must run after the base finishes drawing, so the region just drawn is already in the
            // snapshot's edit region collection when the edits are applied.
            AddActionToUndoQueue();
        }

        /// <summary>
        ///  Indicates whether or not drawing, can occur.
        /// </summary>
        /// <returns>True if drawing is permitted (there is a valid classification), otherwise false.</returns>
        protected override bool CanDraw()
        {
            // A message box tells the user to pick a classification first; the result is not used.
            bool canDraw = (ClassInfo != null);
            if (!canDraw)
            {
                DialogResult result = MessageBox.Show(CPTEXT.Static.msgObs_UseManualClassificationTools, CPTEXT.Static.msgObs_NoCurrentClassification, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }

            return canDraw;
        }

        /// <summary>
        /// Gets the color to draw the line with as a function of the class.
        /// </summary>
        /// <returns>The color to draw the line.</returns>
        protected override System.Drawing.Color GetColorToDrawLine()
        {
            return ClassInfo.Color;
        }

        /// <summary>
        /// Gets the region cast in its strongest type.
        /// </summary>
        /// <param name="r">The region to cast.</param>
        /// <returns>The strongly typed region.</returns>
        protected override EditRegion GetTypedRegion(Mango.Data.Region r)
        {
            return new EditRegion(r, ClassInfo);
        }

        /// <summary>
        /// Gets the region collection from the view.
        /// </summary>
        /// <returns>The region collection from the view.</returns>
        protected override EditRegionCollection GetRegionCollection()
        {
            // With no snapshot loaded, both accessors do nothing: the getter returns null and the
            // setter drops the collection.
            return (m_view.SnapshotData != null) ? m_view.SnapshotData.EditRegions : null;
        }

        /// <summary>
        /// Sets the region collection in the view.
        /// </summary>
        /// <param name="c">The collection to set.</param>
        protected override void SetRegionCollection(EditRegionCollection c)
        {
            if (m_view.SnapshotData != null) m_view.SnapshotData.EditRegions = c;
        }

        /// <summary>
        /// Makes a bitmap selecting an region based on the perimeter and sets the origin.
        /// </summary>
        /// <param name="perimeter">The collection of points that make up the perimeter.</param>
        /// <param name="bmp">The bitmap to receive the calculation.</param>
        /// <param name="origin">The origin of the points to receive the calculation.</param>
        protected override void MakeBitmapRegionImpl(List<Point> perimeter, out Bitmap bmp, out Point origin)
        {
            ControllerHelper.CreateFilledRegionBitmap(perimeter, out bmp, out origin);
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Applies the edit regions to a copy of the classification and adds the resulting cart.
        /// </summary>
        private void AddActionToUndoQueue()
        {
            SnapshotVan vanTemp = m_view.SnapshotData;
            // With no snapshot or no edit regions there is nothing to apply, and the collection is
            // left unchanged.
            if (vanTemp == null || vanTemp.EditRegions == null) return;
           
            // apply these edit regions to a fresh object         
            ClassifyResult result = vanTemp.GetClassifyResult();
            // The class map is copied, so painting the regions never changes the classify result
            // held by the snapshot; the copy becomes the new cart.
            byte[,] destMap = null; 
            General.Copy(ref destMap, result.m_classMap);
            ClassifyResult destResult = new ClassifyResult(destMap, result.ClassInfoList);
            foreach (EditRegion er in vanTemp.EditRegions)
            {
                // Every region stamps the same class index, so all regions in the collection take
                // the class this controller was built with.
                ControllerHelper.AddRegionToMask(destResult.m_classMap, er, ClassInfoIndex);
            }

            // clear edit regions
            vanTemp.EditRegions.RemoveAllRegions();

            // add the new cart
            if (StepID != string.Empty)
            {
                //need to configure the cart
                vanTemp.InvalidateStep(StepID);
                // The step is invalidated and the snapshot rolled back before the new cart is
                // added, so the cart sits on a state that no longer holds that step's earlier
                // results.
                vanTemp.RollbackToValid();

                // The class objects are rebuilt from the edited map so they agree with the new
                // classification.
                DataCart fbTemp = new DataCart(destResult, ClassObjectHelpers.MakeClassObjects(destResult, 1, 0));

                // add the new cart
                fbTemp.CreatedBy = StepID;
                vanTemp.AddCart(fbTemp);
            }
        }
        #endregion

        #region Private fields
        private ClassInfo m_classInfo;
        private byte m_classInfoIndex;
        private string m_stepID; // The id of the step to be updated based on the results of the manual classification.
        #endregion
    }
}
