// Stand-in for Xamarin.Forms, written from this project's calls: MessagingCenter (Send/Subscribe/Unsubscribe with
// the <TSender> and <TSender, TArgs> shapes; plain subscriber lists).
using System;
using System.Collections.Generic;

namespace Xamarin.Forms
{
    public static class MessagingCenter
    {
        sealed class Subscription
        {
            public string Message;
            public Type SenderType;
            public Type ArgsType;
            /// <summary>
            /// The subscriber is held by a strong reference, so it stays subscribed and alive until
            /// Unsubscribe, unlike Xamarin.Forms, which keeps subscribers through weak references.
            /// </summary>
            public object Subscriber;
            public object Source;
            public Action<object, object> Callback;
        }

        static readonly object s_lock = new object();
        static readonly List<Subscription> s_subscriptions = new List<Subscription>();

        public static void Send<TSender, TArgs>(TSender sender, string message, TArgs args) where TSender : class
        {
            // Neither Send overload checks sender for null here, unlike Xamarin.Forms, which
            // throws ArgumentNullException for a null sender.
            Deliver(message, typeof(TSender), typeof(TArgs), sender, args);
        }

        public static void Send<TSender>(TSender sender, string message) where TSender : class
        {
            Deliver(message, typeof(TSender), null, sender, null);
        }

        public static void Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback,
            TSender source = null) where TSender : class
        {
            Add(subscriber, message, typeof(TSender), typeof(TArgs), source, (s, a) => callback((TSender)s, (TArgs)a));
        }

        public static void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback,
            TSender source = null) where TSender : class
        {
            Add(subscriber, message, typeof(TSender), null, source, (s, a) => callback((TSender)s));
        }

        public static void Unsubscribe<TSender, TArgs>(object subscriber, string message) where TSender : class
        {
            Remove(subscriber, message, typeof(TSender), typeof(TArgs));
        }

        public static void Unsubscribe<TSender>(object subscriber, string message) where TSender : class
        {
            Remove(subscriber, message, typeof(TSender), null);
        }

        static void Add(object subscriber, string message, Type senderType, Type argsType, object source, Action<object, object> callback)
        {
            if (subscriber == null)
                throw new ArgumentNullException(nameof(subscriber));
            if (callback == null)
                throw new ArgumentNullException("callback");
            lock (s_lock)
            {
                s_subscriptions.Add(new Subscription
                {
                    Message = message,
                    SenderType = senderType,
                    ArgsType = argsType,
                    Subscriber = subscriber,
                    Source = source,
                    Callback = callback
                });
            }
        }

        static void Remove(object subscriber, string message, Type senderType, Type argsType)
        {
            lock (s_lock)
            {
                s_subscriptions.RemoveAll(s => ReferenceEquals(s.Subscriber, subscriber) && s.Message == message
                    && s.SenderType == senderType && s.ArgsType == argsType);
            }
        }

        // Delivered to the subscriptions of the same message, sender type and argument type; a callback may
        // unsubscribe while the message is being delivered.
        static void Deliver(string message, Type senderType, Type argsType, object sender, object args)
        {
            List<Subscription> targets;
            lock (s_lock)
            {
                targets = s_subscriptions.FindAll(s => s.Message == message && s.SenderType == senderType && s.ArgsType == argsType
                    && (s.Source == null || ReferenceEquals(s.Source, sender)));
            }
            foreach (var subscription in targets)
            {
                bool stillSubscribed;
                lock (s_lock)
                    stillSubscribed = s_subscriptions.Contains(subscription);
                if (stillSubscribed)
                    subscription.Callback(sender, args);
            }
        }
    }
}
