using System;
using System.Reflection;

namespace Intuit.FenriVex.QBOWinClient.Features.QBNotification
{
    /// <summary>
    /// Holds a subscriber's method while tracking its target object only weakly.
    /// </summary>
    public sealed class ActionReference
    {
        private WeakReference WeakReference
        {
            get;
            set;
        }

        private MethodInfo Method
        {
            get;
            set;
        }

        private Type DelegateType
        {
            get;
            set;
        }

        /// <summary>
        /// Built again from the method and the weakly held target on each read, so the
        /// subscription does not keep its target alive.
        /// </summary>
        public Delegate Target
        {
            get
            {
                return Delegate.CreateDelegate(this.DelegateType, this.WeakReference.Target, this.Method);
            }
        }

        public bool IsAlive
        {
            get
            {
                return this.Method.IsStatic || this.WeakReference.IsAlive;
            }
        }


        public ActionReference(Delegate action)
        {
            this.Method = action.Method;
            this.DelegateType = action.GetType();
            // A static method has no target; it stays alive.
            this.WeakReference = new WeakReference(action.Target);
        }
    }
}
