/*
 * Builds a warning dialog whose title, message, buttons and explanation lines are set at
 * construction. The dialog has up to three buttons: OK, Retry and Cancel. The designer gives each
 * button its DialogResult, so ShowDialog returns OK, Retry or Cancel.
 */
using System.Windows.Forms;

namespace Mango.Widgets {
	/// <summary>
	/// 警告表示などに使う動的に生成されるモーダルダイアログ
	/// </summary>
	public partial class ProcessModalDialog : Form {
		public ProcessModalDialog() {
			this.InitializeComponent();
		}

		/// <summary>
		/// buttonNames needs at least three entries, one for each button in the order OK, Retry,
		/// Cancel. A null or empty name hides that button and its info line. buttonInfoText may be
		/// null, which leaves the info lines empty.
		/// </summary>
		public ProcessModalDialog(string title, string msg, string[] buttonNames, string[] buttonInfoText)
			: this() {
			Button[] btns = new Button[] { m_okButton, m_retryButton, m_cancelButton };
			MultiLineLabel[] infos = new MultiLineLabel[] { pLabel, qLabel, rLabel };

			this.SetButtons(btns);
			this.SetInfos(infos);

			this.Text = title;
			textMsg.Text = msg;
			for (int i = 0; i < Buttons.Length; ++i) {
				if (string.IsNullOrEmpty(buttonNames[i])) {
					this.Buttons[i].Visible = false;
					this.Infos[i].Visible = false;
				} else {
					this.Buttons[i].Text = buttonNames[i];
					this.Infos[i].Text = buttonInfoText == null ? string.Empty : buttonInfoText[i];
				}
			}
			Name = this.Text;
		}
		protected Button m_okButton;
		protected Button m_retryButton;
		protected Button m_cancelButton;
		private MultiLineLabel pLabel;
		private MultiLineLabel qLabel;
		private MultiLineLabel rLabel;
		private TableLayoutPanel tableLayoutPanel1;
		private MultiLineLabel textMsg;
	}
}
