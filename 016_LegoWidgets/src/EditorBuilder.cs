namespace Lego.Widgets
{
    /// <summary>
    /// Makes the view model of the editor page a <see cref="ChangeEditorMessage"/> asks for; each
    /// application says in <see cref="BuildEditor"/> which view model belongs to which page.
    /// </summary>
    public abstract class EditorBuilder
    {
        public EditorViewModel GetEditorViewModel(ChangeEditorMessage message)
        {
            return BuildEditor(message.EditorType);
        }

        protected abstract EditorViewModel BuildEditor(EditorType editor);
    }
}
