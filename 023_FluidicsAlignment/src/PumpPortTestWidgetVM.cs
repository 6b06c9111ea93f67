/*
 * Holds one port's name and its pass/fail result text for a port test widget, storing both through
 * BaseViewModel's SetProperty so bound views can follow changes.
 */
using Mango.WPFWidgets;

namespace Fluidics.Alignment
{
    public class PumpPortTestWidgetVM : BaseViewModel
    {
        #region Members
        private string m_portName;
        private string m_result;

        public PumpPortTestWidgetVM(string portName)
        {
            this.PortName = portName;
        }

        public static readonly string PASS = "PumpPortTest_Result_Pass";
        public static string FAIL = "PumpPortTest_Result_Fail";
        #endregion

        #region Properties

        public string PortName
        {
            get { return m_portName; }
            // Private setter, so the name is fixed by the constructor.
            private set { base.SetProperty(ref m_portName, value); }
        }

        /// <summary>
        /// Stays null until SetResult or this setter is first used.
        /// </summary>
        public string Result
        {
            get { return m_result; }
            set { base.SetProperty(ref m_result, value); }
        }

        #endregion

        #region Methods

        public void SetResult(bool passed)
        {
            // True maps to the PASS key, false to FAIL.
            Result = passed ? PASS : FAIL;
        }
        #endregion
    }
}
