/*
 * Brings a target list into line with a model list in place. Target items that already match are
 * kept, and items are removed or inserted only where the lists differ. Matching uses the caller's
 * compare function, and inserted or appended items are copies made by the clone function, so Sync
 * reads the model but never changes it. Each Sync records the first target index it altered, which
 * can be read afterwards through IndexOfFirstChange; the value is -1 when the lists already
 * matched.
 */
using System;
using System.Collections.Generic;

namespace FenteRia
{
    public class ListSync<T>
    {
        private Func<T, T, bool> compareFunc;
        private Func<T, T> cloneFunc;
        private int indexOfFirstChange;

        public ListSync(Func<T, T, bool> compareFunc, Func<T, T> cloneFunc)
        {
            this.compareFunc = compareFunc;
            this.cloneFunc = cloneFunc;
        }

        public int IndexOfFirstChange
        {
            get { return indexOfFirstChange; }
        }

        private void SetIndexOfFirstChange(int index)
        {
            this.indexOfFirstChange = index;
        }

        public void Sync(List<T> model, List<T> target)
        {
            #region If they're the same size and all the items equal, we don't have to do anything

            // Reset on every call so the value always describes the latest Sync.
            this.SetIndexOfFirstChange(-1);
            if (IsEqual(model, target))
            {
                return;
            }
            #endregion

            #region General logic

            int i = 0;
            int j = 0;

            //Go until you hit the end of one of the lists
            while (i < model.Count && j < target.Count)
            {
                T item1 = model[i];
                T item2 = target[j];

                if (compareFunc(item1, item2))
                {
                    //Same, all good.  Increment both and continue
                    i++;
                    j++;
                }
                else
                {
                    // Records the target index before any insert or removal happens at this
                    // position.
                    if (indexOfFirstChange == -1) { this.SetIndexOfFirstChange(j); }

                    // Searches the rest of the model, from i onward, for the mismatched target
                    // item. The result decides between deleting that item and inserting model
                    // items in front of it.
                    if (model.FindIndex(i, (obj) =>
                    {
                        return this.compareFunc(obj, item2);
                    }) == -1)
                    {
                        #region If not in model below, remove from target
                        // Removes the whole run of target items that are absent from the rest of
                        // the model. For model [A, C] and target [A, B, C], B is removed and the
                        // loop stops at C.
                        while (j < target.Count && -1 == model.FindIndex(i, (obj) =>
                        {
                            return compareFunc(obj, target[j]);
                        }))
                        {
                            target.RemoveAt(j);
                        }
                        #endregion
                    }
                    else
                    {
                        #region If in model below, insert

                        // The match at i already failed, so searching from i + 1 finds the same
                        // later position, and clones of model items are inserted until i reaches
                        // it. For model [A, B, C] and target [A, C], a copy of B goes in at index
                        // 1 and the index of first change is 1.
                        int indexInModel = model.FindIndex(i + 1, (obj) =>
                        {
                            return compareFunc(obj, item2);
                        });

                        while (indexInModel > i)
                        {
                            target.Insert(j, cloneFunc(model[i]));
                            i++;
                            j++;
                        }

                        #endregion
                    }
                }
            }

            // Target items left over at the end have no model counterpart and are removed.
            // Otherwise, any missing model items are cloned onto the end in order.
            if (j < target.Count)
            {
                #region At the part of model list that was there for already processed parts of the target list, may need to remove from target
                if (indexOfFirstChange == -1) { this.SetIndexOfFirstChange(j); }

                target.RemoveRange(j, target.Count - j);
                #endregion
            }
            else
            {
                //firstIndexOfDifference is already properly set

                while (target.Count < model.Count)
                {
                    if (indexOfFirstChange == -1) { this.SetIndexOfFirstChange(target.Count); }

                    target.Add(cloneFunc(model[target.Count]));
                }
            }

            #endregion
        }

        #region Helpers

        private bool IsEqual(List<T> model, List<T> target)
        {
            if (model.Count != target.Count)
            {
                return false;
            }

            for (int i = 0; i < model.Count; i++)
            {
                if (!compareFunc(model[i], target[i]))
                {
                    return false;
                }
            }

            return true;
        }
        #endregion
    }
}
