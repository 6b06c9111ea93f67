using System;
using System.Collections.Generic;
using System.Linq;

namespace Mango.Data
{
    /// <summary>
    /// Type of FieldVan Change Events
    /// </summary>
    public partial class FieldVanChangeType
    {
        #region FieldVanChangeType values
        public const string dvct_CartAdded = "dvct_CartAdded";
        public const string dvct_CartRemoved = "dvct_CartRemoved";
        public const string dvct_CartInvalid = "dvct_CartInvalid";
        public const string dvct_CubeChanged = "dvct_CubeChanged";
        public const string dvct_ComponentChanged = "dvct_ComponentChanged";
        public const string dvct_CubeRemoved = "dvct_CubeRemoved";
        #endregion

        #region Fields
        /// <summary>
        /// A set, so adding the same change twice has no effect and order does not matter.
        /// </summary>
        private HashSet<string> f_ChangeTypes;
        #endregion

        #region Constructors
        /// <summary>
        /// Construct a new change type with a single type set
        /// </summary>
        /// <param name="changeType">The initial change type</param>
        public FieldVanChangeType(string changeType)
        {
            // The initial type is not validated, so any string, including custom ones such as
            // "PreviewClear", is accepted.
            f_ChangeTypes = new HashSet<string>();
            f_ChangeTypes.Add(changeType);
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Add a change to the list of changes
        /// </summary>
        /// <param name="changeType">The type of change that occurend</param>
        public void AddChange(string changeType)
        {
            f_ChangeTypes.Add(changeType);
        }

        /// <summary>
        /// Does the collection of changes include the change type
        /// </summary>
        /// <param name="changeType">The change type to check</param>
        /// <returns>True if the change has occured false otherwise</returns>
        public bool Contains(string changeType)
        {
            return f_ChangeTypes.Contains(changeType);
        }

        /// <summary>
        /// Did the cart add change occur
        /// </summary>
        /// <returns>True if the cart add change occurred</returns>
        public bool CartAdded()
        {
            return Contains(dvct_CartAdded);
        }

        /// <summary>
        /// Did the cube change change occur
        /// </summary>
        /// <returns>True if the cube change change occurred</returns>
        public bool CubeChanged()
        {
            return Contains(dvct_CubeChanged);
        }

        /// <summary>
        /// Did the components change occur
        /// </summary>
        /// <returns>True if the component change occurred</returns>
        public bool ComponentsChanged()
        {
            return Contains(dvct_ComponentChanged);
        }

        /// <summary>
        /// Did the cube removed event change occur
        /// </summary>
        /// <returns>True if the cube removed event change ooccurred</returns>
        public bool CubeRemoved()
        {
            return Contains(dvct_CubeRemoved);
        }

        /// <summary>
        /// Did the cart removed event occur
        /// </summary>
        /// <returns>True if the cart removed event occurred</returns>
        public bool CartRemoved()
        {
            return Contains(dvct_CartRemoved);
        }

        /// <summary>
        /// Determines whether the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>.
        /// </summary>
        /// <returns>
        /// true if the specified object is equal to the current object; otherwise, false.
        /// </returns>
        /// <param name="obj">The object to compare with the current object. </param><filterpriority>2</filterpriority>
        public bool SameAs(object obj)
        {
            // Equality is set equality of change names. Insertion order and duplicate additions do
            // not matter. This does not override Equals or GetHashCode.
            if (obj != null && obj is FieldVanChangeType)
            {
                return ((FieldVanChangeType)obj).f_ChangeTypes.SetEquals(f_ChangeTypes);
            }

            return false;
        }
        #endregion
    }
}
