using System;

namespace CLRTools.Collections
{
    /// <summary>
    /// Paged list of doubles using pages of 999 items instead of the base default of 10000.
    /// </summary>
    public class DoubleList : PagedList<double>
    {
        public DoubleList()
        {
            // Set before any item is added; Clear replaces the first page that the base
            // constructor allocated at 10000 with one of the new size.
            mPageSize = 999;
            Clear();
        }

        public DoubleList(double[] src): this()
        {
            if (src == null)
                throw new ArgumentNullException(nameof(src));

            foreach (double val in src)
            {
                Add(val);
            }
        }
    }
}
