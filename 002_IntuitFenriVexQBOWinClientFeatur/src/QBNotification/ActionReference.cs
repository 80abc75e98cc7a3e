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
                return this.WeakReference.IsAlive;
            }
        }


        public ActionReference(Delegate action)
        {
            this.Method = action.Method;
            this.DelegateType = action.GetType();
            // For a static method the delegate target is null, so IsAlive is false and the handler
            // is dropped at the next notify.
            this.WeakReference = new WeakReference(action.Target);
        }
    }
}
