// Stand-in for Xamarin.Forms, written from this project's calls: DependencyService (Register, Get).
using System;
using System.Collections.Generic;

namespace Xamarin.Forms
{
    public static class DependencyService
    {
        static readonly object s_lock = new object();
        static readonly Dictionary<Type, Type> s_types = new Dictionary<Type, Type>();
        static readonly Dictionary<Type, object> s_instances = new Dictionary<Type, object>();

        public static void Register<T>() where T : class
        {
            Register<T, T>();
        }

        public static void Register<T, TImpl>() where T : class where TImpl : class, T
        {
            lock (s_lock)
            {
                s_types[typeof(T)] = typeof(TImpl);
                s_instances.Remove(typeof(T));
            }
        }

        public static void RegisterSingleton<T>(T instance) where T : class
        {
            lock (s_lock)
            {
                s_types[typeof(T)] = instance.GetType();
                s_instances[typeof(T)] = instance;
            }
        }

        // Null when nothing is registered for T, as in the real library.
        public static T Get<T>() where T : class
        {
            // Only types registered through these calls are found; Xamarin.Forms also looks up
            // Dependency attributes and offers a new instance per call through a fetch target,
            // which this stub does not.
            lock (s_lock)
            {
                Type impl;
                if (!s_types.TryGetValue(typeof(T), out impl))
                    return null;
                object instance;
                if (!s_instances.TryGetValue(typeof(T), out instance))
                {
                    instance = Activator.CreateInstance(impl);
                    s_instances[typeof(T)] = instance;
                }
                return (T)instance;
            }
        }
    }
}
