using System;
using System.Threading;
using Scanner.Hardware;

namespace Lego.Acquisition
{
    public partial class LegoMonoStream
    {
        public LegoMonoStream(ILegoSlideScanner scanner, EventWaitHandle streamLock, ILiveViewTaker<UInt16[,]> liveViewTaker)
            : base(scanner, streamLock, liveViewTaker)
        {
        }
    }
}
