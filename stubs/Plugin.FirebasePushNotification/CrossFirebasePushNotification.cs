// Stand-in for the Plugin.FirebasePushNotification package: the push service as the app sees it.
// It keeps the subscribed topics and the device token, and lets a run or a test deliver a
// notification (ReceiveNotification, OpenNotification) or refresh the token (RefreshToken).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Plugin.FirebasePushNotification
{
    /// <summary>
    /// The push service of the device.
    /// </summary>
    public interface IFirebasePushNotification
    {
        event EventHandler<FirebasePushNotificationTokenEventArgs> OnTokenRefresh;

        event EventHandler<FirebasePushNotificationDataEventArgs> OnNotificationReceived;

        event EventHandler<FirebasePushNotificationResponseEventArgs> OnNotificationOpened;

        /// <summary>
        /// The device token; empty until RegisterForPushNotifications has issued one.
        /// </summary>
        string Token { get; }

        string[] SubscribedTopics { get; }

        void Subscribe(string topic);

        void Unsubscribe(string topic);

        /// <summary>
        /// Issues a token the first time, raising OnTokenRefresh; later calls change nothing.
        /// </summary>
        void RegisterForPushNotifications();

        void ClearAllNotifications();

        /// <summary>
        /// Delivers a notification while the app runs, raising OnNotificationReceived.
        /// </summary>
        void ReceiveNotification(IDictionary<string, object> data);

        /// <summary>
        /// Delivers a notification the user tapped, raising OnNotificationOpened.
        /// </summary>
        void OpenNotification(IDictionary<string, object> data);

        /// <summary>
        /// Issues a new token, raising OnTokenRefresh.
        /// </summary>
        void RefreshToken();
    }

    /// <summary>
    /// Entry point of the plugin.
    /// </summary>
    public static class CrossFirebasePushNotification
    {
        static IFirebasePushNotification current = new PushService();

        public static bool IsSupported => true;

        public static IFirebasePushNotification Current => current;

        /// <summary>
        /// Forgets the token, the topics and the handlers, as a fresh install would (for a new run
        /// in the same process).
        /// </summary>
        public static void Reset()
        {
            current = new PushService();
        }

        sealed class PushService : IFirebasePushNotification
        {
            readonly object gate = new object();
            readonly SortedSet<string> topics = new SortedSet<string>(StringComparer.Ordinal);
            string token = string.Empty;

            public event EventHandler<FirebasePushNotificationTokenEventArgs> OnTokenRefresh;

            public event EventHandler<FirebasePushNotificationDataEventArgs> OnNotificationReceived;

            public event EventHandler<FirebasePushNotificationResponseEventArgs> OnNotificationOpened;

            public string Token
            {
                get
                {
                    lock (gate)
                    {
                        return token;
                    }
                }
            }

            public string[] SubscribedTopics
            {
                get
                {
                    lock (gate)
                    {
                        return topics.ToArray();
                    }
                }
            }

            public void Subscribe(string topic)
            {
                lock (gate)
                {
                    topics.Add(topic);
                }
            }

            public void Unsubscribe(string topic)
            {
                lock (gate)
                {
                    topics.Remove(topic);
                }
            }

            public void RegisterForPushNotifications()
            {
                lock (gate)
                {
                    if (token.Length != 0)
                    {
                        return;
                    }
                }

                RefreshToken();
            }

            public void ClearAllNotifications()
            {
                // Nothing is shown in a notification tray here, so there is nothing to clear.
            }

            public void ReceiveNotification(IDictionary<string, object> data)
            {
                OnNotificationReceived?.Invoke(this, new FirebasePushNotificationDataEventArgs(data));
            }

            public void OpenNotification(IDictionary<string, object> data)
            {
                OnNotificationOpened?.Invoke(this, new FirebasePushNotificationResponseEventArgs(data));
            }

            public void RefreshToken()
            {
                string issued;
                lock (gate)
                {
                    token = issued = Guid.NewGuid().ToString("N");
                }

                OnTokenRefresh?.Invoke(this, new FirebasePushNotificationTokenEventArgs(issued));
            }
        }
    }

    /// <summary>
    /// The data of a notification that arrived.
    /// </summary>
    public class FirebasePushNotificationDataEventArgs : EventArgs
    {
        public FirebasePushNotificationDataEventArgs(IDictionary<string, object> data)
        {
            Data = data;
        }

        public IDictionary<string, object> Data { get; }
    }

    /// <summary>
    /// The data of a notification the user opened.
    /// </summary>
    public class FirebasePushNotificationResponseEventArgs : EventArgs
    {
        public FirebasePushNotificationResponseEventArgs(IDictionary<string, object> data)
        {
            Data = data;
        }

        public IDictionary<string, object> Data { get; }
    }

    /// <summary>
    /// A newly issued device token.
    /// </summary>
    public class FirebasePushNotificationTokenEventArgs : EventArgs
    {
        public FirebasePushNotificationTokenEventArgs(string token)
        {
            Token = token;
        }

        public string Token { get; }
    }
}
