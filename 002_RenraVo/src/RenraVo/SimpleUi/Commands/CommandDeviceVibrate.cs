/*
 * A click command whose action calls vibrateOnce. In the Unity editor vibrateOnce shows a short
 * "*Vibration*" toast.
 */
using RenraVo.SimpleUi.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace RenraVo.SimpleUi.Commands
{
    public class CommandDeviceVibrate : OnClickCommand
    {
        static UnityAction<PointerEventData> py;

        public CommandDeviceVibrate()
        {
            // Sets the inherited onClick delegate, and the pointer data is ignored.
            onClick = new UnityAction<PointerEventData>((p) => vibrateOnce());
        }

        public static void vibrateOnce()
        {
            if (Util.SystemHelper.isRunningInUnityEditor())
                Toast.show("*Vibration*", 16, 1.5f);
        }

        public static void vibrateTwice()
        {
            vibrateOnce();
            vibrateOnce();
        }
    }
}
