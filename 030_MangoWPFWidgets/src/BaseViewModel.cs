using System.Windows;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Mango.WPFWidgets
{
    /// <summary>
    /// Base for the view models here, giving property-change notification and a dispatcher for UI
    /// updates. When there is no application, the current thread's dispatcher is used.
    /// </summary>
    public abstract class BaseViewModel : ObservableObject
    {
        // The application's dispatcher is preferred; the current thread's dispatcher is used when there is no application.
        public Dispatcher CurrentDispatcher => Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;
    }
}
