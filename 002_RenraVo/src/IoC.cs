/*
 * Service locator. inject<T> asks the providers registered for T (newest first) and takes the first
 * instance one of them provides; otherwise the default singleton registered for T; otherwise, for
 * component types and if createIfNull, the Singleton instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class IoC {
    static readonly Dictionary<Type, List<KeyValuePair<object, Delegate>>> providers = new Dictionary<Type, List<KeyValuePair<object, Delegate>>>();
    static readonly Dictionary<Type, object> defaultSingletons = new Dictionary<Type, object>();

    /// <param name="provider">called with (requester, createIfNull, provide); calls provide(instance) if it serves the requester</param>
    public static void registerProvider<T>(object providerKey, Action<object, bool, Action<T>> provider) {
        lock (providers) {
            unregisterProvider<T>(providerKey);
            if (!providers.ContainsKey(typeof(T))) providers[typeof(T)] = new List<KeyValuePair<object, Delegate>>();
            providers[typeof(T)].Add(new KeyValuePair<object, Delegate>(providerKey, provider));
        }
    }

    public static void unregisterProvider<T>(object providerKey) {
        lock (providers) {
            List<KeyValuePair<object, Delegate>> list;
            if (providers.TryGetValue(typeof(T), out list)) list.RemoveAll(p => Equals(p.Key, providerKey));
        }
    }

    public static IEnumerable<Action<object, bool, Action<T>>> getRegisteredProviders<T>() {
        lock (providers) {
            List<KeyValuePair<object, Delegate>> list;
            if (!providers.TryGetValue(typeof(T), out list)) return new List<Action<object, bool, Action<T>>>();
            return list.Select(p => (Action<object, bool, Action<T>>) p.Value).ToList();
        }
    }

    public static void registerDefaultSingletonProvider<T>(T instance) {
        lock (defaultSingletons) defaultSingletons[typeof(T)] = instance;
    }

    public static T inject<T>(object requester = null, bool createIfNull = true) {
        var all = getRegisteredProviders<T>().Reverse();
        foreach (var provider in all) {
            T provided = default(T);
            bool wasProvided = false;
            provider(requester, createIfNull, x => { provided = x; wasProvided = true; });
            if (wasProvided && provided != null) return provided;
        }
        object singleton;
        lock (defaultSingletons) defaultSingletons.TryGetValue(typeof(T), out singleton);
        if (singleton != null && !(singleton is UnityEngine.Object o && o == null)) return (T) singleton;
        if (typeof(Component).IsAssignableFrom(typeof(T)) && !typeof(T).IsAbstract) {
            var instanceMethod = typeof(Singleton).GetMethod("instance").MakeGenericMethod(typeof(T));
            return (T) instanceMethod.Invoke(null, new object[] { createIfNull });
        }
        return default(T);
    }

    public static T injectComp<T>(object requester = null, bool createIfNull = true) where T : Component {
        return inject<T>(requester, createIfNull);
    }
}
