/*
 * Creates a network host or a client on a new GameObject for a given version and session id, and
 * attaches its connection and message callbacks.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

namespace RenraVo.Networking
{
    public class Extensions
    {
    }

    public class NetworkFactory
    {
        public static void invokeNetworkHost(int version, string sessionId)
        {
            var host = new SimpleNetworkHost(new GameObject("networkHost"), version, sessionId);
            host.setOnClientConnectedCallback(con => { 
                // Runs on every new connection and sends the integer to every listed client, so
                // clients already connected receive it again.
                host.sendDataToAllClients(1333337);
            });
            host.setOnClientDisconnectedCallback(con => {});
        }

        public static void invokeNetworkClient(int version, string sessionId)
        {
            var client = new SimpleNetworkClient(new GameObject("networkClient"), version, sessionId);
            client.setOnClientConnectedCallback(con => {});
            client.setOnClientDisconnectedCallback(con => {});
            client.setOnIntMessageReceivedCallback(message => {});
        }
    }
}
