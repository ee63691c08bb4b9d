/*
 * Minimal static service locator: Register stores a factory per type, and Resolve builds the
 * instance on the first request and returns that same instance afterwards.
 */
namespace PushDemo.Services
{
    using System;
    using System.Collections.Generic;

    public static class ServiceContainer
    {
        static readonly Dictionary<Type, Lazy<object>> services = new Dictionary<Type, Lazy<object>>();

        public static void Register<T>(Func<T> function)
        {
            // Registering the same type again replaces the earlier entry, even one already
            // resolved.
            services[typeof(T)] = new Lazy<object>(() => function());
        }

        public static T Resolve<T>()
        {
            return (T)Resolve(typeof(T));
        }

        public static object Resolve(Type type)
        {
            Lazy<object> service;
            if (services.TryGetValue(type, out service))
            {
                return service.Value;
            }

            // Unregistered types throw instead of returning null.
            throw new KeyNotFoundException(string.Format("Service not found for type '{0}'", type));
        }
    }
}
