using FenteRia;
using Mango.Data;
using Norvevik.Data;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace Mango.Views
{
    // ViewBase is the base class for views. A view is a visual representation of some DataEntry.
    // It typically has ViewSettings and a ViewController, but neither of those are required.
    // Subclasses typically override the ShowContextMenu() and InstallViewType() methods.
    public class ViewBase : UserControl
    {
        //
        // Events:
        //

        // Notification that the view has been clicked. Useful for external indicators of active views.
        public event Action<ViewBase> ClickNotifyEvent;
        public event ViewEditorClickedHandler ViewEditorClickedEvent;
        public delegate void ViewEditorClickedHandler();

        //
        // Construction:
        //

        public ViewBase()
        {
            this.InitializeComponent();
            this.FileNameLabel = string.Empty;
        }

        //
        // Properties:
        //

        // Get the data from our entry.
        public FieldVan Data
        {
            get { return this.DataEntry?.Data; }
        }

        public SnapshotVan SnapshotData
        {
            get { return this.Data as SnapshotVan; }
        }

        public ViewController Controller
        {
            get { return m_controller; }
            set
            {
                // The old controller is detached and unlinked before the new one is set, so
                // RemoveController still sees the outgoing controller in m_controller.
                if (m_controller != null)
                {
                    this.RemoveController();
                    m_controller.View = null;
                }

                m_controller = value;
                if (m_controller != null)
                {
                    m_controller.View = this;
                    this.AttachController();
                }
            }
        }

        public ViewSettings Settings
        {
            get { return m_viewSettings; }
        }

        public virtual FieldVanListEntry DataEntry
        {
            get { return m_dataEntry; }
            set { m_dataEntry = value; }
        }

        public virtual SnapshotVanListEntry SnapshotDataEntry
        {
            get { return this.DataEntry as SnapshotVanListEntry; }
        }

        // Make this image the focused one.
        public virtual bool GrabFocus
        {
            set { }
        }

        protected virtual ViewSettings.ViewType ViewType
        {
            get { throw new Exception("need ViewType"); }
        }

        public ISelection SelectionManager
        {
            get { return m_selectionManager; }
            set { m_selectionManager = value;  }
        }

        protected ViewSettings.ViewType SettingsType
        {
            get { return this.Settings.CurrentType; }
        }

        public bool ShowFileNameLabel
        {
            set
            {
                // The panel takes the whole control height when the caption is hidden, and the
                // height minus the label height when it is shown.
                int height = value ? m_labelFileName.Height : 0;
                m_containingPanel.Height = this.Height - height;
                m_labelFileName.Visible = value;
            }
        }

        protected string FileNameLabel
        {
            set
            {
                // The base constructor sets this property after InitializeComponent, and the null
                // check guards any call made before the label exists.
                if (m_labelFileName != null)
                {
                    m_labelFileName.Text = value;
                    if (!string.IsNullOrEmpty(value))
                    {
                        // x coordinate is affected by the string length (which isn't known until the point where we set the text)
                        // so we need to set the label location after it has been created.
                        int x = m_containingPanel.Location.X + m_containingPanel.Width / 2;
                        Point labelLoc = m_labelFileName.Location;
                        labelLoc.X = x - m_labelFileName.Width / 2;
                        m_labelFileName.Location = labelLoc;
                    }
                }
            }
        }

        //
        // Event handlers:
        //

        protected void OnEditViewMenuClick(Object sender, EventArgs e)
        {
            if (ViewEditorClickedEvent != null)
            {
                ViewEditorClickedEvent();
            }
        }

        //
        // Public methods:
        //

        // Override in subclass if needed.
        protected virtual void AttachController() { }
        protected virtual void RemoveController() { }

        // Draws using existing objects. Does not recreate the objects.
        public virtual void Draw() { }

        // Draws a set of polygon(s) (list of points around the closed border of one or more regions)
        // onto the current object
        public virtual void DrawLines(List<Point> perimeter, Color color) { }

        protected virtual void ShowMenu(ContextMenuStrip menu, Point location) { }

        // Called by Controller when right-clicked on.
        public virtual void ShowContextMenu(Point location) { }

        // Attach settings object, switching events on and off as needed. If null, detach.
        public virtual void AttachSettings(ViewSettings settings)
        {
            // Re-attaching the same object is a no-op. This avoids double-subscribing the handlers
            // and a redundant redraw.
            if (settings == m_viewSettings)
                return;

            if (m_viewSettings != null)
            {
                m_viewSettings.ViewTypeChangedEvent -= this.OnViewTypeChanged;
                m_viewSettings.ViewSettingsChangedEvent -= this.OnViewSettingsChanged;
            }

            m_viewSettings = settings;
            if (m_viewSettings != null)
            {
                m_viewSettings.ViewSettingsChangedEvent += this.OnViewSettingsChanged;
                m_viewSettings.ViewTypeChangedEvent += this.OnViewTypeChanged;
            }

            // Runs on every attach or detach, including null during Dispose. Drawing happens only
            // once an entry is present.
            this.PrepareForInitialShowing();
            if (this.DataEntry != null)
                this.InstallAndDrawView();
        }

        //
        // Protected/private methods:
        //

        // Fires only when the type changes from this object's type.
        protected void OnViewTypeChanged(object sender)
        {
            this.InstallAndDrawView();
        }


        // For the time being in most cases we will just reinstall settings any time any setting is changed.
        // Overrides can be used to be more discriminate.
        protected void OnViewSettingsChanged(object sender, ViewChangeInfo changeInfo)
        {
            // Rebind to our new settings in case our object has been replaced.
            if ((changeInfo & ViewChangeInfo.evci_NewSettingsObject) == ViewChangeInfo.evci_NewSettingsObject)
            {
                // The result is ignored because Draw follows unconditionally.
                bool bUnused = this.InstallViewType();
                this.Draw();
            }
        }

        // Install the view type in the case that it is our type and we actually have data to work with.
        // Typically called at either the point at which settings are attached or at the time that we actually
        // have a data item.
        protected void InstallAndDrawView()
        {
            // Views whose type is not the current one stay untouched. The ViewType getter of the
            // base throws, so subclasses must override it before settings with an entry are
            // attached.
            if (this.Settings == null || this.Settings.CurrentType != this.ViewType)
                return;

            this.InstallViewType();
            this.Draw();
        }

        protected virtual IViewSettings ActiveSettings
        {
            get { throw new NotImplementedException("must derive ActiveSettings property"); }
        }

        // Sets objects in the view appropriate to the type the user has chosen. This is to be overridden in
        // derived classes. The derived class should first check to make sure it should be using the information
        // using the answer to Settings.CurrentType(), and if so install it and return true. Otherwise
        // it should return false.
        public virtual bool InstallViewType()
        {
            throw new NotImplementedException("subclass of ViewBase must override");
        }

        protected virtual void PrepareForInitialShowing() { }

        // Notify view manager that the view has been clicked.
        protected void FireClickNotifyEvent()
        {
            // The event is read twice, so a handler removed between the check and the call could
            // leave it null.
            if (this.ClickNotifyEvent != null)
                this.ClickNotifyEvent(this);
        }

        protected override void Dispose(bool disposing)
        {
            // Clearing the entry before detaching settings means AttachSettings(null) finds no
            // entry and draws nothing while disposing.
            if (disposing)
            {
                this.DataEntry = null;
                this.AttachSettings(null);
                components?.Dispose();
                base.Dispose(disposing);
            }
        }

        void InitializeComponent()
        {
            this.m_labelFileName = new Label();
            this.m_containingPanel = new Panel();
            this.SuspendLayout();
            //
            // m_labelFileName
            //
            this.m_labelFileName.Anchor = AnchorStyles.Bottom;
            this.m_labelFileName.AutoSize = true;
            this.m_labelFileName.Location = new Point(78, 227);
            this.m_labelFileName.Name = "m_labelFileName";
            this.m_labelFileName.Size = new Size(77, 13);
            this.m_labelFileName.TabIndex = 2;
            this.m_labelFileName.Text = "FileNameLabel";
            //
            // m_containingPanel
            //
            this.m_containingPanel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.m_containingPanel.Location = new Point(0, 0);
            this.m_containingPanel.Margin = new Padding(2);
            this.m_containingPanel.Name = "m_containingPanel";
            this.m_containingPanel.Size = new Size(225, 225);
            this.m_containingPanel.TabIndex = 3;
            //
            // ViewBase
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.m_containingPanel);
            this.Controls.Add(this.m_labelFileName);
            this.Margin = new Padding(2);
            this.Name = "ViewBase";
            this.Size = new Size(225, 244);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #region Fields

        protected ViewSettings m_viewSettings;
        protected ViewController m_controller;
        FieldVanListEntry m_dataEntry;
        private ISelection m_selectionManager = null;
        private System.ComponentModel.IContainer components = null;
        Label m_labelFileName;
        protected Panel m_containingPanel;
        #endregion
    }

    // Abstract ViewController supports click-tracked features.
    public abstract class ViewController : ICloneable
    {
        //
        // Events:
        //

        public event Action<Cursor> CursorChangedEvent;

        //
        // Properties:
        //

        // Return the cursor to use while over the view.
        abstract public Cursor Cursor { get; }

        // Used to determine if the control is active; this is true while the user holds the mouse down if it was pressed on this view.
        protected bool Active
        {
            get { return m_active; }
        }

        private void SetActive(bool active)
        {
            m_active = active;
        }

        // Used after the view has repointed us to a new view.
        public ViewBase View
        {
            set { m_view = value; }
        }

        // Get the image view if that is our view.
        public ImageView ImageView
        {
            get { return this.m_view as ImageView; }
        }

        // Get the table view if that is our view.
        public TableView TableView
        {
            get { return this.m_view as TableView; }
        }

        // Default is to filter, but some tools may be mouse-move-only and want to handle
        // out of region events.
        public virtual bool FilterMouseMove
        {
            get { return true; }
        }

        //
        // Event handlers:
        //

        // Called by the view when the mouse is pressed. We do the button check and then
        // dispatch the call if appropriate.
        public virtual void OnMouseDown(object sender, MouseEventArgs e)
        {
            // m_view must be set before any mouse event arrives; these handlers dereference it
            // without a null check, unlike OnMouseWheel.
            if (this.m_view.Data == null)
                return;

            // A right button opens the menu without activating, so no MouseUp or MouseDoubleClick
            // dispatch follows it.
            if (e.Button == MouseButtons.Right)
            {
                this.m_view.ShowContextMenu(new Point(e.X, e.Y));
                return;
            }

            this.SetActive(true);
            this.MouseDown(e);
        }

        // Called by the view when the mouse is moved. We just dispatch here.
        public void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (this.m_view.Data == null)
                return;

            // With filtering on, moves are passed on only between a left or middle press on this
            // view and its release.
            if (this.FilterMouseMove && !this.Active)
                return;

            this.MouseMove(e);
        }

        // Called by the view when the mouse is released. We do the button check and then
        // dispatch the call if appropriate.
        public void OnMouseUp(object sender, MouseEventArgs e)
        {
            if (this.m_view.Data == null)
                return;

            // MouseUp reaches the subclass only if the press began here, and active is cleared
            // after the call so the handler still sees Active as true.
            if (this.Active)
            {
                this.MouseUp(e);
                this.SetActive(false);
            }
        }

        public void OnMouseEnter(object sender, EventArgs e)
        {
            this.MouseEnter(e);
        }

        public void OnMouseLeave(object sender, EventArgs e)
        {
            this.MouseLeave(e);
        }

        public void OnMouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (this.m_view.Data == null)
                return;

            // A double click is dispatched only while active, and it ends the active state just as
            // a release does.
            if (this.Active)
            {
                this.MouseDoubleClick(e);
                this.SetActive(false);
            }
        }

        public void OnMouseWheel(object sender, MouseEventArgs e)
        {
            if (this.m_view != null && this.m_view.Data != null)
            {
                this.MouseWheel(e);
            }
        }

        //
        // Overrides:
        //

        // These method can be overridden by a controller for implementation.
        protected virtual void MouseEnter(EventArgs e) { }
        protected virtual void MouseLeave(EventArgs e) { }

        // The standard +/- zoom. Thus decided to be a class-wide feature for now.
        // If not wanted in a derived class then the base MouseWheel method on should be overridden.
        protected virtual void MouseWheel(MouseEventArgs e)
        {
            bool zoomIn = e.Delta > 0;
            // Zooming applies only to an ImageView; for any other view type nothing happens.
            ImageView iview = this.ImageView;
            if (iview == null)
                return;
            Point zoomPoint = iview.Space.DisplayToWorld(e.Location);
            Zoom(zoomIn, zoomPoint);
        }

        protected void Zoom(bool zoomIn, Point zoomPoint)
        {
            ImageView iview = this.ImageView;
            if (iview == null)
                return;

            DisplaySpace space = iview.Space;
            Rectangle viewRect = space.ViewRectangle;
            Zoom(ref viewRect, zoomIn, space.WorldRectangle, zoomPoint);
            // Assigning Space back to the view happens only on a real change, so a zoom at the
            // limits causes no redraw.
            if (viewRect != space.ViewRectangle)
            {
                space.ViewRectangle = viewRect;
                iview.Space = space;
            }
        }

        // For now only updating via the wheel. Other methods of updating could be added.
        void Zoom(ref Rectangle viewRect, Boolean zoomIn,
                                Rectangle worldRect, Point zoomPoint)
        {
            // The image size changes by this multiple after one application of the wheel.
            double sizeMultiple = zoomIn ? 0.8333333333333334 : 1.2;
            Point oldLocation = viewRect.Location;

            // Keep at least 10 pixels in each direction.
            viewRect.Width = (int)(viewRect.Width * sizeMultiple);
            // Truncation toward zero can reach 0 or negative sizes after repeated zoom in; the
            // floor of 10 keeps the rectangle usable.
            viewRect.Width = Math.Max(10, viewRect.Width);
            viewRect.Height = (int)(viewRect.Height * sizeMultiple);
            viewRect.Height = Math.Max(10, viewRect.Height);

            // Aspect correction runs before the location shift, so the shift uses the old origin
            // and not the adjusted size.
            ImageViewUtils.ShrinkToAspectRatio(ref viewRect, worldRect);

            // This keeps the pixel we are zooming on in the same place before and after zooming.
            Size rectMove = new Size((int)((zoomPoint.X - oldLocation.X) * (1 - sizeMultiple)),
                                     (int)((zoomPoint.Y - oldLocation.Y) * (1 - sizeMultiple)));
            viewRect.Location = oldLocation + rectMove;

            // Only when the rectangle spills out of the world is it clamped, size first so
            // FitWithin can always place it inside.
            if (!worldRect.Contains(viewRect))
            {
                // First make sure it is no bigger and then move it into place.
                viewRect.Size = FenteRia.DrawingUtil.MinWith(viewRect.Size, worldRect.Size);
                viewRect = FenteRia.DrawingUtil.FitWithin(viewRect, worldRect);
            }
        }

        protected void FireUpdateCursorEvent(Cursor cursor)
        {
            if (this.CursorChangedEvent != null)
                this.CursorChangedEvent(cursor);
        }

        //
        // Pure virtuals that must be overridden:
        //

        // These methods must be overridden in a derived class.
        abstract public Object Clone();
        abstract protected void MouseDown(MouseEventArgs e);
        abstract protected void MouseMove(MouseEventArgs e);
        abstract protected void MouseUp(MouseEventArgs e);
        abstract protected void MouseDoubleClick(MouseEventArgs e);

        //
        // Fields:
        //

        protected ViewBase m_view;
        bool m_active;
    }
}
