/*
 * Tracks the outcome of a series of safety checks: it starts as success and turns to failure for
 * good once any check reports false.
 */
#region using ...


using Data     = Mango.Data;
using Instr    = Prinera.Fluidics;
using Util     = FenteRia;

#endregion using ...

namespace Lego.Core
{
    public class SafetyCheckArgs
    {
        bool m_success;

        #region Constructor ...

        public SafetyCheckArgs()
        {
            Success = true;
        }
        #endregion Constructor ...

        #region Members used by other classes ...

        public bool Success
        {
            get => m_success;
            private set => m_success = value;
        }


        /// <summary>
        /// Results are combined with AND, so true, false, true leaves Success false; nothing can
        /// set it back to true.
        /// </summary>
        public void SetSuccess(bool success)
        {
            Success &= success;
        }

        #endregion Members used by other classes ...
    }
}
