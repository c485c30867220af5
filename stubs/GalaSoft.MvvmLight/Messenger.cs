// Stand-in for GalaSoft.MvvmLight.Messaging (MvvmLightLibs is not served here): a thread-safe messenger
// that delivers each message, on the sender's thread, to every action registered for its type.
using System;
using System.Collections.Generic;

namespace GalaSoft.MvvmLight.Messaging
{
    /// <summary>
    /// Sending a message calls, in registration order, each action registered for exactly its type.
    /// </summary>
    public interface IMessenger
    {
        void Register<TMessage>(object recipient, Action<TMessage> action);

        void Send<TMessage>(TMessage message);
    }

    public class Messenger : IMessenger
    {
        private static readonly Messenger _default = new Messenger();
        private readonly Dictionary<Type, List<Delegate>> _actions = new Dictionary<Type, List<Delegate>>();

        public static Messenger Default
        {
            get { return _default; }
        }

        /// <summary>
        /// Ignores the recipient and holds the action strongly, unlike MvvmLight's weak references.
        /// </summary>
        public void Register<TMessage>(object recipient, Action<TMessage> action)
        {
            lock (_actions)
            {
                List<Delegate> list;
                if (!_actions.TryGetValue(typeof(TMessage), out list))
                {
                    list = new List<Delegate>();
                    _actions.Add(typeof(TMessage), list);
                }
                list.Add(action);
            }
        }

        public void Send<TMessage>(TMessage message)
        {
            Delegate[] actions;
            lock (_actions)
            {
                List<Delegate> list;
                if (!_actions.TryGetValue(typeof(TMessage), out list))
                {
                    return;
                }
                actions = list.ToArray();
            }
            foreach (Action<TMessage> action in actions)
            {
                action(message);
            }
        }
    }
}
