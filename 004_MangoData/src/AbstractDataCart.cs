/*
 * One node in a chain that links only backward. Each cart records the step that created it, a
 * validity flag and the cart before it. GetField reads a field by reflection. If the value is
 * null, or the field does not fit this cart's type, it asks the previous cart, so later carts
 * inherit values from earlier ones.
 */
using System;
using System.Reflection;

namespace Mango.Data
{
    public abstract class AbstractDataCart
    {
        protected AbstractDataCart m_previous;
        private bool valid;
        private string createdBy;

        /// <summary>
        /// Includes NonPublic, so FieldInfo objects for private fields can be looked up and passed
        /// to GetField.
        /// </summary>
        protected static BindingFlags bindingFlags =
            BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        public abstract string DebugString { get; }

        protected AbstractDataCart()
        {
            Valid = true;
            CreatedBy = string.Empty;
        }
        public bool Valid
        {
            get { return valid; }
            set { valid = value; }
        }

        public string CreatedBy
        {
            get { return createdBy; }
            set { createdBy = value; }
        }

        public AbstractDataCart PreviousCart
        {
            get { return m_previous; }
            set { m_previous = value; }
        }

        /// <summary>
        /// Example: if this cart's field is null and the previous cart holds 3, the call returns 3.
        /// It returns null when no cart down the chain has a value.
        /// </summary>
        public object GetField(FieldInfo fi)
        {
            try
            {
                object o = fi.GetValue(this);
                if (o != null)
                {
                    return o;
                }
            }
            catch (ArgumentException)
            {
            }

            if (m_previous != null)
            {
                return m_previous.GetField(fi);
            }
            return null;
        }
    }
}
