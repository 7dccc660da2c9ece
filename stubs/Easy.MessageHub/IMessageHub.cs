// Stand-in for Easy.MessageHub's IMessageHub (Easy.MessageHub library, not served): what the
// program's view models and services hold to send messages to each other and to listen for them.
using System;

namespace Easy.MessageHub
{
    public interface IMessageHub
    {
        /// <summary>Hands the message to every subscriber of type T.</summary>
        void Publish<T>(T message);

        /// <summary>Calls the action with every later message of type T.</summary>
        void Subscribe<T>(Action<T> action);
    }
}
