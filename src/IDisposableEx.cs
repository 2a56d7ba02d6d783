/*
 * Extends IDisposable with a Disposed flag and a PostDisposed event.
 */
using System;

namespace CLRTools
{
    public interface IDisposableEx : IDisposable
    {
        bool Disposed { get; }

        event EventHandler PostDisposed;

    }
}
