/*
 * Implements IList<T> over a list of fixed-length arrays (pages), so growing allocates a new page
 * instead of copying one large array. Every page but the last is kept full, and mCurrentPageSize
 * counts the used slots of the last page. Count and the indexer therefore derive positions from
 * the page count and mPageSize alone. Add, RemoveAt and Insert keep that shape by working at the
 * end and shifting elements one at a time through the indexer, which the enumerator also uses.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace CLRTools.Collections
{
    public class PagedList<T> : IList<T>
    {
        /// <summary>
        /// Pages in order; construction and Clear each leave it holding one empty page.
        /// </summary>
        readonly IList<T[]> mActualData;

        //Used to track how many spaces are occupied in the last page
        int mCurrentPageSize;

        /// <summary>
        /// Every index calculation uses this page length. A derived class may change it only while
        /// the list is empty and must then call Clear, because existing pages keep their old
        /// length.
        /// </summary>
        protected internal int mPageSize = 10000;

        public PagedList()
        {
            mActualData = new List<T[]>();
            mActualData.Add(new T[mPageSize]);
        }

        public PagedList(int capacity): this()
        {
            if (capacity < 0)
                throw new ArgumentOutOfRangeException(nameof(capacity));
            // Here capacity becomes Count: capacity 3 leaves three default(T) items, not just
            // reserved space.
            for (int i = 0; i < capacity; i++)
            {
                Add(default(T));
            }
        }

        public int IndexOf(T item)
        {
            int itemIndex = 0;
            int count = Count;
            if (count == 0)
                return -1;

            foreach (T[] page in mActualData)
            {
                foreach (T pageItem in page)
                {
                    if (pageItem != null && pageItem.Equals(item))
                        return itemIndex;

                    itemIndex++;
                    // Stopping at Count keeps the unused default(T) slots at the end of the last
                    // page from ever matching.
                    if (itemIndex == count)
                        return -1;
                }
            }

            return -1;
        }

        public void Add(T item)
        {
            if (IsReadOnly)
                throw new NotSupportedException("The PagedList is read-only");

            // The last page is full, so a new page is opened and filling restarts at slot 0.
            if (mCurrentPageSize == mPageSize)
            {
                mActualData.Add(new T[mPageSize]);
                mCurrentPageSize = 0;
            }

            mActualData[mActualData.Count - 1][mCurrentPageSize] = item;
            mCurrentPageSize++;
        }

        public bool Remove(T item)
        {
            if (IsReadOnly)
                throw new NotSupportedException("The PagedList is read-only");

            int itemIndex = IndexOf(item);
            if (itemIndex < 0)
            {
                // The item wasn't found in the list, so there is no work to do and we can return quickly
                return false;
            }

            RemoveAt(itemIndex);
            return true;
        }

        public void RemoveAt(int index)
        {
            if (IsReadOnly)
                throw new NotSupportedException("The PagedList is read-only");

            if (index < 0 || index >= Count)
                throw new ArgumentOutOfRangeException(nameof(index), "Invalid index for this PagedList");

            // Each later element moves left by one, across page boundaries as needed, so the cost
            // grows with the distance to the end.
            for (int i = index; i < Count - 1; i++)
            {
                this[i] = this[i + 1];
            }

            // Update our current page size to remove tail end empty space
            // since we decremented the overall item count
            if (mCurrentPageSize > 0)
                mCurrentPageSize--;

            // When the last page has just emptied, it is dropped and the counter is set to
            // mPageSize to describe the now-last full page.
            if (mCurrentPageSize == 0)
            {
                mCurrentPageSize = mPageSize;
                mActualData.RemoveAt(mActualData.Count - 1);
            }
        }

        public void Insert(int index, T item)
        {
            if (IsReadOnly)
                throw new NotSupportedException("The PagedList is read-only");

            if (index < 0 || index > Count)
                throw new ArgumentOutOfRangeException(nameof(index), "Invalid index for this PagedList");

            if (index == Count)
            {
                Add(item);
                return;
            }

            // Appends a copy of the last element, which grows Count by one; the loop then shifts
            // elements right, and item fills the gap. Example: [a,b,c] with Insert(1,x) becomes
            // [a,b,c,c], then [a,b,b,c], then [a,x,b,c].
            Add(this[Count - 1]);

            // The last item has already been moved by Add
            for (int i = Count - 2; i > index; i--)
            {
                this[i] = this[i - 1];
            }

            this[index] = item;
        }

        public T this[int index]
        {
            get
            {
                if (index < 0 || index >= Count)
                    throw new ArgumentOutOfRangeException(nameof(index), "Invalid index for this PagedList");

                // Position of the item in the 'page'
                int itemPageIndex = index % mPageSize;
                // Index into the overall list that holds our pages
                int listPageIndex = Math.Abs(index / mPageSize);
                // With mPageSize 10000, index 12345 resolves to page 1, slot 2345.
                return mActualData[listPageIndex][itemPageIndex];
            }

            set
            {
                if (IsReadOnly)
                    throw new NotSupportedException("The PagedList is read-only");

                if (index < 0 || index >= Count)
                    throw new ArgumentOutOfRangeException(nameof(index), "Invalid index for this PagedList");

                // Position of the item in the 'page'
                int itemPageIndex = index % mPageSize;
                // Index into the overall list that holds our pages
                int listPageIndex = Math.Abs(index / mPageSize);
                mActualData[listPageIndex][itemPageIndex] = value;
            }
        }

        public void Clear()
        {
            if (IsReadOnly)
                throw new NotSupportedException("The PagedList is read-only");

            mActualData.Clear();
            // The list restarts with one empty page of the current mPageSize, which is how a
            // changed page size takes effect.
            mActualData.Add(new T[mPageSize]);
            mCurrentPageSize = 0;
        }

        public bool Contains(T item)
        {
            return IndexOf(item) >= 0;
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            if (array == null)
            {
                throw new ArgumentNullException(nameof(array), "An array must be supplied to copy into");
            }

            if (arrayIndex < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(arrayIndex), "The array index can not be less than zero");
            }

            // Example: Count 5, array length 8 and arrayIndex 4 leave only 4 slots, so this
            // throws.
            if (Count > array.Length - arrayIndex)
            {
                throw new ArgumentException("The number of elements in the source PagedList is greater than the available space from arrayIndex to the end of the destination array.", nameof(array));
            }

            foreach (T item in this)
            {
                array[arrayIndex++] = item;
            }
        }

        public int Count
        {
            get
            {
                if (mActualData.Count == 1)
                {
                    // Only one page
                    return mCurrentPageSize;
                }

                // Every page before the last is full, so three pages of 10000 with 5 items in the
                // last give 20005.
                return ((mActualData.Count - 1) * mPageSize) + mCurrentPageSize;
            }
        }

        public bool IsReadOnly => false;

        public IEnumerator<T> GetEnumerator()
        {
            return new PagedListEnumerator<T>(this);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Walks the list by position through its indexer and rereads Count on every step, so
        /// changes made during enumeration are seen rather than rejected.
        /// </summary>
        class PagedListEnumerator<ET> : IEnumerator<ET>
        {
            readonly PagedList<ET> mPagedList;
            int mCurrent = -1;

            public PagedListEnumerator(PagedList<ET> list)
            {
                mPagedList = list;
            }

            public ET Current
            {
                get
                {
                    // There is no current element before the first MoveNext (mCurrent is -1) or
                    // once the end is reached.
                    if (mCurrent < 0 || mCurrent >= mPagedList.Count)
                    {
                        throw new InvalidOperationException(@"The current position is not within the PageList's valid range. Have you called MoveNext?");
                    }
                    return mPagedList[mCurrent];
                }
            }

            object IEnumerator.Current => Current;

            public void Dispose()
            {
                GC.SuppressFinalize(this);
            }

            public bool MoveNext()
            {
                // mCurrent stops at Count, so repeated calls past the end keep returning false.
                if (mCurrent < mPagedList.Count)
                    mCurrent++;
                return mCurrent != mPagedList.Count;
            }

            public void Reset()
            {
                mCurrent = -1;
            }
        }
    }
}
