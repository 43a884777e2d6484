using System.Globalization;
using RenraVo.Networking;
using UnityEngine;

/**
 * Local-network session of the 360 player (started on a head-mounted display or from the 2D HUD). As host it runs
 * a SimpleNetworkHost that advertises the session, otherwise a SimpleNetworkClient that finds the host. The host
 * sends the animation time scale to its clients, which apply it to their animations.
 */
public class ZenterioNetworkFactory : MonoBehaviour
{
    private const int VERSION = 1;
    private const string SESSION_ID = "ZenterioSession";

    public static bool isHost;
    private static SimpleNetworkHost host;
    private static SimpleNetworkClient client;

    public static ZenterioNetworkFactory instance(bool createIfNull)
    {
        return Singleton.instance<ZenterioNetworkFactory>(createIfNull);
    }

    void Start()
    {
        if (isHost)
        {
            host = new SimpleNetworkHost(gameObject, VERSION, SESSION_ID);
        }
        else
        {
            client = new SimpleNetworkClient(gameObject, VERSION, SESSION_ID);
            client.setOnStrMessageReceivedCallback(msg => HoloAnimation.setTimeScale(float.Parse(msg, CultureInfo.InvariantCulture)));
        }
    }

    public void sendNewTimeScale(float timeScale)
    {
        if (host != null)
        {
            host.sendDataToAllClients(timeScale.ToString(CultureInfo.InvariantCulture));
        }
    }

    public static void stopDiscovery()
    {
        host?.stopDiscovery();
        client?.stopDiscovery();
    }

    public static void stopServer()
    {
        host?.stopServer();
        host = null;
    }

    public static void stopClient()
    {
        client?.stopClient();
        client = null;
    }

    public static void deleteInstance()
    {
        var go = Singleton.aEx_GetGOSingleton(typeof(ZenterioNetworkFactory).Name);
        if (go != null)
        {
            go.aEx_destroy();
        }
    }
}
