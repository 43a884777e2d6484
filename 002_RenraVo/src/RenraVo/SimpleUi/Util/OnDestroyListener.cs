/*
 * Calls onDestroy when its GameObject is destroyed.
 */
using System;
using UnityEngine;

namespace RenraVo.SimpleUi.Util {
    public class OnDestroyListener : MonoBehaviour {
        public Action onDestroy;

        void OnDestroy() { onDestroy.InvokeIfNotNull(); }
    }
}
