/*
 * Finds a host by listening for discovery broadcasts and connects as soon as one carries the
 * session id. Integer and string messages from the host are then passed to callbacks set by the
 * caller. Discovery and the network manager live as components on the given GameObject. Discovery
 * is off while connected and back on after a disconnect, so the client searches again. Callbacks
 * can be set after construction, since they are read only when events arrive.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.Networking.NetworkSystem;
using UnityEngine.UI;

namespace RenraVo.Networking
{
    public class SimpleNetworkClient
    {
        private static bool showGui = false;

        /// <summary>
        /// These ids must match the host's constants for the same message kinds.
        /// </summary>
        private const short MyBeginMsgInt = 1002;
        private const short MyBeginMsgStr = 1003;

        private UnityAction<NetworkConnection> OnClientConnectedCallback;
        private UnityAction<NetworkConnection> OnClientDisconnectedCallback;
        private UnityAction<int> onIntMessageReceived;
        private UnityAction<string> onStrMessageReceived;
        private SimpleNetworkDiscovery disco;

        private SimpleNetworkManager net;

        public SimpleNetworkClient(GameObject go, int version, string sessionId, int comPort = 7777, int discoveryPort = 47777)
        {
            net = go.aEx_GetOrAddComponent<SimpleNetworkManager>();
            net.networkPort = comPort;

            // A discovery component left on the GameObject by an earlier setup is stopped and
            // removed first. Errors while doing so are swallowed.
            SimpleNetworkDiscovery oldDisco = go.GetComponent<SimpleNetworkDiscovery>();
            if (oldDisco != null) {
                try {
                    oldDisco.StopBroadcast();
                    oldDisco.aEx_RemoveFromParent(false);
                }catch {}
            }

            var disc = disco = go.aEx_GetOrAddComponent<SimpleNetworkDiscovery>();
            disc.Initialize();
            disco.broadcastPort = discoveryPort;
            // The version serves as the broadcast key, so client and host must be built with the
            // same version to hear each other.
            disco.broadcastKey = version;
            disco.showGUI = showGui;
            disco.setOnReceivedBroadcastListener((fromAddr, data) =>
            {
                // Any broadcast whose data begins with the session id is accepted.
                if (data.StartsWith(sessionId) || data.Equals(sessionId))
                {
                    // Broadcasts keep arriving while a connection is under way, so a client is
                    // started only if the manager isn't already active.
                    if (!net.isNetworkActive)
                    {
                        var address = fromAddr;
                        if (address.Contains(":"))
                        {
                            var split = address.Split(':');
                            if (split.Length >= 4)
                            {
                                address = split[3];
                            }
                        }
                        net.networkAddress = address;
                        net.StartClient();
                        disc.enabled = false;
                    }
                }
            });

            net.setOnClientConnectCallback(conn =>
            {
                // Handlers are registered on each new connection, so a reconnect gets them again.
                conn.RegisterHandler(MyBeginMsgInt, internalOnIntMessageReceived);
                conn.RegisterHandler(MyBeginMsgStr, internalOnStrMessageReceived);

                if (OnClientConnectedCallback != null)
                    OnClientConnectedCallback(conn);
            });

            net.setOnClientDisconnectCallback(conn =>
            {
                // Stopping the client and enabling discovery again lets the next matching
                // broadcast start a fresh connection.
                net.StopClient();
                disc.enabled = true;
                if (OnClientDisconnectedCallback != null)
                    OnClientDisconnectedCallback(conn);
            });

            disc.StartAsClient();
        }

        private void internalOnIntMessageReceived(NetworkMessage netMsg)
        {
            var i = netMsg.reader.ReadMessage<IntegerMessage>();
            // The matching callback must be set before the host sends such a message, because it
            // is called without a null check.
            onIntMessageReceived(i.value);
        }

        private void internalOnStrMessageReceived(NetworkMessage netMsg)
        {
            var i = netMsg.reader.ReadMessage<StringMessage>();
            onStrMessageReceived(i.value);
        }

        public void setOnClientConnectedCallback(UnityAction<NetworkConnection> callback)
        {
            OnClientConnectedCallback = callback;
        }

        public void setOnClientDisconnectedCallback(UnityAction<NetworkConnection> callback)
        {
            OnClientDisconnectedCallback = callback;
        }

        public void setOnIntMessageReceivedCallback(UnityAction<int> callback)
        {
            onIntMessageReceived = callback;
        }
        public void setOnStrMessageReceivedCallback(UnityAction<string> callback)
        {
            onStrMessageReceived = callback;
        }

        public void stopDiscovery()
        {
            if (disco != null)
            {
                disco.StopBroadcast();
            }
        }

        public void stopClient()
        {
            if (net != null)
            {
                net.StopClient();
                // After StopClient, any client object the manager still holds is shut down before
                // the component is removed.
                if (net.client != null)
                {
                    net.client.Shutdown();
                }
                net.aEx_RemoveFromParent(false);
            }
        }
    }
}
