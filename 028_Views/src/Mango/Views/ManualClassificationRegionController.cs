/*
 * Drawing controller that lets the user outline regions tagged with one class. Each closed outline
 * becomes a ClassificationRegion for the current ClassInfo, drawn in that class's colour. The
 * regions are read from and stored into the view's snapshot data. Drawing is refused with a
 * message box when no class is set.
 */
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using Mango.Data;
using Cyvirel.ClassifierData;

namespace Mango.Views
{
	public class ManualClassificationRegionController : RegionCollectionDrawController<ClassificationRegion,ClassificationRegionCollection>
	{

		public ManualClassificationRegionController( ClassInfo classInfo )
		{
			this.ClassInfo = classInfo;
		}

		public ClassInfo ClassInfo
		{
			get{ return m_className; }
			set{ m_className = value; }
		}

		ClassInfo m_className;

		public override System.Windows.Forms.Cursor Cursor
		{
			get{ return Cursors.Default; }
		}

		/// <summary>
		/// The clone shares the same ClassInfo object.
		/// </summary>
		public override object Clone()
		{
			return new ManualClassificationRegionController( ClassInfo );
		}

		/// <summary>
		/// A null ClassInfo means no class is enabled, so the user is told and drawing does not
		/// start.
		/// </summary>
		protected override bool CanDraw()
		{
			if( ClassInfo == null )
			{
				MessageBox.Show( "No classes are enabled to draw on.", StringResources.GetString( 311633414 ),
					MessageBoxButtons.OK, MessageBoxIcon.Asterisk );
				return false;
			}
			return true;
		}

		protected override ClassificationRegion GetTypedRegion( Region r )
		{
			return new ClassificationRegion( r, this.ClassInfo );
		}

		/// <summary>
		/// With no snapshot data there is no collection to read, so this returns null.
		/// </summary>
		protected override ClassificationRegionCollection GetRegionCollection()
		{
			if( m_view.SnapshotData == null )
				return null;
			return m_view.SnapshotData.ClassificationRegions;
		}

		/// <summary>
		/// With no snapshot data the collection is dropped and is not stored.
		/// </summary>
		protected override void SetRegionCollection( ClassificationRegionCollection c )
		{
			if( m_view.SnapshotData != null )
				m_view.SnapshotData.ClassificationRegions = c;
		}

		/// <summary>
		/// This reads ClassInfo.Color, so ClassInfo must be non-null here.
		/// </summary>
		protected override System.Drawing.Color GetColorToDrawLine()
		{
			return ClassInfo.Color;
		}

		protected override void MakeBitmapRegionImpl( List<System.Drawing.Point> perimeter, out 
			System.Drawing.Bitmap bmp, out System.Drawing.Point origin )
		{
			ControllerHelper.CreateFilledRegionBitmap( perimeter, out bmp, out origin );
		}
	}
}
