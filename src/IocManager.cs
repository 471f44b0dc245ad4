/*
 * The product's dependency container, as far as this library uses it: the host program hands in
 * an instance before first use, and Resolve returns it.
 */
using System;
using System.Collections.Generic;

namespace PrileVan.Core.Dependency
{
    public static class IocManager
    {
        private static readonly Dictionary<Type, object> _instances = new Dictionary<Type, object>();

        public static void Register<T>(T instance)
        {
            _instances[typeof(T)] = instance;
        }

        public static T Resolve<T>()
        {
            return (T)_instances[typeof(T)];
        }
    }
}
