/*
 * Lets the user drag a snapshot's preview region across the image with the left mouse button.
 * Holding Control instead starts a control-key move that this class only tracks. MouseDown decides
 * the mode and raises ActiveRegionsChanged. MouseMove shifts the region by the mouse movement in
 * world coordinates, keeping it inside the image. MouseUp ends either mode and raises
 * PreviewRegionChangesCompleted so listeners can react once the change is finished.
 */
namespace Mango.Views
{
  using System;
  using System.Windows.Forms;
  using System.Drawing;
  using Mango.Data;
  using FenteRia;
  using Mango.Widgets;

  public abstract class PreviewPanController : ViewController
  {
    private bool m_pan;
    private bool m_controlKeyMove = false;
    private Point m_mouseStart;
    private bool m_firstTime = true;
    
    //-------------------------------------------------------------------
    protected PreviewPanController()
    {
    }

    //---------------------------------------------------------------------------------
    protected bool PanningPreviewRegion
    {
      get { return m_pan; }
    }

    private void SetPanningPreviewRegion(bool value)
    {
      m_pan = value;
    }

    protected bool IsControlKeyMove
    {
      get { return m_controlKeyMove; }
    }
    private void UpdateControlKeyMove(bool value)
    {
      m_controlKeyMove = value;
    }

    private bool ValidPreviewResult()
    {
      return ((ImageView.Data != null) && (ImageView.Data.PreviewResult != null));
    }

    //---------------------------------------------------------------------------------
    public override bool FilterMouseMove
    {
      get
      {
        return false;
      }
    }

    //-------------------------------------------------------------------
    protected override void MouseDown(MouseEventArgs e)
    {
      // Both mode flags are cleared on every left press, so no mode from an earlier drag carries
      // over.
      if(e.Button == MouseButtons.Left)
      {
        var view = ImageView;

        this.UpdateControlKeyMove(false);
        SetPanningPreviewRegion(false);

        // Control takes priority over the region hit test. Pressing Control on the region does not
        // start panning.
        if (MouseKeys.Include(Keys.Control))
        {
          UpdateControlKeyMove(true);
          UpdateCursor(e);

          view.Data.FieldVanChanged(new FieldVanChangeType(Changes.ActiveRegionsChanged));
        }
        else if (MouseOnActiveRegion(e.Location))
        {
          // The start point is stored in world coordinates, so the drag offsets below match the
          // region's own coordinates.
          m_mouseStart = view.Space.DisplayToWorld(e.Location);
          SetPanningPreviewRegion(true);
          m_firstTime = true;

          view.Data.FieldVanChanged(new FieldVanChangeType(Changes.ActiveRegionsChanged));
        } 
      }
    }

    //-------------------------------------------------------------------
    protected override void MouseMove(MouseEventArgs e)
    {
      // When no button is held, only the cursor shape is updated.
      if (MouseButtons.None == e.Button)
      {
        UpdateCursor(e);
      }
      else if(e.Button == MouseButtons.Left && PanningPreviewRegion && this.Active)
      {
        var view = this.ImageView;
        if (null == view)
        {
          return;
        }

        var space = view.Space;
        if( space.DisplayRectangle.Contains(e.Location))
        {
          if (!m_firstTime)
              {
                m_firstTime = true;
                m_mouseStart = e.Location;
                return;
              }
              var currentMousePoint = space.DisplayToWorld(e.Location);
              // The offset is the mouse movement in world units since the last step. For example,
              // a start of (100,100) and a current point of (110,95) give (10,-5), which moves a
              // region at (50,50) to (60,45).
              var diff = currentMousePoint - m_mouseStart.ToSize();

              var prevRegion = view.Data.PreviewResult.PreviewRegion.Region;
              var point = prevRegion.Origin + diff.ToSize();

              var previewBoundary = view.Data.GetCubeInfo().ImageSize;

              // The target is limited to the image rectangle, so the region cannot be dragged off
              // the image.
              prevRegion.MoveToConstrained(point, new Rectangle(Point.Empty, previewBoundary));

              ImageView.Draw();
              // The start point moves forward each step, so the next offset is measured from the
              // current position and not from the original press.
              m_mouseStart = currentMousePoint;
        }
      }
      else
      {
        m_firstTime = false;
      }
    }

    //-------------------------------------------------------------------
    protected override void MouseUp(MouseEventArgs e)
    {
      // A control-key move ends only while a preview result exists. A pan always ends here.
      if (PanningPreviewRegion || (IsControlKeyMove && ImageView.Data.PreviewResult != null))
      {
        SetPanningPreviewRegion(false);
        UpdateControlKeyMove(false);

        ImageView.Data.FieldVanChanged(new FieldVanChangeType(Changes.PreviewRegionChangesCompleted));
      }
    }

    //-------------------------------------------------------------------
    protected  void UpdateCursor(MouseEventArgs e)
    {
      // The move cursor means a press here would start a pan. Holding Control turns it off,
      // matching the priority in MouseDown.
      if (MouseOnActiveRegion(e.Location) && !MouseKeys.Include(Keys.Control))
      {
        FireUpdateCursorEvent(Cursors.SizeAll);
      }
      else
      {
        FireUpdateCursorEvent(null);
      }
    }

    private bool MouseOnActiveRegion(Point location)
    {
      if (!ValidPreviewResult())
      {
        return false;
      }

      // The display point is converted to world coordinates before testing it against the region's
      // bounding rectangle.
      return ImageView.Data.PreviewResult.PreviewRegion.Region.BoundingRect.Contains(ImageView.Space.DisplayToWorld(location));
    }  
  }
}
