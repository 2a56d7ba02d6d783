/*
 * ListView that can block column resizing and can stretch its last column to the control's width.
 * Once the control is created, it subscribes to the cursor and double-click events of the header
 * wrapper and marks them handled while resizing is disallowed. WndProc vetoes the header's
 * begin-track notification, and OnKeyDown swallows the Ctrl+numpad-plus shortcut. The handlers are
 * removed when the handle is destroyed. The last column's width is recalculated on creation, on
 * resize and whenever AutoResizeLastColumn changes.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
namespace CLRTools
{
    /// <summary>
    /// ListView subclass that provides additional features, such as:
    /// - ability to prevent column resizing
    /// - automatic resize of the last column in details view to fill parent
    /// </summary>
    public class ListViewEx : ListView
    {
        /// <summary>
        /// Wrapper over the window returned by GetHeader. It is null until OnCreateControl runs and
        /// is null again after the handle is destroyed.
        /// </summary>
        private NativeWindowWrapper mHeader;

        /// <summary>
        /// Raised when the AllowColumnResize property changes.
        /// </summary>
        [Category("Property Changed"), Description("Event raised when the AllowColumnResize property changes")]
        public event EventHandler AllowColumnResizeChanged;

        /// <summary>
        /// Raised when the AutoResizeLastColumn property changes.
        /// </summary>
        [Category("Property Changed"), Description("Event raised when the AutoResizeLastColumn property changes")]
        public event EventHandler AutoResizeLastColumnChanged;

        private bool mAllowColumnResize = true;

        /// <summary>
        /// Prevent user-resizing of columns, if false.
        /// </summary>
        [Category("Behavior"), Description("Allow the user to size column headings or not")]
        public bool AllowColumnResize
        {
            get { return mAllowColumnResize; }
            set
            {
                // The event fires only on an actual change; assigning the same value does nothing.
                if (mAllowColumnResize != value)
                {
                    mAllowColumnResize = value;

                    OnAllowColumnResizeChanged();
                }
            }
        }
        
        /// <summary>
        /// Raises the  AllowColumnResizeChanged event.
        /// </summary>
        protected virtual void OnAllowColumnResizeChanged()
        {
            if (AllowColumnResizeChanged != null)
            {
                // The sender is this control and the event args are null, so handlers must not
                // read them.
                AllowColumnResizeChanged(this, null);
            }
        }

        private bool mAutoResizeLastColumn;

        /// <summary>
        /// when the control is in Details view, the last column is automatically 
        /// resized when the control is resized.
        /// </summary>
        [Category("Behavior"), Description("Automatically resize the last column width to fit the parent container when in Details view")]
        public bool AutoResizeLastColumn
        {
            get { return mAutoResizeLastColumn; } 
            set
            {
                if (mAutoResizeLastColumn != value)
                {
                    mAutoResizeLastColumn = value;
                    OnAutoResizeLastColumnChanged();
                }   
            }
        }

        /// <summary>
        /// Raises the  AutoResizeLastColumnChanged event.
        /// </summary>
        protected virtual void OnAutoResizeLastColumnChanged()
        {
            // The width is recalculated before handlers run. When the feature is switched off,
            // UpdateLastColumnWidth leaves the columns unchanged.
            UpdateLastColumnWidth();
            if (AutoResizeLastColumnChanged != null)
            {
                AutoResizeLastColumnChanged(this, null);
            }
        }

        /// <summary>
        /// Raises the CreateControl event.
        /// </summary>
        protected override void OnCreateControl()
        {
            base.OnCreateControl();

            // Created after base creation, when the list view's handle exists.
            mHeader                 = new NativeWindowWrapper(this.GetHeader(), false);

            mHeader.SetCursor       += this.mHeader_SetCursor; 
            mHeader.DoubleClicked   += this.mHeader_DoubleClicked;

            UpdateLastColumnWidth();
        }

        /// <summary>
        /// Raises the Resize event after stretching the last column to the new width.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            UpdateLastColumnWidth();
            base.OnResize(e);
        }

        /// <summary>
        /// Prevent double-clicks on column header from resizing the column if this
        /// feature is disabled.
        /// </summary>
        private void mHeader_DoubleClicked(object sender, HandledEventArgs e)
        {
            if (!mAllowColumnResize)
            {
                // Handled is set only while resizing is disallowed; it is the signal returned to
                // the header wrapper.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Prevent cursor feedback if column resizing is disabled
        /// </summary>
        private void mHeader_SetCursor(object sender, HandledEventArgs e)
        {
            if (!mAllowColumnResize)
            {
                e.Handled = true;
            }
        }

        private void UpdateLastColumnWidth()
        {
            // Does nothing when the feature is off or the list has no columns.
            if (mAutoResizeLastColumn && (Columns.Count > 0))
            {
                // The last column gets the client width, which leaves out borders and scroll bars,
                // minus all other column widths. For example, a client width of 400 with columns of
                // 100 and 120 before it gives 180.
                int lWidth = base.ClientSize.Width;

                for (int x = 0; x < Columns.Count - 1; ++x)
                {
                    lWidth -= Columns[x].Width;
                }
                // just stretch to edge ... We'll let the last column overflow if needed, this
                // is only likely to be for a very wide heading or very few columns. 
                Columns[Columns.Count - 1].Width = lWidth;

            }
        }

        /// <summary>
        /// Raised when the control handle has been destroyed. Unwires events and does
        /// some NativeWindow destruction.
        /// </summary>
        /// <param name="aArgs">Empty parameters</param>
        protected override void OnHandleDestroyed(EventArgs aArgs)
        {
            // Unsubscribes so the wrapper no longer calls back into this control.
            if (this.mHeader != null)
            {
                this.mHeader.SetCursor      -= this.mHeader_SetCursor;
                this.mHeader.DoubleClicked  -= this.mHeader_DoubleClicked;
            }
            mHeader             = null;

            base.OnHandleDestroyed(aArgs);
        }

        /// <summary>
        /// Get messages
        /// </summary>
        /// <param name="aMsg"></param>
        protected override void WndProc(ref System.Windows.Forms.Message aMsg)
        {
            // While resizing is allowed, every message goes straight to the base list view.
            if (mAllowColumnResize)
            {
                base.WndProc(ref aMsg);
                return;
            }

            // 0x4E is WM_NOTIFY and -326 is HDN_BEGINTRACKW. Because && short-circuits, the NMHDR
            // is read from lParam only after the message number matches, since other messages'
            // lParam is not a notification pointer.
            if (aMsg.Msg == 0x004E                                          // WM_NOTIFY from header control
            && ((NativeMethods.NMHDR)aMsg.GetLParam(typeof(NativeMethods.NMHDR))).code == -326) // HDN_BEGINTRACKW, column resize begin
            {
                // A result of 1 cancels the drag before it starts, and base processing is skipped
                // for this notification.
                aMsg.Result = (IntPtr)1;                                    // disallow
            }
            else
            {
                base.WndProc(ref aMsg);                                     // pass to default processing
            }
        }

        /// <summary>
        /// Prevents Ctrl+Add (numeric keypad plus) from auto-sizing the columns,
        /// if AllowColumnResize is false.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Keys.Add (107) is the numeric keypad plus key; KeyCode is compared because Mono's
            // KeyValue also carries the modifiers. Modifiers must be exactly Control, so
            // Ctrl+Shift+plus still reaches the base.
            if (!mAllowColumnResize && e.KeyCode == Keys.Add && e.Modifiers == Keys.Control)
            {
                // base.OnKeyDown is skipped as well, so KeyDown subscribers never see this
                // keystroke.
                e.Handled = true;
            }
            else
            {
                base.OnKeyDown(e);
            }
        }
    }
}
