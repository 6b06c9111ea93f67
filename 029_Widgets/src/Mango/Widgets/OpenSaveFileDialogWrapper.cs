/*
 * Puts a WinForms FileDialog behind IOpenSaveFileDialogWrapper, so callers can set options, show
 * the dialog and read the chosen names without handling the dialog type. The generic abstract
 * class holds one dialog, which the derived class's constructor passes in. Each property and
 * ShowDialog call goes straight to that dialog. Options are set before ShowDialog, and FileName or
 * FileNames are read after it. Dispose disposes the wrapped dialog, so the wrapper owns it.
 */
using System;
using System.Windows.Forms;

namespace Mango.Widgets {
	#region interface
	/// <summary>
	/// Most options are write-only; only FileName, FileNames, Filter and FilterIndex can be read
	/// back.
	/// </summary>
	public interface IOpenSaveFileDialogWrapper : IDisposable {
		bool AddExtension { set ; }
		bool CheckFileExists { set ; }
		bool CheckPathExists { set ; }
		string DefaultExt { set ; }
		string FileName { get ; set ; }
		string[] FileNames { get ; }
		string Filter { get ; set ; }
		int FilterIndex { get ; set ; }
		string InitialDirectory { set ; }
		bool Multiselect { set ; }
		string Title { set ; }
		bool OverwritePrompt { set ; }
		bool RestoreDirectory { set ; }
		bool ValidateNames { set ; }
		DialogResult ShowDialog();
		DialogResult ShowDialog(Form parent);
	}
	#endregion

	#region wrapper
	/// <summary>
	/// OpenSaveFileDialogを実装するIOpenSaveFileDialogWrapper
	/// </summary>
	public abstract class OpenSaveFileDialogWrapper<T> : IOpenSaveFileDialogWrapper where T : FileDialog {
		/// <summary>
		/// The wrapped dialog; every member of this class reads or writes it.
		/// </summary>
		private T sd;
		protected OpenSaveFileDialogWrapper(T dlg) {
			sd = dlg;
		}
		#region プロパティ
		public bool AddExtension {
			set {
				sd.AddExtension = value;
			}
		}
		public bool CheckFileExists {
			set {
				sd.CheckFileExists = value;
			}
		}
		public bool CheckPathExists {
			set {
				sd.CheckPathExists = value;
			}
		}
		public string DefaultExt {
			set {
				sd.DefaultExt = value;
			}
		}
		public string FileName {
			get { return sd.FileName; }
			set {
				sd.FileName = value;
			}
		}
		public string[] FileNames { get { return sd.FileNames; } }
		public string Filter {
			get { return sd.Filter; }
			set {
				sd.Filter = value;
			}
		}
		/// <summary>
		/// FilterIndex is one-based as in FileDialog: with Filter "Text|*.txt|All|*.*", a value of
		/// 2 picks All.
		/// </summary>
		public int FilterIndex {
			get { return sd.FilterIndex; }
			set {
				sd.FilterIndex = value;
			}
		}
		public string InitialDirectory {
			set {
				sd.InitialDirectory = value;
			}
		}
		/// <summary>
		/// Multiselect exists only on OpenFileDialog, so the setter reaches it through an as cast
		/// of the wrapped dialog.
		/// </summary>
		public bool Multiselect {
			set {
				(sd as OpenFileDialog).Multiselect = value;
			}
		}
		public string Title {
			set {
				sd.Title = value;
			}
		}
		/// <summary>
		/// OverwritePrompt exists only on SaveFileDialog, so it is reached the same way.
		/// </summary>
		public bool OverwritePrompt {
			set {
				(sd as SaveFileDialog).OverwritePrompt = value;
			}
		}
		public bool RestoreDirectory {
			set {
				sd.RestoreDirectory = value;
			}
		}
		public bool ValidateNames {
			set {
				sd.ValidateNames = value;
			}
		}
		#endregion
		#region メソッド
		public DialogResult ShowDialog(Form parent) { return sd.ShowDialog(parent); }
		public DialogResult ShowDialog() { return sd.ShowDialog(); }
		#endregion
		public void Dispose() { sd.Dispose(); }
	}
	#endregion
}
