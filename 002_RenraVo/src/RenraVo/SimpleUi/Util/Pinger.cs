/*
 * Checks whether a device (camera) answers at an IP address: onReachable gets the address, or
 * onTimeout is called when it does not answer within timeoutSec. Same check on every platform.
 */
using System;
using JalmeRia.Util;

namespace RenraVo.SimpleUi.Util
{
    public static class Pinger
    {
        public static void pingIpOnIos(string ip, Action<string> onReachable, Action onTimeout, float timeoutSec)
        {
            PingHelper.ping(ip, (success, durationInSec) => {
                if (success) onReachable?.Invoke(ip);
                else onTimeout?.Invoke();
            }, timeoutSec);
        }
    }
}
