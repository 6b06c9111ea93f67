/*
 * A fixed-size form with no control box that only shows a waiting label. Its StartPosition is
 * Manual, so a caller must set Location before showing it. Dispose releases the designer container
 * before the base form.
 */
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace Mango.Widgets {
	public class PleaseWaitDialog : Form {
		private System.ComponentModel.IContainer components = null;
		private Label label1;

		public PleaseWaitDialog() {
			InitializeComponent();
		}

		/// <summary>
		/// アプリケーションのリソースをクリーンアップします。
		/// </summary>
		/// <param name="disposing">マネージ リソースを破棄する場合は true を指定し、その他の場合は false を指定します。</param>
		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}



		#region Windows フォーム デザイナで生成されたコード

		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent() {
			this.label1 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(13, 13);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(107, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "しばらくお待ち下さい";
			// 
			// PleaseWaitDialog
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoSize = true;
			this.ClientSize = new System.Drawing.Size(271, 42);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ControlBox = false;
			this.Name = "PleaseWaitDialog";
			this.ShowIcon = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "読み込み中";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion
	}
}
