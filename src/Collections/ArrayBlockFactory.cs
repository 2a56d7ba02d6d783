/*
 * Returns new ArrayBlock instances, built with the default constructor, as IArrayBlock.
 */
namespace CLRTools.Collections
{
    public static class ArrayBlockFactory<T>
    {
        public static IArrayBlock<T> Create()
        {
            return new ArrayBlock<T>();
        }
    }
}
