using System;
using System.Windows.Forms;

namespace Mango.Widgets {
	/// <summary>
	/// アイテムのみ再描画できるコンボボックス
	/// </summary>
	public class RefreshableComboBox : ComboBox {

		/// <summary>
		/// 指定した値のアイテムをのみ再描画する
		/// </summary>
		/// <param name="value">探す値</param>
		public void RefreshItemByValue(object value) {
			// A value that is not in Items gives -1 and redraws nothing.
			int idx = Items.IndexOf(value);
			if (idx >= 0)
				this.RefreshItem(idx);
		}
	}
}
