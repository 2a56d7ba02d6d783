using System;
using System.Collections.Generic;

namespace CLRTools
{
    public static class WindowFinder
    {
        /// <summary>
        /// Returns every descendant window of aParent.
        /// </summary>
        public static List<IntPtr> FindAllChildren(IntPtr aParent)
        {
            List<IntPtr> result = new List<IntPtr>();
            NativeMethods.EnumChildWindows(aParent, (hWnd, lParam) => { result.Add(hWnd); return true; }, IntPtr.Zero);
            return result;
        }
    }
}
