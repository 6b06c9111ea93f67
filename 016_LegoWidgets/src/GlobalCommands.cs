using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Mango.WPFWidgets;

namespace Lego.Widgets
{
    /// <summary>
    /// Commands any view model can reach: page changes go over the messenger to the main window,
    /// and background work goes to the busy overlay the main window publishes here.
    /// </summary>
    public static class GlobalCommands
    {
        /// <summary>
        /// The busy overlay's command; the main window sets it before it opens the first page.
        /// </summary>
        public static IAsyncRelayCommand<BusyOverlayWorkload> ShowBusyCommand { get; set; }

        public static void GoToEditor(EditorType editor)
        {
            WeakReferenceMessenger.Default.Send(new ChangeEditorMessage(editor));
        }
    }
}
