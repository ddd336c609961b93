// Stands in for the MvvmCross Messenger plugin: a hub that delivers published messages
// synchronously to the subscribers of the message type. Subscribers are held strongly until their
// token is unsubscribed or disposed.
using System;
using System.Collections.Generic;
using System.Linq;

namespace MvvmCross.Plugin.Messenger
{
    public abstract class MvxMessage
    {
        /// <summary>
        /// A null sender is stored here as given, while MvvmCross's MvxMessage throws
        /// ArgumentNullException for it.
        /// </summary>
        protected MvxMessage(object sender)
        {
            Sender = sender;
        }

        public object Sender { get; }
    }

    public sealed class MvxSubscriptionToken : IDisposable
    {
        private readonly Action _unsubscribe;

        public MvxSubscriptionToken(Guid id, Action unsubscribe)
        {
            Id = id;
            _unsubscribe = unsubscribe;
        }

        public Guid Id { get; }

        public void Dispose() => _unsubscribe?.Invoke();
    }

    public interface IMvxMessenger
    {
        MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction) where TMessage : MvxMessage;
        void Unsubscribe<TMessage>(MvxSubscriptionToken subscriptionId) where TMessage : MvxMessage;
        void Publish<TMessage>(TMessage message) where TMessage : MvxMessage;
    }

    public class MvxMessengerHub : IMvxMessenger
    {
        private readonly Dictionary<Type, Dictionary<Guid, Delegate>> _subscriptions = new Dictionary<Type, Dictionary<Guid, Delegate>>();

        public MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction) where TMessage : MvxMessage
        {
            Guid id = Guid.NewGuid();
            lock (_subscriptions)
            {
                if (!_subscriptions.TryGetValue(typeof(TMessage), out var subscribers))
                    _subscriptions[typeof(TMessage)] = subscribers = new Dictionary<Guid, Delegate>();
                subscribers[id] = deliveryAction;
            }
            return new MvxSubscriptionToken(id, () => Remove(typeof(TMessage), id));
        }

        /// <summary>A null or already removed token is ignored.</summary>
        public void Unsubscribe<TMessage>(MvxSubscriptionToken subscriptionId) where TMessage : MvxMessage
        {
            if (subscriptionId != null)
                Remove(typeof(TMessage), subscriptionId.Id);
        }

        /// <summary>Delivers to a snapshot, so handlers may subscribe or unsubscribe meanwhile.</summary>
        public void Publish<TMessage>(TMessage message) where TMessage : MvxMessage
        {
            List<Delegate> subscribers;
            lock (_subscriptions)
            {
                if (!_subscriptions.TryGetValue(typeof(TMessage), out var byId))
                    return;
                subscribers = byId.Values.ToList();
            }
            foreach (Action<TMessage> deliver in subscribers)
                deliver(message);
        }

        private void Remove(Type messageType, Guid id)
        {
            lock (_subscriptions)
            {
                if (_subscriptions.TryGetValue(messageType, out var subscribers))
                    subscribers.Remove(id);
            }
        }
    }
}
