using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace CLRTools
{
    /// <summary>
    /// Listens to the messages of an existing window and raises events for the cursor and
    /// double-click messages; a handler that sets Handled skips the window's default processing.
    /// </summary>
    public class NativeWindowWrapper : NativeWindow
    {
        const int WM_SETCURSOR      = 0x0020;
        const int WM_LBUTTONDBLCLK  = 0x0203;

        /// <summary>
        /// False for a window that another control owns: the wrapper then never destroys it.
        /// </summary>
        private readonly bool mOwnsHandle;

        /// <summary>
        /// Raised for WM_SETCURSOR.
        /// </summary>
        public event HandledEventHandler SetCursor;

        /// <summary>
        /// Raised for WM_LBUTTONDBLCLK.
        /// </summary>
        public event HandledEventHandler DoubleClicked;

        /// <param name="aHandle">Window to listen to</param>
        /// <param name="aOwnsHandle">True if the wrapper owns the window and may destroy it</param>
        public NativeWindowWrapper(IntPtr aHandle, bool aOwnsHandle)
        {
            mOwnsHandle = aOwnsHandle;
            AssignHandle(aHandle);
        }

        /// <summary>
        /// Destroys the window only if the wrapper owns it; otherwise it just stops listening.
        /// </summary>
        public override void DestroyHandle()
        {
            if (mOwnsHandle)
            {
                base.DestroyHandle();
            }
            else
            {
                ReleaseHandle();
            }
        }

        protected override void WndProc(ref Message aMsg)
        {
            HandledEventHandler handler = null;
            if (aMsg.Msg == WM_SETCURSOR)
            {
                handler = SetCursor;
            }
            else if (aMsg.Msg == WM_LBUTTONDBLCLK)
            {
                handler = DoubleClicked;
            }

            if (handler != null)
            {
                HandledEventArgs args = new HandledEventArgs(false);
                handler(this, args);
                if (args.Handled)
                {
                    return;
                }
            }
            base.WndProc(ref aMsg);
        }
    }
}
