/*
 * A drop-down-only list of ResampleSettings entries. SetBinSizeEntries binds the list and selects
 * its first entry. ResampleValue reads the selected entry or selects an entry by equality.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using FenteRia;

namespace Mango.Widgets {
	/// <summary>
	/// BinSizeの選択を行うコンボボックス
	/// </summary>
	public class ResampleSelector : ComboBox {
		#region フィールド
		private ArrayList entries = new ArrayList();
		#endregion
		public ResampleSelector() {
			this.DropDownStyle = ComboBoxStyle.DropDownList;
		}
		/// <summary>
		/// 選択されているBinSizeの値
		/// </summary>
		public ResampleSettings ResampleValue {
			get {
				if (this.SelectedItem != null) {
					if (this.SelectedItem is ResampleSettings) {
						ResampleSettings r = (ResampleSettings)this.SelectedItem;
						return r;
					}
				}
				// Falls back to Unity when nothing is selected or the selected item is not a
				// ResampleSettings.
				return ResampleSettings.Unity;
			}
			set {
				// With no entries bound there is nothing to select, so the value is ignored.
				if ((entries == null) || (entries.Count == 0))
					return;
				// A value not in the list gives -1, which Math.Max turns into 0, so the first
				// entry is selected instead.
				int idx = entries.Cast<ResampleSettings>().ToList().FindIndex((c)=>c.Equals(value));
				this.SelectedIndex = Math.Max(0, idx);
			}
		}
		/// <summary>
		/// BinSizeの値の配列を設定する
		/// </summary>
		/// <param name="entries"></param>
		public void SetBinSizeEntries(IEnumerable<ResampleSettings> entries) {
			// Bound items show their Description and give BinSize as SelectedValue.
			this.DisplayMember = "Description";
			this.ValueMember = "BinSize";
			// A null argument keeps the previous list and data source.
			if (entries != null) {
				this.entries = new ArrayList(entries.ToList());
				this.DataSource = this.entries;
			}
			// Selecting index 0 is skipped when the list is empty.
			if (this.Items.Count > 0)
				this.SelectedIndex = 0;
		}
	}
}
