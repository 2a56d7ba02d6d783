using System;
using System.Windows.Forms;

namespace CLRTools
{
    public static class ListViewExtensionMethods
    {
        const int LVM_GETHEADER = 0x101F;

        /// <summary>
        /// Returns the window of the list view's column header.
        /// </summary>
        public static IntPtr GetHeader(this ListView aThis)
        {
            return NativeMethods.SendMessage(aThis.Handle, LVM_GETHEADER, IntPtr.Zero, IntPtr.Zero);
        }
    }
}
