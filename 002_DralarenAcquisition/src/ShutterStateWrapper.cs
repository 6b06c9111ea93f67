/*
 * Pairs a fixed shutter state with its display name, computing the name on each read from
 * PublicName.
 */
namespace Dralaren.Acquisition
{
    public class ShutterStateWrapper
    {
        private readonly ShutterState mSt;

        public ShutterStateWrapper(ShutterState st)
        {
            mSt = st;
        }

        public string Name
        {
            get { return mSt.PublicName(); }
        }

        public ShutterState Value
        {
            get { return mSt; }
        }
    }
}
