/*
 * Carries one on/off flag for live-view streaming, fixed at construction and read through
 * DoStream.
 */
namespace Lego.Util
{
    public class LiveViewStreamingMessage
    {
        private bool doStream;
        public LiveViewStreamingMessage( bool doStream )
        {
            SetDoStream( doStream );
        }
        public bool DoStream
        {
            get { return this.doStream; }
        }

        private void SetDoStream( bool doStream )
        {
            this.doStream = doStream;
        }
    }
}
