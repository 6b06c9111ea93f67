/*
 * Routes mouse input on a gallery view to a shared selection manager and to two outward events. A
 * right press on a view with data, any release, and a double click each select the view's entry. A
 * double click then raises the promotion event, and wheel input is passed to wheel subscribers.
 * SetSelectionManager has to be called before mouse input arrives, because the handlers call the
 * manager directly.
 */
using System.Windows.Forms;

namespace Mango.Views
{
    public class GalleryController : ViewController
    {
        protected ISelection m_selectionManager;

        public void SetSelectionManager(ISelection manager)
        {
            m_selectionManager = manager;
        }

        public event SingleViewPromotionEventHandler SingleViewPromotionEvent;
        public event MouseWheelEventHandler m_mouseWheelEvent;

        public override Cursor Cursor
        {
            get
            {
                return Cursors.Default;
            }
        }

        /// <summary>
        /// The copy shares this controller's selection manager but starts with no event
        /// subscribers, so callers must subscribe to the clone again.
        /// </summary>
        public override object Clone()
        {
            GalleryController newController = new GalleryController();
            newController.SetSelectionManager(this.m_selectionManager);
            return newController;
        }

        public override void OnMouseDown(object sender, MouseEventArgs e)
        {
            // Selection on a right press happens before the base handler runs, and only when the
            // view holds data.
            if ((m_view.Data != null) && (e.Button == MouseButtons.Right))
            {
                m_selectionManager.Select(m_view.DataEntry);
            }
            base.OnMouseDown(sender, e);
        }
        /// <summary>
        /// Left empty so a press by itself does nothing in the gallery; selection waits for release
        /// or double click.
        /// </summary>
        protected override void MouseDown(MouseEventArgs e)
        {
        }

        protected override void MouseMove(MouseEventArgs e)
        {
        }

        protected override void MouseUp(MouseEventArgs e)
        {
            m_selectionManager.Select(m_view.DataEntry);
        }

        /// <summary>
        /// Selects first so the promoted single view receives the entry that was double-clicked.
        /// </summary>
        protected override void MouseDoubleClick(MouseEventArgs e)
        {
            m_selectionManager.Select(m_view.DataEntry);

            if (SingleViewPromotionEvent != null)
            {
                SingleViewPromotionEvent();
            }
        }
        protected override void MouseWheel(MouseEventArgs e)
        {
            if (m_mouseWheelEvent != null)
            {
                m_mouseWheelEvent(e);
            }
        }

       
        public delegate void SingleViewPromotionEventHandler();
        public delegate void MouseWheelEventHandler(MouseEventArgs e);

    }
}
