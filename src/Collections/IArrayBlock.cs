/*
 * Declares a fixed array, its length, a lock object, and bulk filling from a list.
 */
using System;
using System.Collections.Generic;

namespace CLRTools.Collections
{
    public interface IArrayBlock<T>
    {
        T[] Block { get; }

        int BlockSize { get; }

        object Lock { get; }

        void PopulateFrom(IList<T> source, Type customException = null);
    }
}
