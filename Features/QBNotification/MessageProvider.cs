/*
 * Routes messages by type. Register stores each handler as an ActionReference in a list for its
 * message type. Notify builds delegates for the live entries and calls them with the message.
 * Unregister removes one matching entry. Handlers whose targets have been garbage-collected are
 * pruned during Notify, so they need no Unregister. Every read and write of the dictionary happens
 * under one lock, while the handlers themselves run outside it.
 */
using System;
using System.Collections.Generic;

namespace Intuit.FenriVex.QBOWinClient.Features.QBNotification
{
    public sealed class MessageProvider : IMessageProvider
    {
        /// <summary>
        /// Maps each message type to its subscribed handlers in registration order; a type whose
        /// list becomes empty is removed, so every stored list holds at least one entry.
        /// </summary>
        private Dictionary<Type, List<ActionReference>> _subscribers = new Dictionary<Type, List<ActionReference>>();

        // Lock used to lock the whole class. Cannot lock individual message type, since the dictionary could always
        // be changed.
        private object _lock = new object();

        public void Register<TMessage>(Action<TMessage> handler)
        {
            lock (this._lock)
            {
                List<ActionReference> actions;
                if (this._subscribers.ContainsKey(typeof(TMessage)))
                {
                    actions = this._subscribers[typeof(TMessage)];
                    // Registering the same handler twice adds two entries, so it is called twice
                    // on each Notify.
                    actions.Add(new ActionReference(handler));
                }
                else
                {
                    actions = new List<ActionReference>();
                    actions.Add(new ActionReference(handler));
                    this._subscribers[typeof(TMessage)] = actions;
                }
            }
        }

        public void Unregister<TMessage>(Action<TMessage> handler)
        {
            lock (this._lock)
            {
                if (this._subscribers.ContainsKey(typeof(TMessage)))
                {
                    List<ActionReference> actions = this._subscribers[typeof(TMessage)];

                    // Search the handler with the same Target and function.
                    // Need to iterate to make sure the Method and target are equal
                    ActionReference actionToRemove = null;
                    foreach (ActionReference action in actions)
                    {
                        // Compares the target and method of a rebuilt delegate with those of the
                        // handler, because the rebuilt delegate and the passed one are different
                        // objects.
                        if (((Action<TMessage>)action.Target).Target == handler.Target && ((Action<TMessage>)action.Target).Method.Equals(handler.Method))
                        {
                            actionToRemove = action;
                            break;
                        }
                    }

                    // Only the first match is removed; if none matched, Remove(null) leaves the
                    // list unchanged.
                    actions.Remove(actionToRemove);

                    if (actions.Count == 0)
                    {
                        this._subscribers.Remove(typeof(TMessage));
                    }
                }
            }
        }

        /// <summary>
        /// Calls the handlers from a snapshot taken under the lock, so a handler may Register or
        /// Unregister without disturbing this loop; a type with no subscribers results in no calls.
        /// </summary>
        public void Notify<TMessage>(TMessage message)
        {
            List<Action<TMessage>> notifyActions = this.RefreshAndGetSubscribers<TMessage>();

            foreach (Action<TMessage> action in notifyActions)
            {
                action(message);
            }
        }

        private List<Action<TMessage>> RefreshAndGetSubscribers<TMessage>()
        {
            List<Action<TMessage>> liveActions = new List<Action<TMessage>>();
            List<ActionReference> deadActions = new List<ActionReference>();

            // Clean up the dead subscribers and returns a list of action as the result
            List<ActionReference> actionReferences;
            lock (this._lock)
            {
                if (this._subscribers.ContainsKey(typeof(TMessage)))
                {
                    actionReferences = this._subscribers[typeof(TMessage)];
                    foreach (ActionReference actionReference in actionReferences)
                    {
                        if (actionReference.IsAlive)
                        {
                            liveActions.Add((Action<TMessage>)actionReference.Target);
                        }
                        else
                        {
                            // An instance handler whose target has been collected; it is dropped
                            // below, so later calls skip it.
                            deadActions.Add(actionReference);
                        }
                    }

                    // Remove dead action references
                    foreach (ActionReference deadAction in deadActions)
                    {
                        actionReferences.Remove(deadAction);
                    }

                    // Remove empty lists
                    if (actionReferences.Count == 0)
                    {
                        this._subscribers.Remove(typeof(TMessage));
                    }
                }
            }
            return liveActions;
        }
    }
}
