/*
 * The date and time used for new time stamps of the app (local time of the device).
 */
using System;

namespace RenraVo.SimpleUi.Util
{
    public static class ServerDate
    {
        public static DateTime getLocalDateTime()
        {
            return DateTime.Now;
        }
    }
}
