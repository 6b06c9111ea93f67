using System.Collections.Generic;
using Mango.WPFWidgets;

namespace Lego.Widgets
{
    /// <summary>
    /// Base of the view models of the editor pages that the main window shows one at a time. Each
    /// page decides whether it may open or close; showing and hiding it is passed on to the view
    /// models of its parts in <see cref="SubViewModels"/>.
    /// </summary>
    public abstract class EditorViewModel : BaseViewModel, IConditionalOpenClose
    {
        private bool m_showWhatsNewButton;

        protected EditorViewModel(IModalDialogService dialogService, string title)
        {
            DialogService = dialogService;
            Title = title;
        }

        protected IModalDialogService DialogService { get; private set; }

        /// <summary>
        /// The text the page was created with (its title, or the location it saves to).
        /// </summary>
        public string Title { get; private set; }

        public bool ShowWhatsNewButton
        {
            get { return m_showWhatsNewButton; }
            set { SetProperty(ref m_showWhatsNewButton, value); }
        }

        /// <summary>
        /// View models of the page's parts; they are shown and hidden with the page, in list order.
        /// </summary>
        protected List<IConditionalOpenClose> SubViewModels { get; } = new List<IConditionalOpenClose>();

        public abstract bool AbleToClose { get; }

        public abstract bool AbleToOpen { get; }

        public virtual void PrepareToShow()
        {
            foreach (IConditionalOpenClose subViewModel in SubViewModels)
            {
                subViewModel.PrepareToShow();
            }
        }

        public virtual void PrepareToHide()
        {
            foreach (IConditionalOpenClose subViewModel in SubViewModels)
            {
                subViewModel.PrepareToHide();
            }
        }
    }
}
