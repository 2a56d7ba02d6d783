/*
 * Holds one preallocated array of T and fills it from lists. Its size is either passed in or
 * defaults to 2^24 elements, which an environment variable can raise. Both constructors rethrow
 * allocation failures as InsufficientMemoryException. PopulateFrom copies under the lock object
 * that Lock exposes, so code reading Block can take the same lock.
 */
using System;
using System.Collections.Generic;

namespace CLRTools.Collections
{
    class ArrayBlock<T> : IArrayBlock<T>
    {
        readonly T[] mBlock;
        const String BlockEnvVar = "JALRANIX_SIMDFM_BLOCKSIZE";
        readonly object mLock = new object();
        /// <summary>
        /// The default length is 2^24 = 16,777,216 elements; UpdateBlockSize can only raise it,
        /// never lower it.
        /// </summary>
        int mBlockSize = (int)Math.Pow(2, 24);

        public ArrayBlock()
        {
            try
            {
                lock (mLock)
                {
                    if (mBlock != null) return;
                    // The size has to be settled before allocation because the array length is
                    // fixed once created.
                    UpdateBlockSize();
                    mBlock = new T[mBlockSize];
                }
            }
            catch (OverflowException e)
            {
                throw new InsufficientMemoryException("Failed to create block due an an arithmetic overflow exception", e);
            }
            catch (OutOfMemoryException e)
            {
                throw new InsufficientMemoryException("Failed to create block as specified size is too large", e);
            }
        }

        public ArrayBlock(int aSize)
        {
            try
            {
                lock (mLock)
                {
                    if (mBlock != null) return;
                    mBlockSize = aSize;
                    // A negative aSize makes this allocation throw OverflowException, which is
                    // rethrown below as InsufficientMemoryException.
                    mBlock = new T[mBlockSize];
                }
            }
            catch (OverflowException e)
            {
                throw new InsufficientMemoryException("Failed to create block due an an arithmetic overflow exception", e);
            }
            catch (OutOfMemoryException e)
            {
                throw new InsufficientMemoryException("Failed to create block as specified size is too large", e);
            }
        }

        void UpdateBlockSize()
        {
            string env = Environment.GetEnvironmentVariable(BlockEnvVar);
            // Unset, empty or non-integer values keep the current size. A value of 1000 also keeps
            // 16,777,216, since Math.Max keeps the larger, while 33554432 would replace it.
            if (!string.IsNullOrEmpty(env) && int.TryParse(env, out int size))
                mBlockSize = Math.Max(mBlockSize, size);
        }

        public int BlockSize { get { return mBlockSize; } }

        public object Lock { get { return mLock; } }

        public T[] Block { get { return mBlock; } }

        public void PopulateFrom(IList<T> source, Type customException = null)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            int sourceSize = source.Count;

            if (BlockSize < sourceSize)
            {
                if (customException != null)
                {
                    // The type needs a parameterless constructor; a type that is not an Exception
                    // falls through to the ArgumentException below.
                    if (Activator.CreateInstance(customException) is Exception exception)
                    {
                        throw exception;
                    }
                }

                throw new ArgumentException("Not enough space in destination");
            }


            lock (mLock)
            {
                // Only indices 0 to sourceSize-1 are written; later slots keep whatever earlier
                // calls stored.
                for (int i = 0; i < sourceSize; i++)
                {
                    mBlock[i] = source[i];
                }
            }
        }
    }
}
