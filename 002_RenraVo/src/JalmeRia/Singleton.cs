/*
 * Older name of the global Singleton, used as JalmeRia.Singleton.
 */
using UnityEngine;

namespace JalmeRia {
    public static class Singleton {
        public static T instance<T>(bool createIfNull = true) where T : Component {
            return global::Singleton.instance<T>(createIfNull);
        }
    }
}
