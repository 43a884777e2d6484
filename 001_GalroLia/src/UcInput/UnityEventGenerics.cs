/*
 * Declares concrete UnityEvent subclasses for Vector2, two Vector2s, float and Quaternion, so
 * these events can be serialized and wired up in the Unity inspector.
 */
using UnityEngine;
using UnityEngine.Events;


namespace UcInput {
    [System.Serializable]
    public class UnityEventVec2 : UnityEvent<Vector2> { }

    [System.Serializable]
    public class UnityEventVec2Vec2 : UnityEvent<Vector2, Vector2> { }

    [System.Serializable]
    public class UnityEventFloat : UnityEvent<float> { }

    [System.Serializable]
    public class UnityEventQuaternion : UnityEvent<Quaternion> { }
}
