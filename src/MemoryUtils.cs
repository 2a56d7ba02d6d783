/*
 * Generic helpers that reset every element of a list or array to its type's default value in
 * place, and that copy a slice of an array into a new array.
 */
using System;
using System.Collections.Generic;

namespace CLRTools
{
    /// <summary>
    /// Zeroes Array memory by assinging each element its default value  
    /// List memory is set in the same way - Array and List both implement IList in
    /// .NET 2.0
    /// </summary>
    public static class MemoryUtils
    {
        /// <summary>
        /// Zeroes an Array or List, which are both considered to implement IList
        /// </summary>
        public static void ZeroMemory<T>(IList<T> collection)
        {
            for (int i = 0; i < collection.Count; i++)
            {
                // Reference elements become null and value types become their zero value; Count
                // stays the same.
                collection[i] = default(T);
            }
        }

        /// <summary>
        /// Adds a subarray function to all arrays
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="data"></param> 
        /// <param name="index"></param> 
        /// <param name="length"></param> 
        /// <returns></returns>
        public static T[] SubArray<T>(this T[] data, uint index, uint length) 
        {
            T[] result = new T[length];
            // Array.Copy throws if index plus length runs past the end of data. A length of zero
            // gives an empty array.
            Array.Copy(data, index, result, 0, length);
            return result;
        }
    }
}
