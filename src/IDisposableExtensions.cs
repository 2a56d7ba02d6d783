/*
 * Turns use of a disposed IDisposableEx object into an ObjectDisposedException named after its
 * runtime type.
 */
using System;
namespace CLRTools
{
    /// <summary>
    /// Adds some extensions to the IDisposablEx Interface.
    /// </summary>
    public static class IDisposableExtensions
    {
        /// <summary>
        /// Ensures that an object cannot be null and tests for disposal.
        /// </summary>
        public static void EnsureNotDisposed(this IDisposableEx obj)
        {
            // A null receiver returns without throwing.
            if (obj == null){return;}
            if (obj.Disposed)
            {
                throw new ObjectDisposedException(obj.GetType().ToString());
            }
        }
    }
}
