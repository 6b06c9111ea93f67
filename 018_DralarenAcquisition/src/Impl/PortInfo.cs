/*
 * A plain holder for a serial port's name, its baud rate and a busy flag, each filled straight
 * from the constructor.
 */
namespace Dralaren.Acquisition.Impl
{
    public class PortInfo
    {
        public string PortName;
        public int BaudRate;
        public bool Busy;

        public PortInfo(string name, int baud, bool busy)
        {
            this.PortName = name;
            this.Busy = busy;
            this.BaudRate = baud;
        }
    }
}
