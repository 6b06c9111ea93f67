/*
 * Base class for hardware controllers. It holds a CommandBuilder whose chip id is taken from the
 * attached CommandProcessor, so built commands target that processor's DSP.
 */
namespace Scanner.Hardware.Communication
{
    public abstract class ControllerBase
    {
        protected CommandBuilder m_cmdBuilder;

        private CommandProcessor m_CmdProcessor;
        #region Constructors
        /// <summary>
        /// For a controller with no processor attached, whose subclass answers commands itself.
        /// </summary>
        protected ControllerBase()
        {
        }

        protected ControllerBase(EndPoint ep, CommandProcessor cp)
        {
            // cp is dereferenced here, so this constructor needs a non-null processor.
            m_cmdBuilder = new CommandBuilder(cp.DspChipID);
            CommandProcessor = cp;
        }
        #endregion
        //_________________________________________________________________________________
        public CommandProcessor CommandProcessor
        {
            get { return m_CmdProcessor; }
            // The setter is private, so the processor can only be assigned during construction.
            private set { m_CmdProcessor = value; }
        }

        protected ushort Pack(byte msb, byte lsb)
        {
            // Combines two bytes into one word, most significant byte first: Pack(0x12, 0x34)
            // gives 0x1234.
            return (ushort)((msb << 8) | lsb);
        }
        //_________________________________________________________________________________
    }
}
