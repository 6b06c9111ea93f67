/*
 * Runs a live camera stream on a background task. Each pass acquires a frame from the live view
 * taker while, in parallel, the previous frame is published to FrameUpdatedEvent subscribers.
 * m_status is shared between the calling thread and the loop: Start and RequestStop change it from
 * the caller side, and the loop sets Stopped in its finally block however it exits. After each
 * frame it has published, the loop waits on the shared stream lock, so whoever signals that handle
 * paces the stream. LegoMonoStream, for ushort frames, takes its idle time from configuration.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FenteRia;
using Mango.Data;
using Scanner.Data;
using Scanner.Hardware;
using Size = System.Drawing.Size;
using Rectangle = System.Drawing.Rectangle;
using RectangleD = FenteRia.RectangleD;
using PointD = FenteRia.PointD;

namespace Lego.Acquisition
{
    public partial class LegoMonoStream : LegoStreamBase<UInt16[,]>
    {
        protected override int CameraIdleMs
        {
            get { return ConfigHelperBase.CameraIdleMs; }
        }
    }

    public abstract class LegoStreamBase<TImageType>
        : ILegoStream where TImageType : class
    {
        #region - Members -

        protected enum StreamStatus
        {
            Running = 0,
            CancelRequested,
            Stopped
        }

        private StreamStatus m_status;
        protected ILegoSlideScanner m_scanner;
        private Task m_task;
        private EventWaitHandle m_streamLock;
        private ILiveViewTaker<TImageType> m_liveViewTaker;
        private Action<TImageType> m_frameUpdate;

        #endregion

        protected LegoStreamBase(ILegoSlideScanner scanner, EventWaitHandle streamLock, ILiveViewTaker<TImageType> liveViewTaker)
        {
            m_scanner = scanner;
            m_status = StreamStatus.Stopped;
            m_streamLock = streamLock;
            m_liveViewTaker = liveViewTaker;
        }

        protected StreamStatus Status { get { return m_status; } }

        public ILiveViewTaker<TImageType> LegoLiveViewTaker
        {
            set { m_liveViewTaker = value; }
        }

        public InstrumentConfiguration InstrumentConfiguration
        {
            get { return m_liveViewTaker == null ? null : m_liveViewTaker.InstrumentConfiguration; }
        }

        public event Action<TImageType> FrameUpdatedEvent
        {
            add
            {
                // Lock-free subscribe: combine with the handler last read and swap only if the
                // field still holds it. If another thread changed it in between, CompareExchange
                // returns the newer value and the loop retries with that.
                Action<TImageType> handler = m_frameUpdate;
                Action<TImageType> assumed;
                do
                {
                    assumed = handler;
                    var toSet = (Action<TImageType>)Delegate.Combine(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref m_frameUpdate, toSet, assumed);
                } while (handler != assumed);
            }
            remove
            {
                Action<TImageType> handler = m_frameUpdate;
                Action<TImageType> assumed;
                do
                {
                    assumed = handler;
                    // Same retry loop for removal. Delegate.Remove yields null once the last
                    // handler is gone, which FireFrameUpdate treats as no subscribers.
                    var toSet = (Action<TImageType>)Delegate.Remove(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref m_frameUpdate, toSet, assumed);
                } while (handler != assumed);
            }
        }

        virtual protected int CameraIdleMs
        {
            get { return 0; }
        }

        public virtual void SetupForAcquisition()
        {
            if (m_liveViewTaker != null)
                m_liveViewTaker.SetupForAcquisition();
        }

        public void Start()
        {
            // Starting a running stream does nothing. A stream that is still stopping is waited
            // out first, so the old loop has exited before a new one starts.
            if (Status == StreamStatus.Running) return;
            if (Status == StreamStatus.CancelRequested)
                WaitForStopComplete();
            // Running is set before the task starts so that the loop's first check sees it.
            m_status = StreamStatus.Running;
            m_task = Task.Run(() => AcquireLoop());
        }

        /// <summary>
        /// Only sets a flag on a running stream; the loop sees it after the current frame, and
        /// WaitForStopComplete blocks until it has exited. A stopped stream stays stopped.
        /// </summary>
        public void RequestStop()
        {
            if (Status == StreamStatus.Running)
                m_status = StreamStatus.CancelRequested;
        }

        public void WaitForStopComplete()
        {
            while (Status != StreamStatus.Stopped)
            {
                // Polls every 10 ms. It returns at once on a stream that was never started, since
                // the constructor leaves it Stopped.
                Thread.Sleep(10);
            }
        }

        private void FireFrameUpdate(TImageType image)
        {
            if (image == null)
                return;
            // The delegate is copied to a local so a concurrent unsubscribe cannot make it null
            // between the check and the call.
            var hn = m_frameUpdate;
            if (hn != null)
                hn(image);
        }

        private void AcquireLoop()
        {
            try
            {
                TImageType currentImage = null;
                TImageType previousImage = null;
                while (Status == StreamStatus.Running)
                {
                    // Each pass runs acquisition of the next frame and delivery of the last one as
                    // two parallel tasks. On the first pass previousImage is null, so nothing is
                    // published.
                    Action acquire = () => currentImage = m_liveViewTaker.AcquireAtCurrentLocation();
                    var task = new Task(acquire);
                    Action update = () => FireFrameUpdate(previousImage);
                    var alsoJob = new Task(update);
                    task.Start();
                    alsoJob.Start();
                    try
                    {
                        task.Wait();
                    }
                    catch (AggregateException aggEx)
                    {
                        Log.TraceDebug("AcquireLoop AggrEx: " + aggEx.ToString());
                        var dropFrameEx = aggEx.InnerExceptions.OfType<ImagingSensorDroppedFrameException>().FirstOrDefault();
                        if (dropFrameEx != null)
                        {
                            Log.TraceDebug("AcquireLoop got Dropped Frame exception {0}, count {1}", dropFrameEx.Message, dropFrameEx.DroppedFrameCount);
                            if (m_liveViewTaker.RecoverAfterDroppedFrame(dropFrameEx))
                            {
                                Log.TraceDebug("AcquireLoop Camera Recovery, Resetup for Live View.");
                                m_liveViewTaker.SetupForAcquisition();
                                // After a successful recovery the camera is set up again and the
                                // lost frame is replaced by the previous one, so that frame is
                                // published again on the next pass.
                                currentImage = previousImage;
                            }
                            else
                            {
                                Log.TraceDebug("AcquireLoop Camera Recovery Failed.");
                                // A failed recovery, like any other exception here, is rethrown to
                                // the outer catch, which logs it and ends the loop.
                                throw;
                            }
                        }
                        else
                        {
                            Log.TraceDebug("AcquireLoop got non-dropped Frame exception {0}",aggEx.InnerException.Message);
                            throw;
                        }
                    }
                    Thread.Sleep(CameraIdleMs);
                    // A stop request is seen only after the frame and the idle pause. Leaving here
                    // skips the waits on the delivery task and the stream lock.
                    if (Status == StreamStatus.CancelRequested)
                        break;

                    alsoJob.Wait();
                    // From the second frame on, the loop waits for the stream lock to be signaled
                    // before the new frame becomes previousImage for the next pass.
                    if (previousImage != null)
                        m_streamLock.WaitOne();
                    previousImage = currentImage;
                }
            }
            catch (Exception e)
            {
                Log.TraceInformation("AcquireLoop ended ex: {0}", e);
                Log.TraceDebug("AcquireLoop AggrEx: " + e.ToString());
            }
            finally { m_status = StreamStatus.Stopped; }
        }
    }
}
