// Stand-in for Easy.MessageHub's MessageHub (Easy.MessageHub library, not served): delivers each
// published message, synchronously on the publisher's thread, to every subscriber of its type, in
// the order they subscribed. Subscriptions stay for the hub's lifetime.
using System;
using System.Collections.Generic;

namespace Easy.MessageHub
{
    public class MessageHub : IMessageHub
    {
        private readonly Dictionary<Type, List<Delegate>> _subscribers = new Dictionary<Type, List<Delegate>>();

        public void Publish<T>(T message)
        {
            Delegate[] actions;
            lock (_subscribers)
            {
                if (!_subscribers.TryGetValue(typeof(T), out var list))
                {
                    return;
                }
                // A copy, so that a handler may subscribe while the message is delivered.
                actions = list.ToArray();
            }

            foreach (Action<T> action in actions)
            {
                action(message);
            }
        }

        public void Subscribe<T>(Action<T> action)
        {
            lock (_subscribers)
            {
                if (!_subscribers.TryGetValue(typeof(T), out var list))
                {
                    list = new List<Delegate>();
                    _subscribers.Add(typeof(T), list);
                }
                list.Add(action);
            }
        }
    }
}
