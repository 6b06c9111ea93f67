/*
 * Owns a chain of carts where Head is the first cart and Tail the latest. Carts link only
 * backward, so every search starts at Tail and moves toward Head. Invalidating a step marks its
 * cart and raises CartInvalidatedEvent. The rollback methods move Tail back and call the
 * PrepareToRollbackTo hook first.
 */
using System;
using System.Reflection;

namespace Mango.Data
{
    public abstract class AbstractDataVan
    {
        protected AbstractDataCart m_head;
        protected AbstractDataCart m_tail;
        public abstract string Name { get; }

        public event Action<AbstractDataVan, AbstractDataCart> CartInvalidatedEvent;

        public AbstractDataCart Head { get { return m_head; } }
        public AbstractDataCart Tail { get { return m_tail; } }

        /// <summary>
        /// A null cart is ignored. Head changes only when the chain is empty, and the added cart's
        /// PreviousCart is overwritten with the old tail.
        /// </summary>
        public virtual void AddCart(AbstractDataCart cart)
        {
            if (cart == null)
                return;

            if (m_head == null)
            {
                m_head = cart;
                m_tail = cart;
            }
            else
            {
                cart.PreviousCart = m_tail;
                m_tail = cart;
            }
        }

        /// <summary>
        /// Searching from Tail means the latest cart made by stepID decides the result; an unknown
        /// step gives false.
        /// </summary>
        public bool IsStepValid(string stepID)
        {
            AbstractDataCart cart = Tail;
            while (cart != null)
            {
                if (cart.CreatedBy.Equals(stepID))
                {
                    return cart.Valid;
                }
                cart = cart.PreviousCart;
            }
            return false;
        }

        /// <summary>
        /// Mark the cart corresponding to the named step as "invalid" and raise <c>CartInvalidatedEvent</c> for it.
        /// </summary>
        /// <param name="stepID">Name of the step whose cart will be invalidated</param>
        public void InvalidateStep(string stepID)
        {
            AbstractDataCart cart = Tail;
            while (cart != null)
            {
                if (cart.CreatedBy.Equals(stepID))
                {
                    cart.Valid = false;
                    if (CartInvalidatedEvent != null)
                    {
                         CartInvalidatedEvent(this, cart);
                    }
                    // Only the latest matching cart is invalidated; earlier carts with the same
                    // step ID stay valid.
                    break;
                }
                cart = cart.PreviousCart;
            }
        }

        public virtual bool InvalidateStepAndRollback(string stepID)
        {
            InvalidateStep(stepID);
            return RollbackToValid();
        }

        public virtual void Reset()
        {
            m_head = null;
            m_tail = null;
        }

        /// <summary>
        /// Carts after Head become unreachable from Tail; an empty chain stays empty.
        /// </summary>
        public void RollbackToHead()
        {
            PrepareToRollbackTo(m_head);
            m_tail = m_head;
        }

        /// <summary>
        /// Rollback to the first valid cart in the chain and return whether or not we
        /// rollbacked for future use if needed.
        /// </summary>
        /// <returns>True if an invalid cart was found and we rollbacked. False if the chain was already essentially valid.</returns>
        public bool RollbackToValid()
        {
            bool rollBacked = false;
            AbstractDataCart cart = m_tail;
            // The walk continues to Head, so each invalid cart moves Tail again and the hook runs
            // for each. Example: for A, B (invalid), C, D (invalid), Tail goes to C and then to A.
            while (cart != null)
            {
                if (!cart.Valid)
                {
                    PrepareToRollbackTo(cart.PreviousCart);
                    m_tail = cart.PreviousCart;
                    rollBacked = true;
                }
                cart = cart.PreviousCart;
            }

            // When Head itself was invalid, Tail is null here, and clearing Head keeps the empty
            // chain consistent.
            if (m_tail == null)
            {
                m_head = null;
            }
            return rollBacked;
        }

        /// <summary>
        /// Drops the latest cart created by ID and every cart after it. A null or unknown ID
        /// changes nothing.
        /// </summary>
        public virtual void RollbackTo(string ID)
        {
            if (ID == null)
                return;

            AbstractDataCart cart = m_tail;
            while (cart != null)
            {
                if (cart.CreatedBy.Equals(ID))
                    break;
                cart = cart.PreviousCart;
            }
            if (cart == null)
                return;

            PrepareToRollbackTo(cart.PreviousCart);

            m_tail = cart.PreviousCart;
            if (m_head == cart)
            {
                m_head = null;
            }
        }

        /// <summary>
        /// Subclass hook that runs before Tail moves and receives the new tail, which may be null.
        /// </summary>
        public virtual void PrepareToRollbackTo(AbstractDataCart cart)
        {
        }

        /// <summary>
        /// Starts at Tail so values from the latest cart win, falling back toward Head.
        /// </summary>
        protected object GetField(FieldInfo fi)
        {
            if (m_tail != null)
            {
                return m_tail.GetField(fi);
            }
            return null;
        }
    }
}
