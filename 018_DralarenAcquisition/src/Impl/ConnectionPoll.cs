using System;
using System.Timers;

using FenteRia;

namespace Dralaren.Acquisition.Impl
{
    /// <summary>
    /// This class trial-connects to a peripheral until we have achieved success. It gets used with devices
    /// that take different times to start up.
    /// </summary>
    /// <remarks>
    /// The original usage case was with USB devices when one cannot be sure that it is
    /// given the time to enumerate, so we just trial-connect to it until success.
    /// </remarks>
    internal class ConnectionPoll : IDisposable
    {
        #region private fields

        private IConnectable m_connectable;
        private System.Timers.Timer m_timer;
        private int m_interval;

        #endregion private fields

        #region Construction/Initialization

        internal ConnectionPoll(IConnectable connectable)
        {
            this.Connectable = connectable;
        }

        #endregion Construction/Initialization

        #region properties

        private IConnectable Connectable
        {
            set
            {
                m_connectable = value;
            }
            get
            {
                return m_connectable;
            }
        }

        #endregion properties

        #region public methods

        /// <summary>
        /// An interval of 0 makes a single attempt with no retries. A positive interval retries
        /// every interval milliseconds until a connection succeeds.
        /// </summary>
        internal void Start(int interval)
        {
            if (interval < 0)
            {
                throw new ArgumentOutOfRangeException("Timer interval can't be negative");
            }

            m_interval = interval;

            BuildTimerIfNecessary();
            StartImpl();
        }

        internal void Stop()
        {
            StopImpl();
        }

        #endregion public methods

        #region private methods

        public void Dispose()
        {
            this.StopImpl();
        }

        private void OnTimerElapsed(object sender, ElapsedEventArgs e)
        {
            StartImpl();
        }

        private void StartImpl()
        {
            // The first attempt runs synchronously on the caller's thread. Retries run on timer
            // threads.
            if (this.Connectable.ConnectNow())
            {
                Stop();
            }
            else if (m_interval > 0)
            {
                StartTimer();
            }
        }

        private void BuildTimerIfNecessary()
        {
            if (m_interval == 0)
            {
                return;
            }

            // AutoReset is false, so the next attempt is scheduled only after the current one
            // returns. This means attempts never overlap.
            m_timer = new System.Timers.Timer();
            m_timer.AutoReset = false;
            m_timer.Elapsed += OnTimerElapsed;
            m_timer.Interval = m_interval;
        }

        private void StartTimer()
        {
            m_timer.Start();
        }

        /// <summary>
        /// After Stop or Dispose the timer is gone. Calling Start again builds a new timer.
        /// </summary>
        private void StopImpl()
        {
            if (m_timer != null)
            {
                m_timer.Stop();
                m_timer.Elapsed -= OnTimerElapsed;
                m_timer.Dispose();
                m_timer = null;
            }
        }
        #endregion private methods
    }
}
