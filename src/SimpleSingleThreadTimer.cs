using System.Timers;

namespace CLRTools
{
    /// <summary>
    /// Periodic timer whose ticks come one at a time: the next interval starts only after the
    /// handlers of the previous tick have returned.
    /// </summary>
    public class SimpleSingleThreadTimer
    {
        private readonly Timer mTimer;
        private bool mEnabled;

        /// <summary>
        /// Raised on a pool thread once per interval.
        /// </summary>
        public event ElapsedEventHandler Elapsed;

        /// <param name="aInterval">Interval in milliseconds</param>
        public SimpleSingleThreadTimer(int aInterval)
        {
            mTimer = new Timer(aInterval) { AutoReset = false };
            mTimer.Elapsed += mTimer_Elapsed;
        }

        public bool Enabled
        {
            get { return mEnabled; }
            set
            {
                mEnabled = value;
                mTimer.Enabled = value;
            }
        }

        private void mTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                Elapsed?.Invoke(this, e);
            }
            finally
            {
                if (mEnabled)
                {
                    mTimer.Start();
                }
            }
        }
    }
}
