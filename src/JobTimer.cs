/*
 * Measures wall-clock intervals between Start and Stop with DateTime.Now. DebugJobTimer adds a
 * category and adds up milliseconds over repeated Start and Stop pairs.
 */
using System;

namespace CLRTools
{
    /// <summary>
    /// An incredibly simple class for timing jobs. Uses the difference of DateTime.Now values. 
    /// </summary>
    public class JobTimer
    {
        private bool mRunning               = false;
        /// <summary>
        /// Both stamps are set at construction, so Time is close to zero until Start and then Stop
        /// have been called.
        /// </summary>
        private DateTime mStarted           = DateTime.Now;
        private DateTime mStopped           = DateTime.Now;

        /// <summary>
        /// Starts timing.
        /// </summary>
        public void Start()
        {
            mRunning = true;
            mStarted = DateTime.Now;
        }

        /// <summary>
        /// Stops timing.
        /// </summary>
        public void Stop()
        {
            mRunning = false;
            mStopped = DateTime.Now;
        }

        /// <summary>
        /// Restart the timer, similar to Start();
        /// </summary>
        public void Restart()
        {
            // Restart resets only the start stamp; the stop stamp keeps its old value until Stop.
            this.Start();
        }

        /// <summary>
        /// Tells if the timer is running.
        /// </summary>
        public bool IsRunning
        {
            get { return mRunning; }
        }

        /// <summary>
        /// Elapsed time.
        /// </summary>
        public TimeSpan Time
        {
            // Computed from the last Stop and last Start stamps, so the value does not advance
            // while the timer is running.
            get { return mStopped - mStarted; }
        }
    }

    /// <summary>
    /// A debug timer. 
    /// </summary>
    public class DebugJobTimer : JobTimer
    {
        public string Category
        {
            get;
            private set;
        }

        private string mName                = null;

        public double TotalTime
        {
            get;
            private set;
        }

        public DebugJobTimer(string category)
        {
            this.Category = category;
        }

        /// <param name="name"></param>
        public void Start(string name)
        {
            this.mName = name;
            base.Start();
        }

        /// <summary>
        /// "new" hides Stop rather than overriding it, so the total grows only when Stop is called
        /// through a DebugJobTimer reference.
        /// </summary>
        public new void Stop()
        {
            base.Stop();
            // Adds this interval: runs of 12.5 ms and 7.5 ms give a TotalTime of 20.
            this.TotalTime += this.Time.TotalMilliseconds;
        }

        /// <summary>
        /// Traces msg, the name given to Start and the total time in milliseconds under Category.
        /// </summary>
        public void DumpTotalTime(string msg)
        {
            System.Diagnostics.Trace.WriteLine(msg + " " + mName + ": " + TotalTime + " ms", Category);
        }
    }

}
