using System.Windows.Forms;

namespace Mango.Widgets {
	partial class ProcessModalDialog {
		private Button[] buttons;
		private MultiLineLabel[] infos;

		private Button[] Buttons { get { return buttons; } }
		private void SetButtons(Button[] value) { buttons = value; }
		private MultiLineLabel[] Infos { get { return infos; } }
		private void SetInfos(MultiLineLabel[] value) { infos = value; }

		/// <summary>
		/// 必要なデザイナ変数です。
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// 使用中のリソースをすべてクリーンアップします。
		/// </summary>
		/// <param name="disposing">マネージ リソースが破棄される場合 true、破棄されない場合は false です。</param>
		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows フォーム デザイナで生成されたコード

		/// <summary>
		/// デザイナ サポートに必要なメソッドです。
		/// このメソッドの内容をコード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent() {
            m_okButton = new System.Windows.Forms.Button();
			m_retryButton = new System.Windows.Forms.Button();
			m_cancelButton = new System.Windows.Forms.Button();
			this.pLabel = new MultiLineLabel();
			this.qLabel = new MultiLineLabel();
			this.rLabel = new MultiLineLabel();
			this.tableLayoutPanel1 = new TableLayoutPanel();
			this.textMsg = new MultiLineLabel();
			this.tableLayoutPanel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_okButton
			// 
			this.m_okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.m_okButton.Location = new System.Drawing.Point(218, 159);
			this.m_okButton.Name = "m_okButton";
			this.m_okButton.Size = new System.Drawing.Size(85, 53);
			this.m_okButton.TabIndex = 1;
			this.m_okButton.Text = "はい";
			this.m_okButton.UseVisualStyleBackColor = true;
			// 
			// m_retryButton
			// 
			this.m_retryButton.DialogResult = System.Windows.Forms.DialogResult.Retry;
			this.m_retryButton.Location = new System.Drawing.Point(218, 224);
			this.m_retryButton.Name = "m_retryButton";
			this.m_retryButton.Size = new System.Drawing.Size(85, 53);
			this.m_retryButton.TabIndex = 2;
			this.m_retryButton.Text = "再試行";
			this.m_retryButton.UseVisualStyleBackColor = true;
			// 
			// m_cancelButton
			// 
			this.m_cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.m_cancelButton.Location = new System.Drawing.Point(218, 289);
			this.m_cancelButton.Name = "m_cancelButton";
			this.m_cancelButton.Size = new System.Drawing.Size(85, 53);
			this.m_cancelButton.TabIndex = 3;
			this.m_cancelButton.Text = "キャンセル";
			this.m_cancelButton.UseVisualStyleBackColor = true;
			// 
			// pinfoText
			// 
			this.pLabel.BackColor = System.Drawing.SystemColors.Control;
			this.pLabel.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.pLabel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pLabel.Location = new System.Drawing.Point(3, 159);
			this.pLabel.Multiline = true;
			this.pLabel.Name = "pinfoText";
			this.pLabel.ReadOnly = true;
			this.pLabel.Size = new System.Drawing.Size(209, 59);
			this.pLabel.TabIndex = 4;
			this.pLabel.Text = "はい = 表示を続ける";
			// 
			// qinfoText
			// 
			this.qLabel.BackColor = System.Drawing.SystemColors.Control;
			this.qLabel.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.qLabel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.qLabel.Location = new System.Drawing.Point(3, 224);
			this.qLabel.Multiline = true;
			this.qLabel.Name = "qinfoText";
			this.qLabel.ReadOnly = true;
			this.qLabel.Size = new System.Drawing.Size(209, 59);
			this.qLabel.TabIndex = 5;
			this.qLabel.Text = "再試行 = もう一度操作する";
			// 
			// rinfoText
			// 
			this.rLabel.BackColor = System.Drawing.SystemColors.Control;
			this.rLabel.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.rLabel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.rLabel.Location = new System.Drawing.Point(3, 289);
			this.rLabel.Multiline = true;
			this.rLabel.Name = "rinfoText";
			this.rLabel.ReadOnly = true;
			this.rLabel.Size = new System.Drawing.Size(209, 59);
			this.rLabel.TabIndex = 6;
			this.rLabel.Text = "キャンセル = これをキャンセルして次の質問に行く";
			// 
			// tableLayoutPanel1
			// 
			this.tableLayoutPanel1.AutoSize = true;
			this.tableLayoutPanel1.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			this.tableLayoutPanel1.ColumnCount = 2;
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tableLayoutPanel1.Controls.Add(this.m_cancelButton, 1, 3);
			this.tableLayoutPanel1.Controls.Add(this.textMsg, 0, 0);
			this.tableLayoutPanel1.Controls.Add(this.rLabel, 0, 3);
			this.tableLayoutPanel1.Controls.Add(this.m_retryButton, 1, 2);
			this.tableLayoutPanel1.Controls.Add(this.pLabel, 0, 1);
			this.tableLayoutPanel1.Controls.Add(this.m_okButton, 1, 1);
			this.tableLayoutPanel1.Controls.Add(this.qLabel, 0, 2);
			this.tableLayoutPanel1.Location = new System.Drawing.Point(1, 0);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.tableLayoutPanel1.RowCount = 4;
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.Size = new System.Drawing.Size(306, 351);
			this.tableLayoutPanel1.TabIndex = 9;
			// 
			// textMsg
			// 
			this.textMsg.BackColor = System.Drawing.SystemColors.Control;
			this.textMsg.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.tableLayoutPanel1.SetColumnSpan(this.textMsg, 2);
			this.textMsg.Location = new System.Drawing.Point(3, 3);
			this.textMsg.Margin = new Padding(3, 3, 3, 15);
			this.textMsg.Multiline = true;
			this.textMsg.Name = "textMsg";
			this.textMsg.ReadOnly = true;
			this.textMsg.Size = new System.Drawing.Size(300, 150);
			this.textMsg.TabIndex = 8;
			this.textMsg.Text = "メッセージ";
			// 
			// ModalDialog
			// 
			this.AcceptButton = this.m_okButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoSize = true;
			this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			this.CancelButton = m_cancelButton;
			this.ClientSize = new System.Drawing.Size(304, 352);
            ControlBox = false;
			this.Controls.Add(this.tableLayoutPanel1);
			this.Font = new System.Drawing.Font("ＭＳ Ｐゴシック", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "ModalDialog";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "警告";
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion
	}
}
