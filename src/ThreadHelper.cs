using System.Globalization;
using System.Threading;

namespace CLRTools
{
    /// <summary>
    /// Culture lookups for the thread that runs the caller.
    /// </summary>
    internal static class ThreadHelper
    {
        /// <summary>
        /// The UI culture of the current thread.
        /// </summary>
        public static CultureInfo CurrentUICulture
        {
            get { return Thread.CurrentThread.CurrentUICulture; }
        }
    }
}
