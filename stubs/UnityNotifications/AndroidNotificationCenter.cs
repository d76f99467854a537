// Stand-in for Unity's Mobile Notifications package (Unity.Notifications.Android): keeps the scheduled notifications
// by id so a test can see them; no device shows anything.
using System;
using System.Collections.Generic;

namespace Unity.Notifications.Android
{
    public enum Importance
    {
        None = 0,
        Low = 2,
        Default = 3,
        High = 4
    }

    public struct AndroidNotificationChannel
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public Importance Importance { get; set; }

        public AndroidNotificationChannel(string id, string name, string description, Importance importance)
        {
            Id = id;
            Name = name;
            Description = description;
            Importance = importance;
        }
    }

    public struct AndroidNotification
    {
        public string Title { get; set; }
        public string Text { get; set; }
        public DateTime FireTime { get; set; }

        public AndroidNotification(string title, string text, DateTime fireTime)
        {
            Title = title;
            Text = text;
            FireTime = fireTime;
        }
    }

    public static class AndroidNotificationCenter
    {
        static readonly Dictionary<string, AndroidNotificationChannel> channels = new Dictionary<string, AndroidNotificationChannel>();
        static readonly SortedDictionary<int, AndroidNotification> scheduled = new SortedDictionary<int, AndroidNotification>();
        static int lastId;

        // What the device would show, by id, in the order scheduled.
        public static IDictionary<int, AndroidNotification> Scheduled { get { return scheduled; } }

        public static void RegisterNotificationChannel(AndroidNotificationChannel channel)
        {
            channels[channel.Id] = channel;
        }

        // A notification on a channel nobody registered is refused, as on the device.
        public static int SendNotification(AndroidNotification notification, string channelId)
        {
            if (!channels.ContainsKey(channelId)) throw new InvalidOperationException("No notification channel " + channelId);
            scheduled[++lastId] = notification;
            return lastId;
        }

        public static void CancelScheduledNotification(int id)
        {
            scheduled.Remove(id);
        }
    }
}
