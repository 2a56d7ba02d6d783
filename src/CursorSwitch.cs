/*
 * Swaps the Windows Forms current cursor for the lifetime of a using block: the constructor saves
 * the old cursor and sets the new one, and Dispose puts the saved one back. WaitCursorSwitch fixes
 * the new cursor to the wait cursor.
 */
using System.Windows.Forms;

namespace CLRTools
{
    public class CursorSwitch : System.IDisposable
    {
        private System.Windows.Forms.Cursor mPriorCursor;

        public CursorSwitch(System.Windows.Forms.Cursor aNewCursor)
        {
            mPriorCursor = System.Windows.Forms.Cursor.Current;
            System.Windows.Forms.Cursor.Current = aNewCursor;
        }

        public void Dispose()
        {
            System.Windows.Forms.Cursor.Current = mPriorCursor;
        }
    }

    public class WaitCursorSwitch : CursorSwitch
    {
        public WaitCursorSwitch()
            : base(Cursors.WaitCursor)
        {
        }
    }
}
