/*
 * Provides a view controller whose only active behaviour is a hover tooltip. Mouse move, enter and
 * leave are passed to a TooltipControllerHelper, with GetComponentValues as the callback that
 * builds the text for a point. Button presses, releases, double clicks and the wheel are ignored.
 * The tooltip text depends on the view's current image type. A component view shows one
 * component's value, cube and RGB views show the colour of the displayed pixel, and a composite
 * view shows every component's value. Each text ends with the formatted position.
 */
namespace Mango.Views 
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    public class ComponentSignalDisplayController : ViewController {

        /// <summary>
        /// Each controller has its own helper. Clone builds a new controller, so a clone does not
        /// share tooltip state.
        /// </summary>
        private TooltipControllerHelper m_tooltipHelper = new TooltipControllerHelper();

        public ComponentSignalDisplayController() {
        }

        public override Cursor Cursor {
            get { return Cursors.Default; }
        }

        public override bool FilterMouseMove {
            get { return false; }
        }

        public override object Clone() {
            return new ComponentSignalDisplayController();
        }

        /// <summary>
        /// These four overrides are empty and don't call the base, so the base handling for these
        /// events does not run.
        /// </summary>
        protected override void MouseWheel(MouseEventArgs e) {
        }

        protected override void MouseDoubleClick(MouseEventArgs e) {
        }

        protected override void MouseDown(MouseEventArgs e) {
        }

        protected override void MouseUp(MouseEventArgs e) {
        }

        protected override void MouseEnter(EventArgs e) {
            this.m_tooltipHelper.MouseEnter();
            base.MouseEnter(e);
        }

        protected override void MouseLeave(EventArgs e) {
            this.m_tooltipHelper.MouseLeave(this.ImageView);
            base.MouseLeave(e);
        }

        protected override void MouseMove(MouseEventArgs e) {
            // Unlike enter and leave, this override does not call base.MouseMove.
            m_tooltipHelper.MouseMove(e, this.ImageView, GetComponentValues);
        }


        protected string GetComponentValues( ImageView view, Point location )
        {
            var text = string.Empty;
            if ( ( view.Data == null )||( view.Settings == null ) )
            {
                // This check runs before the view type is read, so a view without data or settings
                // gets this text instead of an exception.
                return "<no image>";
            }
            switch ( view.Settings.ImageViewSettings.CurrentType )
            {
                case ImageViewType.EImageView_Component :
                    text = GetComponentValue( view, location );
                    break;

                case ImageViewType.EImageView_Cube :
                case ImageViewType.EImageView_RGB :
                    text = GetCubeColorValue( view, location );
                    break;

                case ImageViewType.EImageView_Composite :
                    text = GetCompositeValues( view, location );
                    break;

                default :
                    // Any other view type throws instead of showing an empty tooltip.
                    throw new ArgumentOutOfRangeException( string.Format( "Unexpected image view type: {0}", view.Settings.ImageViewSettings.CurrentType ) );
                
            }
            return text;

        }

        private string GetComponentValue( ImageView view, Point location ) {
            // The cast depends on the current settings being component settings. That holds here,
            // because only EImageView_Component reaches this method.
            ComponentImageViewSettings settings = (ComponentImageViewSettings)view.Settings.ImageViewSettings.CurrentSettings;
            var image = view.Data.GetComponent( settings.ComponentIndex );

            return string.Format("{0} ({1})", TooltipControllerUtils.FormatComponent( image, location), TooltipControllerUtils.FormatPosition( location ) );
        }


        private string GetCubeColorValue( ImageView view, Point location ) 
        {
            // Copies the displayed image to read a pixel. The image shows the view rectangle
            // stretched over the whole world, so the world location is mapped into it first.
            using ( var bmp = new Bitmap( view.PictureBox.Image ) ) 
            {
                Rectangle viewRect = view.Space.ViewRectangle, worldRect = view.Space.WorldRectangle;
                // Example: a view rectangle with X=100 and Width=200, over a world 400 wide, maps
                // X=150 to (150-100)*400/200 = 100. Multiplying before dividing keeps integer
                // precision, and the division truncates.
                var color = bmp.GetPixel( ( location.X - viewRect.X ) * worldRect.Width / viewRect.Width, ( location.Y - viewRect.Y ) * worldRect.Height / viewRect.Height );
                var text = string.Format( "{0} ({1})", TooltipControllerUtils.FormatColor( color ), TooltipControllerUtils.FormatPosition( location ) );
                return text;
            }
        }

        private string GetCompositeValues( ImageView view, Point location ) {
            // All components are read, so the text lists every component's value at the point.
            var images = view.Data.GetComponents();            
            return string.Format( "{0} ({1})", TooltipControllerUtils.FormatAllComponentValues( images, location ), TooltipControllerUtils.FormatPosition( location ) );            
        }
    }
}
