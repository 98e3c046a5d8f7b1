using System.Collections.Generic;
using System.Linq;

namespace CalmeTec
{
    /// <summary>
    /// Helper script for static extension-like methods to simplify some array work
    /// Extremely helpful for static operations on arrays of generic scriptable objects
    /// </summary>
    public static class ArrayUtil
    {
        /// <summary>
        /// Modulo operation, in place of an index value in a plain list
        /// </summary>
        public static void WrapIndex<T>(ref int index, IEnumerable<T> list)
        {
            // An empty list makes the modulo divide by zero.
            int count = list.Count<T>();
            // C# % keeps the sign of the dividend, so count is added before the second modulo. With
            // 5 items, -1 becomes 4 and 7 becomes 2.
            index = (index % count + count) % count;
        }

        /// <summary>
        /// Rotate an existing array forward or backward by one position
        /// </summary>
        public static void RotateArrayForward<T>(ref T[] arr) 
        {
            if(arr.Length == 0) 
            {
                return;
            }
            T item = arr[arr.Length - 1];
            for(int i = arr.Length - 1; i > 0; i--) 
            {
                arr[i] = arr[i-1];
            }
            arr[0] = item;      
        }

        /// <summary>
        /// Every element moves down one index and the first wraps to the end: [a, b, c] becomes [b,
        /// c, a].
        /// </summary>
        public static void RotateArrayBackward<T>(ref T[] arr) 
        {
            if(arr.Length == 0) 
            {
                return;
            }
            T item = arr[0];
            for(int i = 0; i < arr.Length - 1; i++) 
            {
                arr[i] = arr[i+1];
            }
            arr[arr.Length - 1] = item;      
        }
        
    }
}
