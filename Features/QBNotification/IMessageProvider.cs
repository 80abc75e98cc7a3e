using System;

namespace Intuit.FenriVex.QBOWinClient.Features.QBNotification
{
    /// <summary>
    /// Typed publish/subscribe hub: handlers are keyed by the message type parameter, so a handler
    /// registered for a base type does not receive derived-type messages.
    /// </summary>
    public interface IMessageProvider
    {

        /// <summary>
        /// This API is used to register the action to the message.
        /// When the message is notified, all actions registered with the message type would be called.
        /// </summary>
        void Register<TMessage>(Action<TMessage> handler);

        /// <summary>
        /// This API is used to unregister the action to the message.
        /// When the message is notified, the unregistered actions would not be called.
        /// </summary>
        void Unregister<TMessage>(Action<TMessage> handler);

        /// <summary>
        /// This API is used to notify a message. All the registered actions to the message type would be called.
        /// </summary>
        void Notify<TMessage>(TMessage message);

    }
}
