using Mango.WPFWidgets;

namespace Lego.Widgets
{
    /// <summary>
    /// The autofocus settings shown beside the Z stage: how many layers are searched and by which
    /// method.
    /// </summary>
    public class AutoFocusVM : BaseViewModel
    {
        private int m_layers;
        private string m_focusMethod;

        public int Layers
        {
            get { return m_layers; }
            set { SetProperty(ref m_layers, value); }
        }

        public string FocusMethod
        {
            get { return m_focusMethod; }
            set { SetProperty(ref m_focusMethod, value); }
        }
    }
}
