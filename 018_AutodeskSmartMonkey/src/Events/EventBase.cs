namespace Autodesk.SmartMonkey.Events
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// A process-wide event of one kind: one instance per event type (Instance), whose subscribers get each
    /// published argument in the order they subscribed. Subscribers are mostly lambdas, so they are held
    /// strongly until unsubscribed.
    /// </summary>
    public abstract class EventBase<TEvent, TArgs> where TEvent : EventBase<TEvent, TArgs>, new()
    {
        private static readonly TEvent s_instance = new TEvent();
        private readonly List<Action<TArgs>> m_subscribers = new List<Action<TArgs>>();

        public static TEvent Instance
        {
            get { return s_instance; }
        }

        public void Subscribe(Action<TArgs> action)
        {
            lock (m_subscribers)
            {
                m_subscribers.Add(action);
            }
        }

        public void Unsubscribe(Action<TArgs> action)
        {
            lock (m_subscribers)
            {
                m_subscribers.Remove(action);
            }
        }

        public void Publish(TArgs args)
        {
            Action<TArgs>[] subscribers;
            lock (m_subscribers)
            {
                subscribers = m_subscribers.ToArray();
            }
            foreach (var subscriber in subscribers)
            {
                subscriber(args);
            }
        }
    }
}
