namespace Mango.Views
{
    public partial class ImageView
    {
        /// <summary>
        /// A view that shows its entries with the given settings.
        /// </summary>
        public ImageView(ViewSettings settings)
            : this()
        {
            AttachSettings(settings);
        }
    }
}
