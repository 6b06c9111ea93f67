/*
 * Hands out an injected dialog wrapper once, then falls back to a new T on each Get.
 */
using System;

namespace Mango.Widgets;

public abstract class OpenSaveFileDialogSource<T> where T: IOpenSaveFileDialogWrapper,new() {
    private IOpenSaveFileDialogWrapper m_invoker;

    public void Set(IOpenSaveFileDialogWrapper value) {
        if (m_invoker is not null) {
            // A second Set before Get throws.
            throw new InvalidOperationException();
        }
        m_invoker = value;
    }
    public IOpenSaveFileDialogWrapper Get() {
        if (m_invoker is not null) {
            var result = m_invoker;
            // Clearing lets Set be called again.
            m_invoker = null;
            return result;
        }
        return new T();
    }
}
