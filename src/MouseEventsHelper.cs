/*
 * Tracks mouse enter, leave and hover-tooltip timing for WinForms controls by polling the cursor
 * on a 100 ms timer instead of relying on control events. Each registered control gets one
 * ControlState in a shared list; the Register and DeRegister extension methods add or remove
 * delegates on that entry, and the timer handler reads a snapshot of the list to fire Enter,
 * Leave, ShowTooltip and HideTooltip on state changes. The list is created lazily on first lookup,
 * and entries leave it when all four delegates are gone or the control is disposed. Mouse up and
 * down repaints use ordinary control events but find the control to repaint through the same list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace CLRTools
{
    public static class MouseEventsHelper
    {

        /// <summary>
        /// Per-control record; MouseOver and the ToolTip fields are only changed by the timer
        /// handler and by the tooltip register and update methods.
        /// </summary>
        private class ControlState
        {
            public Control Ctrl;
            public bool MouseOver = false;
            public bool ToolTipShowing = false;

            public Action Enter = null;
            public Action Leave = null;

            public Action ShowTooltip = null;
            public Action HideTooltip = null;

            /// <summary>
            /// Delay and elapsed time are both in milliseconds; elapsed grows by 100 on each tick
            /// while the cursor stays put.
            /// </summary>
            public uint ToolTipAutomaticDelay = 0;
            public uint ToolTipElapsedTime = 0;
            /// <summary>
            /// Anchor point for hover timing; any cursor move away from it restarts the count.
            /// </summary>
            public Point ToolTipInitialPosition;
        }

        /// <summary>
        /// One entry per control at most, since GetState returns an existing entry before adding
        /// one.
        /// </summary>
        private static List<ControlState> mMonitored = new List<ControlState>();

        private static SimpleSingleThreadTimer mTimer;

        /// <summary>
        /// Called from every GetState, so the timer starts on the first registration or lookup and
        /// is never created twice.
        /// </summary>
        private static void Init()
        {
            if (mTimer != null)
                return;

            mTimer = new SimpleSingleThreadTimer(100);
            mTimer.Elapsed += mTimer_Elapsed;
            mTimer.Enabled = true;
        }


        private static ControlState GetState(Control aCtrl, bool aCreateIfMissing = false)
        {
            Init();

            // The list is locked because the timer reads it on a pool thread.
            lock (mMonitored)
            {
                foreach (ControlState s in mMonitored)
                    if (s.Ctrl == aCtrl)
                        return s;

                if (aCreateIfMissing)
                {
                    ControlState res = new ControlState() { Ctrl = aCtrl };
                    mMonitored.Add(res);
                    return res;
                }
            }

            return null;
        }


        /// <summary>
        /// Only the four delegates count as use, so an entry created only for mouse up and down
        /// repaints stays until its control is disposed.
        /// </summary>
        private static void RemoveIfUnused(ControlState aState)
        {
            if (aState.ShowTooltip == null
                && aState.HideTooltip == null
                && aState.Enter == null
                && aState.Leave == null)
            {
                lock (mMonitored)
                {
                    if (mMonitored.Contains(aState))
                        mMonitored.Remove(aState);
                }
            }
        }


        public static void RegisterEnter(this Control aThis, Action aEnter)
        {
            ControlState state = GetState(aThis, true);
            state.Enter += aEnter;
        }

        /// <summary>
        /// This creates an entry if none exists, but changes the delay only when both tooltip
        /// actions are registered; it also restarts the count so the new delay is measured from
        /// now.
        /// </summary>
        public static void UpdateAutomaticDelay(this Control aThis, uint aAutomaticDelay)
        {
            ControlState state = GetState(aThis, true);
            if (state.ShowTooltip != null && state.HideTooltip != null)
            {
                state.ToolTipElapsedTime = 0;
                state.ToolTipAutomaticDelay = aAutomaticDelay;
            }
        }

        /// <summary>
        /// Registering again replaces the delay and resets timing for the whole entry, so the
        /// tooltip starts hidden and counts from the current cursor position.
        /// </summary>
        public static void RegisterShowHideTooltip(this Control aThis, Action aShowAction, Action aHideAction, uint aAutomaticDelay)
        {
            ControlState state = GetState(aThis, true);
            state.ShowTooltip += aShowAction;
            state.HideTooltip += aHideAction;
            state.ToolTipInitialPosition = Cursor.Position;
            state.ToolTipShowing = false;
            state.ToolTipElapsedTime = 0;
            state.ToolTipAutomaticDelay = aAutomaticDelay;
        }

        public static void DeRegisterShowHideTooltip(this Control aThis, Action aShowAction, Action aHideAction)
        {
            ControlState state = GetState(aThis);
            if (state == null)
                return;

            state.ShowTooltip -= aShowAction;
            state.HideTooltip -= aHideAction;
            RemoveIfUnused(state);
        }

        public static void DeRegisterEnter(this Control aThis, Action aEnter)
        {
            ControlState state = GetState(aThis);
            if (state == null)
                return;

            state.Enter -= aEnter;
            RemoveIfUnused(state);
        }

        public static void RegisterLeave(this Control aThis, Action aLeave)
        {
            ControlState state = GetState(aThis, true);
            state.Leave += aLeave;
        }

        public static void DeRegisterLeave(this Control aThis, Action aLeave)
        {
            ControlState state = GetState(aThis);
            if (state == null)
                return;

            state.Leave -= aLeave;
            RemoveIfUnused(state);
        }

        public static void RegisterInvalidateOnEnterLeave(this Control aThis)
        {
            aThis.RegisterEnter(aThis.Invalidate);
            aThis.RegisterLeave(aThis.Invalidate);
        }

        public static void DeRegisterInvalidateOnEnterLeave(this Control aThis)
        {
            aThis.DeRegisterEnter(aThis.Invalidate);
            aThis.DeRegisterLeave(aThis.Invalidate);
        }

        private static void DoRegisterDeRegisterInvalidateOnMouseUpDown(this Control aThis, bool aRegister, bool aIncludeChildren = true, ControlState aState = null)
        {
            // Only the top control gets an entry (when registering); children receive it through
            // aState and never get their own, so the Invalidate handler walks up from a child to
            // reach the top control.
            ControlState state = aState ?? GetState(aThis, aRegister);

            if (aRegister)
            {
                // Invalidate is a static method, so the same delegate is added here and removed
                // below, which lets deregistration match it.
                aThis.MouseDown += Invalidate;
                aThis.MouseUp += Invalidate;
            }
            else
            {
                aThis.MouseDown -= Invalidate;
                aThis.MouseUp -= Invalidate;
            }

            if (aIncludeChildren)
                foreach (Control c in aThis.Controls)
                    DoRegisterDeRegisterInvalidateOnMouseUpDown(c, aRegister, aIncludeChildren, state);
        }

        private static void Invalidate(object sender, MouseEventArgs e)
        {
            // The sender or its nearest parent with a monitored state is invalidated, so a click on
            // a child registered with its top control repaints that control.
            for (Control c = sender as Control; c != null; c = c.Parent)
            {
                ControlState state = GetState(c);
                if (state != null)
                {
                    state.Ctrl.Invalidate();
                    return;
                }
            }
        }

        public static void RegisterInvalidateOnMouseUpDown(this Control aThis, bool aIncludeChildren = true)
        {
            aThis.DoRegisterDeRegisterInvalidateOnMouseUpDown(true, aIncludeChildren);
        }

        public static void DeRegisterInvalidateOnMouseUpDown(this Control aThis, bool aIncludeChildren = true)
        {
            aThis.DoRegisterDeRegisterInvalidateOnMouseUpDown(false, aIncludeChildren);
        }

        public static bool IsMouseOver(this Control aThis)
        {
            // The window under the cursor matches either the control itself or any descendant
            // window, so hovering a child still counts as over the control.
            IntPtr wnd = NativeMethods.WindowFromPoint(Cursor.Position);

            bool res = wnd == aThis.Handle;
            if (!res)
                res = WindowFinder.FindAllChildren(aThis.Handle).Contains(wnd);

            return res;
        }

        private static bool ShouldShowTooltip(ControlState aControlState)
        {
            return !aControlState.ToolTipShowing
                   && aControlState.ToolTipElapsedTime >= aControlState.ToolTipAutomaticDelay;
        }

        private static bool ShouldHideTooltip(ControlState aControlState)
        {
            // With a delay of 500, the tooltip hides once the count reaches 5000 ms, or as soon as
            // the cursor leaves the anchor point.
            return aControlState.ToolTipShowing
                   && (aControlState.ToolTipInitialPosition != Cursor.Position
                       || aControlState.ToolTipElapsedTime >= aControlState.ToolTipAutomaticDelay * 10);
        }

        /// <summary>
        /// Recurses through all descendants and returns true as soon as any of them holds the mouse
        /// capture.
        /// </summary>
        public static bool HasCapture(this Control aCtrl)
        {
            bool res = aCtrl.Capture;
            if (!res)
            {
                foreach (Control c in aCtrl.Controls)
                    if (c.HasCapture())
                        return true;
            }

            return res;
        }
        private static void mTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // This loop runs backwards so that RemoveAt does not shift entries that have not been
            // checked yet. Removing disposed controls here also keeps the foreach below from
            // touching them. The foreach walks a copy, so UI code and the Enter and Leave
            // callbacks may register and deregister meanwhile.
            ControlState[] states;
            lock (mMonitored)
            {
                for (int i = mMonitored.Count - 1; i >= 0; i--)
                {
                    if (mMonitored[i].Ctrl.IsDisposed)
                        mMonitored.RemoveAt(i);
                }
                states = mMonitored.ToArray();
            }

            // Disabled or hidden controls are skipped entirely, so their MouseOver flag keeps its
            // old value and Enter or Leave fires only after they become usable again.
            foreach (ControlState s in states)
            {
                Control ctrl = s.Ctrl;
                if (!ctrl.Enabled || !ctrl.Visible)
                    continue;

                if (ctrl.IsMouseOver())
                {
                    // Enter and Leave fire only on a change of MouseOver, not on every tick.
                    if (!s.MouseOver)
                    {
                        s.MouseOver = true;
                        if (s.Enter != null)
                            s.Enter();
                    }
                }
                else
                {
                    if (s.MouseOver)
                    {
                        s.MouseOver = false;
                        if (s.Leave != null)
                            s.Leave();
                    }
                }

                // Tooltip timing runs only when both actions are set, so ShowTooltip and
                // HideTooltip are never invoked while null here.
                if (s.ShowTooltip != null && s.HideTooltip != null)
                {
                    // Unlike IsMouseOver, this needs the control's own window under the cursor, so
                    // hovering a child window resets the count instead of advancing it.
                    if (s.ToolTipInitialPosition == Cursor.Position && s.Ctrl.Handle == NativeMethods.WindowFromPoint(Cursor.Position))
                    {
                        // For a delay of 500, ticks give 100, 200, ... 500; on the fifth still
                        // tick ShouldShowTooltip passes and the count drops back to 0 to time the
                        // hide. A delay of 0 shows on the first still tick.
                        s.ToolTipElapsedTime += 100;
                        if (ShouldShowTooltip(s))
                        {
                            s.ShowTooltip();
                            s.ToolTipElapsedTime = 0;
                            s.ToolTipShowing = true;
                        }
                        else if (ShouldHideTooltip(s))
                        {
                            s.HideTooltip();
                            s.ToolTipElapsedTime = 0;
                            s.ToolTipShowing = false;
                        }
                    }
                    else
                    {
                        // A moved cursor or a different window under it hides a visible tooltip
                        // and re-anchors, so showing needs the full delay again from the new
                        // position.
                        if (s.ToolTipShowing)
                            s.HideTooltip();

                        s.ToolTipInitialPosition = Cursor.Position;
                        s.ToolTipElapsedTime = 0;
                        s.ToolTipShowing = false;
                    }
                }
            }
        }

    }
}
