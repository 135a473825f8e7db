using System;
using System.Collections.Generic;
using System.Linq;

namespace TheraMon2Client.EventAggregator
{
    /// <summary>
    /// Channel ids that are published under a name. Other channels are used as plain numbers by
    /// their publishers and subscribers: 20 connection id, 30 busy flag.
    /// </summary>
    public static class MessageType
    {
        /// <summary>Status bar text under the key "message".</summary>
        public const int ReaderMessage = 1;

        /// <summary>Two-letter language under the key "language".</summary>
        public const int LanguageChanged = 10;

        /// <summary>Reading flag under the key "reading".</summary>
        public const int SetReading = 40;
    }

    /// <summary>
    /// One published message: the values the sender passed, looked up by key.
    /// </summary>
    public class EventMessage
    {
        private readonly Dictionary<string, object> _values;

        public EventMessage(IEnumerable<KeyValuePair<string, object>> values)
        {
            _values = values.ToDictionary(v => v.Key, v => v.Value);
        }

        /// <summary>
        /// A key the sender did not pass gives the default value of T.
        /// </summary>
        public T GetValue<T>(string key)
        {
            object value;
            return _values.TryGetValue(key, out value) ? (T)value : default(T);
        }
    }

    /// <summary>
    /// Process-wide publish and subscribe by channel id. Send calls every subscriber of the channel
    /// synchronously on the sender's thread, so subscribers that touch controls marshal themselves.
    /// </summary>
    public static class EventAggregatorExtensions
    {
        private static readonly Dictionary<int, List<Action<EventMessage>>> Subscribers = new Dictionary<int, List<Action<EventMessage>>>();

        public static void Subscribe(this object subscriber, int channel, Action<EventMessage> action)
        {
            lock (Subscribers)
            {
                List<Action<EventMessage>> actions;
                if (!Subscribers.TryGetValue(channel, out actions))
                {
                    Subscribers[channel] = actions = new List<Action<EventMessage>>();
                }

                actions.Add(action);
            }
        }

        public static void Send(this object sender, int channel, params KeyValuePair<string, object>[] values)
        {
            Action<EventMessage>[] actions;
            lock (Subscribers)
            {
                List<Action<EventMessage>> subscribed;
                if (!Subscribers.TryGetValue(channel, out subscribed))
                {
                    return;
                }

                // A copy, so a subscriber may subscribe again while the message is delivered.
                actions = subscribed.ToArray();
            }

            var message = new EventMessage(values);
            foreach (var action in actions)
            {
                action(message);
            }
        }
    }
}
