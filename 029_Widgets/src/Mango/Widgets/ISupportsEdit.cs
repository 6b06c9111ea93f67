namespace Mango.Widgets
{
	/// <summary>
	/// A control that takes the Edit menu commands itself; EditManager routes to the nearest
	/// focused control or parent that implements it.
	/// </summary>
	public interface ISupportsEdit
	{
		bool CanUndo { get; }
		bool CanRedo { get; }
		bool CanCut { get; }
		bool CanCopy { get; }
		bool CanPaste { get; }
		bool CanSelectAll { get; }
		bool CanDelete { get; }

		void Undo();
		void Redo();
		void Cut();
		void Copy();
		void Paste();
		void EditSelectAll();
		void Delete();
	}
}
