/*
 * Carries the number of frames the imaging sensor dropped along with the message; the constructor
 * sets the count, and it cannot be changed afterwards.
 */
namespace Scanner.Data
{
    // Thrown when the imaging sensor drops frames.
    public class ImagingSensorDroppedFrameException : Dralaren.Acquisition.ImagingSensorException
    {
        private int _droppedFrameCount;

        public ImagingSensorDroppedFrameException(string msg, int dropCount) : base(msg) 
        {
            DroppedFrameCount = dropCount;
        }

        public int DroppedFrameCount
        {
            get => _droppedFrameCount;
            private set => _droppedFrameCount = value;
        }
    }
}
