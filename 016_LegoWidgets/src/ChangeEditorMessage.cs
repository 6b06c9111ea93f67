namespace Lego.Widgets
{
    /// <summary>
    /// Asks the main window to show the editor page of the given type.
    /// </summary>
    public class ChangeEditorMessage
    {
        public ChangeEditorMessage(EditorType editorType)
        {
            EditorType = editorType;
        }

        public EditorType EditorType { get; private set; }
    }
}
