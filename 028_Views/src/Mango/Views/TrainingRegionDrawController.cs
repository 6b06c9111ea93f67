/*
 * Specializes the region drawing controller for training regions. Each drawn region is wrapped
 * with the current ClassInfo and stored in the training regions of the view's snapshot data, and
 * lines are drawn in that class's color. Drawing is refused with an information message while no
 * class is chosen. Nothing is read or stored while the view has no snapshot data.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Linq;  // .first, .where

using Mango;
using Mango.Data;
using Region = Mango.Data.Region;
using Cyvirel.ClassifierData;


namespace Mango.Views
{
    public class TrainingRegionDrawController : RegionCollectionDrawController<TrainingRegion, TrainingRegionCollection>
    {
        public TrainingRegionDrawController( ClassInfo info )
        {
            ClassInfo = info;
        }

        public ClassInfo ClassInfo { get; set; }

        public override Cursor Cursor
        {
            get { return Cursors.Default; }
        }

        public override object Clone()
        {
            // Only ClassInfo is passed to the new controller.
            TrainingRegionDrawController controller = new TrainingRegionDrawController( ClassInfo );
            return controller;
        }

        protected override bool CanDraw()
        {
            bool canDraw = ClassInfo != null;
            // The message is only informational; the caller learns of the refusal from the false
            // return value.
            if ( !canDraw )
            {
                DialogResult r = MessageBox.Show( "Please select a classification.\nRegions who do not have a classification will not be saved into a Training range.", "Potential Problem", MessageBoxButtons.OK, MessageBoxIcon.Information );
            }
            return canDraw;
        }

        protected override TrainingRegion GetTypedRegion( Region r )
        {
            return new TrainingRegion( r, ClassInfo );
        }

        protected override TrainingRegionCollection GetRegionCollection()
        {
            // Without a snapshot there is no collection, so null is returned here and the matching
            // setter does nothing.
            if ( m_view.SnapshotData == null )
            return null;

            return m_view.SnapshotData.TrainingRegions;
        }

        protected override void SetRegionCollection( TrainingRegionCollection c )
        {
            if ( m_view.SnapshotData == null )
            return;

            m_view.SnapshotData.TrainingRegions = c;
        }

        protected override void MakeBitmapRegionImpl( List<Point> perimeter, out Bitmap bmp, out Point origin )
        {
            ControllerHelper.CreateFilledRegionBitmap( perimeter, out bmp, out origin );
        }

        protected override Color GetColorToDrawLine()
        {
            return ClassInfo.Color;
        }
    } // end-class
}
