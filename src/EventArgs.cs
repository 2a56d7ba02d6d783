/*
 * Event argument classes carrying one typed value: EventArgs<T> stores a settable value and the
 * subclasses give it domain names. ControlColEventArgs adds a checked flag and a view handle, and
 * AnimationEventArgs adds a frame number; these extra fields are fixed at construction, unlike
 * Value.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;


namespace CLRTools
{
    public class EventArgs<T> : System.EventArgs
    {
        private T mValue;

        public EventArgs(T aValue)
        {
            mValue = aValue;
        }

        public T Value
        {
            get
            {
                return mValue;
            }

            set
            {
                mValue = value;
            }
        }

        /// <summary>
        /// Lets handler code use the arguments where a T is expected; a null argument throws
        /// ArgumentException rather than a NullReferenceException.
        /// </summary>
        public static implicit operator T(EventArgs<T> aThis)
        {
            if (aThis == null)
            {
                Trace.WriteLine("Throw Exception:No generic input for operator");
                throw new ArgumentException();
            }

            return aThis.Value;
        }
    }


    public class StringEventArgs : EventArgs<string>
    {
        public StringEventArgs(string aString)
            : base(aString)
        {
        }

        public string String
        {
            get
            {
                return this.Value;
            }
            set
            {
                this.Value = value;
            }
        }
    }

    public class ControlColEventArgs : EventArgs<Control.ControlCollection>
    {
        private readonly Boolean mBtnCheck;
        /// <summary>
        /// Stays IntPtr.Zero when a constructor without a view handle is used, just as mBtnCheck
        /// stays false without a flag.
        /// </summary>
        private readonly IntPtr mViewHandle = IntPtr.Zero;

        public ControlColEventArgs(Control.ControlCollection aCollection)
            : base(aCollection)
        {
            mBtnCheck = false;
        }

        public ControlColEventArgs(Control.ControlCollection aCollection, Boolean aBtnCheck)
            : base(aCollection)
        {
            mBtnCheck = aBtnCheck;
        }

        public ControlColEventArgs(Control.ControlCollection aCollection, IntPtr aViewHandle)
            : base(aCollection)
        {
            mViewHandle = aViewHandle;
        }

        public ControlColEventArgs(Control.ControlCollection aCollection, Boolean aBtnCheck, IntPtr aViewHandle)
            : base(aCollection)
        {
            mBtnCheck = aBtnCheck;
            mViewHandle = aViewHandle;
        }

        /// <summary>
        /// Another name for Value; setting it replaces the collection seen through Value as well.
        /// </summary>
        public Control.ControlCollection Collections
        {
            get
            {
                return this.Value;
            }

            set
            {
                this.Value = value;
            }
        }

        public Boolean BtnChecked
        {
            get
            {
                return mBtnCheck;
            }
        }

        public IntPtr ViewHandle
        {
            get
            {
                return mViewHandle;
            }
        }
    }

    public class AnimationEventArgs : ControlColEventArgs
    {
        /// <summary>
        /// Stays -1 when no frame number is supplied.
        /// </summary>
        readonly private int mAnimationFrame = -1;

        public AnimationEventArgs(Control.ControlCollection aCollection, Boolean aBtnCheck, IntPtr aViewHandle)
            : base(aCollection, aBtnCheck, aViewHandle)
        {
        }

        public AnimationEventArgs(Control.ControlCollection aCollection, Boolean aBtnCheck, IntPtr aViewHandle, int aAnimationFrame)
            : base(aCollection, aBtnCheck, aViewHandle)
        {
            mAnimationFrame = aAnimationFrame;
        }

        public int AnimationFrame
        {
            get
            {
                return mAnimationFrame;
            }
        }
    }
}
