namespace Lego.Widgets
{
    /// <summary>
    /// The view of one editor page; its data context is the page's <see cref="EditorViewModel"/>.
    /// </summary>
    public class EditorControl : BaseControl
    {
    }
}
