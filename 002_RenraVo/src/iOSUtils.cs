/*
 * Network helpers first written for iOS: dropping the stored session cookies before a new login,
 * and the address of the Wi-Fi router (where a camera's own access point serves its API).
 */
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

public static class iOSUtils
{
    public static void clearCookie()
    {
        HTTP.CookieJar.Instance.ClearCookies(true);
    }

    /// <summary> On iOS, "http://" plus the IPv4 default gateway of an active network interface (the caller uses it as base URL); else null. </summary>
    public static string getRouterIP()
    {
        if (!RenraVo.SimpleUi.Util.SystemHelper.is_iOS()) return null;
        try {
            var gateway = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up)
                .SelectMany(n => n.GetIPProperties().GatewayAddresses)
                .Select(g => g.Address)
                .FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork && !a.ToString().Equals("0.0.0.0"));
            return gateway == null ? null : "http://" + gateway;
        } catch (System.Exception e) {
            Log.e("getRouterIP failed", e);
            return null;
        }
    }
}
