using System;
using UnityEngine;

namespace UcHoloplayer
{
    /// <summary>
    /// Remove this class, its only purpose is to provide a gameobject to listen to callbacks from the IntentFilter.cs
    /// </summary>
    [Obsolete("Remove this class, its only purpose is to provide a gameobject to listen to callbacks from the IntentFilter.cs")]
    public class LoginCallbackIntentHandler : MonoBehaviour
    {
        public static LoginCallbackIntentHandler instance(bool createIfNull = true)
        {
            return Singleton.instance<LoginCallbackIntentHandler>(createIfNull);
        }
    }
}
