namespace FenteRia
{
	using System;
	using System.Collections.Generic;

	public class ListSync<T>
	{
		Func<T, T, bool> m_compareFunc;
		Func<T, T> m_cloneFunc;
		public int IndexOfFirstChange { get; private set; }

		public ListSync(Func<T, T, bool> compareFunc, Func<T, T> cloneFunc)
		{
			m_compareFunc = compareFunc;
			m_cloneFunc = cloneFunc;
		}

		/// <summary>
		/// Repopulate a target list with clones of the model list, referencing clones that exist in the target list
		/// that correspond to the model items when possible.
		/// </summary>
		public void Sync(List<T> model, List<T> target)
		{
			// Stays -1 when the lists already match; otherwise it is the first target index that
			// was removed, inserted or appended.
			IndexOfFirstChange = -1;
			if (ListsMatch(model, target))
				return;

			int modelIx = 0;
			int targetIx = 0;
			while (modelIx < model.Count && targetIx < target.Count)
			{
				var modelItem = model[modelIx];
				var targetItem = target[targetIx];
				if (m_compareFunc(modelItem, targetItem))
				{
					modelIx++;
					targetIx++;
					continue;
				}
				if (IndexOfFirstChange == -1)
					IndexOfFirstChange = targetIx;

				// We know that the next items in the lists (including current) are not (yet) equal, 'model' has other items and 'target' does too.
				// This means that either model has more items or target has more items, or both, but we don't know necessarily which of those 
				// conditions might be true just yet. The same item in model may be later in the target list. Or the target item may be later in
				// the model list. Or neither may be in the later parts of the other list, I just don't know yet.
				if (model.FindIndex(modelIx, item => m_compareFunc(item, targetItem)) == -1)
				{
					// The target item is not in the model list any later - delete it from target
					while(targetIx < target.Count && model.FindIndex(modelIx, item => m_compareFunc(item, target[targetIx])) == -1)
					{
						target.RemoveAt(targetIx);
					}
				}
				else
				{
					// The current target item is somewhere later in the model list, so insert clones of the intermediate model items in target.
					var updatedTargetIx = model.FindIndex(modelIx + 1, item => m_compareFunc(item, targetItem));
					while (updatedTargetIx > modelIx)
					{
						target.Insert(targetIx, m_cloneFunc(model[modelIx]));
						modelIx++;
						targetIx++;
					}
				}
			}
			// Remove any items from target that correspond to model items that have been moved up in the list
			if (targetIx < target.Count)
			{
				if (IndexOfFirstChange == -1)
					IndexOfFirstChange = targetIx;
				// Target items left over after the model is exhausted are removed.
				target.RemoveRange(targetIx, target.Count - targetIx);
			}
			
			while (target.Count < model.Count)
			{
				if (IndexOfFirstChange == -1)
					IndexOfFirstChange = target.Count;
				// Model items not yet present are cloned onto the end in order.
				target.Add(m_cloneFunc(model[target.Count]));
			}
		}

		bool ListsMatch(List<T> model, List<T> target)
		{
			if (model.Count != target.Count)
				return false;
			for (var i = 0; i < model.Count; i++)
			{
				if (!m_compareFunc(model[i], target[i]))
					return false;
			}
			return true;
		}
	}
}
