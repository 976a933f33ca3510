/*
 * Keeps push topic subscriptions in memory for one process. There is a single shared Manager, a
 * device id made from a new GUID when that instance is created, and a map from topic identifier to
 * the id of the user who subscribed. SubscribeToTopic records the entry and completes at once with
 * true.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace JallaTra.Core.Push
{
    public class PushTopic
    {
        public string Identifier { get; }
        public string Name { get; }

        public PushTopic(string identifier, string name)
        {
            Identifier = identifier;
            Name = name;
        }
    }

    /// <summary>The device's push registration and its topic subscriptions.</summary>
    public class PushManager
    {
        public static PushManager Manager { get; } = new PushManager();

        readonly Dictionary<string, string> mSubscriptions = new Dictionary<string, string>();
        /// <summary>
        /// The "N" format gives 32 hex digits without hyphens. Because the id is not stored, each
        /// process gets a new one.
        /// </summary>
        readonly string mDevice = System.Guid.NewGuid().ToString("N");

        /// <summary>This process's push device id.</summary>
        public string getPushDevice() => mDevice;

        public string GetSubscriptionForTopic(PushTopic topic)
        {
            lock (mSubscriptions)
                return mSubscriptions.ContainsKey(topic.Identifier) ? topic.Identifier : null;
        }

        public Task<bool> SubscribeToTopic(string topic, string userId, string data)
        {
            lock (mSubscriptions)
                mSubscriptions[topic] = userId;
            return Task.FromResult(true);
        }
    }
}
