/*
 * Suspends a control's layout for the span of a using block and resumes it on Dispose, by default
 * with a pending layout pass; a null control skips both steps.
 */
using System;
using System.Windows.Forms;

namespace Mango.Widgets
{
	public class LayoutSuppressor : IDisposable {
		public LayoutSuppressor(Control control)
		{
			this.control = control;
			if (this.control != null)
				this.control.SuspendLayout();
		}
		public LayoutSuppressor(Control control, bool doLayoutWhenResume)
			: this(control)
		{
			this.doLayoutWhenResume = doLayoutWhenResume;
		}

		public void Dispose()
		{
			if (control != null)
				control.ResumeLayout(doLayoutWhenResume);
		}

		private Control control;
		private bool doLayoutWhenResume = true;
	}
}
