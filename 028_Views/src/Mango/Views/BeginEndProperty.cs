using System;

namespace Mango.Views
{
    /// <summary>
    /// Groups a picture renderer's property changes: BeginUpdate on creation, EndUpdate on
    /// dispose, so the renderer raises one change notification for all of them.
    /// </summary>
    internal sealed class BeginEndProperty : IDisposable
    {
        private PictureRendererBase m_renderer;

        public BeginEndProperty(PictureRendererBase renderer)
        {
            m_renderer = renderer;
            m_renderer.BeginUpdate();
        }

        public void Dispose()
        {
            if (m_renderer == null)
                return;
            m_renderer.EndUpdate();
            m_renderer = null;
        }
    }
}
