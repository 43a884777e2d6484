/*
 * Copies components (their fields from the component's class down to MonoBehaviour) and
 * ScriptableObjects.
 */
using System;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace RenraVo.SimpleUi.Util {
    public static class CopyCloneHelper {
        /// <returns>a new T on target with the field values of source</returns>
        public static T cloneComponent<T>(GameObject target, T source) where T : Component {
            var copy = (T) target.AddComponent(source.GetType());
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = source.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType) {
                foreach (var field in t.GetFields(flags)) {
                    field.SetValue(copy, field.GetValue(source));
                }
            }
            return copy;
        }

        public static T cloneScriptableObject<T>(T source) where T : ScriptableObject {
            return source == null ? null : Object.Instantiate(source);
        }
    }
}
