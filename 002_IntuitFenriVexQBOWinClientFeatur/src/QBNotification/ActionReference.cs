using System;

namespace Intuit.FenriVex.QBOWinClient.Features.QBNotification
{
    /// <summary>
    /// Holds a subscriber delegate while tracking its target object only weakly.
    /// </summary>
    public sealed class ActionReference
    {
        private WeakReference WeakReference
        {
            get;
            set;
        }

        /// <summary>
        /// This strong reference keeps the delegate alive, but liveness is judged solely by the
        /// weak reference to its target.
        /// </summary>
        public Delegate Target
        {
            get;
            private set;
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
            this.Target = action;
            // For a static method the delegate target is null, so IsAlive is false and the handler
            // is dropped at the next notify.
            this.WeakReference = new WeakReference(action.Target);
        }
    }
}
