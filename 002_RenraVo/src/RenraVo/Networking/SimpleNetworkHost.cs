/*
 * Starts a server on the given port and advertises the session id through discovery broadcasts
 * once a second. It keeps a list of connected clients so integer or string messages can go to one
 * client or to all. Connection events from the SimpleNetworkManager update that list around the
 * caller's callbacks, which also report the first client joining and the last one leaving.
 * Callbacks can be set after construction, since they are read only when events fire.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;
using UnityEngine.Networking.NetworkSystem;
using UnityEngine.UI;
using System.Collections.Generic;

namespace RenraVo.Networking
{
    public class SimpleNetworkHost
    {
        private static bool showGui = false;

        /// <summary>
        /// These ids must match the client's constants, under which it registers its message
        /// handlers.
        /// </summary>
        private const short MyBeginMsgInt = 1002;
        private const short MyBeginMsgStr = 1003;

        private UnityAction<NetworkConnection> OnClientConnectedCallback;
        private UnityAction<NetworkConnection> OnClientDisconnectedCallback;
        private UnityAction<NetworkConnection> OnFirstClientConnectedCallback;
        private UnityAction<NetworkConnection> OnAllClientsDisconnectedCallback;
        private SimpleNetworkManager net;
        private List<NetworkConnection> clients;
        private SimpleNetworkDiscovery disco;

        public SimpleNetworkHost(GameObject go, int version, string sessionId, int comPort = 7777, int discoveryPort = 47777)
        {
            clients = new List<NetworkConnection>();

            net = go.aEx_GetOrAddComponent<SimpleNetworkManager>();
            net.networkPort = comPort;
            net.StartServer();

            net.setOnServerConnectCallback(conn =>
            {
                // The count is checked before the add, so zero means this connection is the first.
                // With two joins, only the first fires the first-client callback, and both fire
                // the connected callback.
                if (clients.Count == 0)
                {
                    if (OnFirstClientConnectedCallback != null)
                        OnFirstClientConnectedCallback(conn);
                }
                clients.Add(conn);
                if (OnClientConnectedCallback != null)
                    OnClientConnectedCallback(conn);
            });

            net.setOnServerDisconnectCallback(conn =>
            {
                // Removal comes before the empty check, so the all-disconnected callback fires as
                // the last listed client leaves and receives that client's connection.
                clients.Remove(conn);
                if (OnClientDisconnectedCallback != null)
                    OnClientDisconnectedCallback(conn);
                if (clients.Count == 0)
                {
                    if (OnAllClientsDisconnectedCallback != null)
                        OnAllClientsDisconnectedCallback(conn);
                }
            });

            // Any discovery component from a previous setup on this GameObject is stopped and
            // removed before a new one is configured.
            SimpleNetworkDiscovery oldDisco = go.GetComponent<SimpleNetworkDiscovery>();
            if (oldDisco != null)
            {
                oldDisco.StopBroadcast();
                oldDisco.aEx_RemoveFromParent(false);
            }

            var disc = disco = go.aEx_GetOrAddComponent<SimpleNetworkDiscovery>();
            disc.Initialize();
            // The interval is in milliseconds, so the session id goes out once per second.
            disco.broadcastInterval = 1000;
            disco.broadcastPort = discoveryPort;
            disco.broadcastKey = version;
            disco.broadcastData = sessionId;
            disco.showGUI = showGui;
            // Initialize ran before the session id was assigned, so the outgoing buffer is
            // rewritten here to carry it.
            disco.setBroadcastData(sessionId);

            disc.StartAsServer();
        }

        public void setOnClientConnectedCallback(UnityAction<NetworkConnection> callback)
        {
            OnClientConnectedCallback = callback;
        }

        public void setOnClientDisconnectedCallback(UnityAction<NetworkConnection> callback)
        {
            OnClientDisconnectedCallback = callback;
        }

        public void setOnFirstClientConnectedCallback(UnityAction<NetworkConnection> callback)
        {
            OnFirstClientConnectedCallback = callback;
        }

        public void setOnAllClientsDisconnectedCallback(UnityAction<NetworkConnection> callback)
        {
            OnAllClientsDisconnectedCallback = callback;
        }

        public void sendDataToAllClients(string data)
        {
            foreach (var conn in clients)
            {
                sendDataToClientX(data, conn);
            }
        }

        public void sendDataToClientX(string data, NetworkConnection con)
        {
            var msg = new StringMessage(data);
            con.Send(MyBeginMsgStr, msg);
        }

        public void sendDataToAllClients(int data)
        {
            foreach (var conn in clients)
            {
                sendDataToClientX(data, conn);
            }
        }

        public void sendDataToClientX(int data, NetworkConnection con)
        {
            var msg = new IntegerMessage(data);
            con.Send(MyBeginMsgInt, msg);
        }

        public void stopServer()
        {
            if (net != null)
            {
                // Stops both the host and server roles, shuts down any client object the manager
                // holds, then removes the manager component.
                net.StopHost();
                net.StopServer();
                if (net.client != null)
                {
                    net.client.Shutdown();
                }
                net.aEx_RemoveFromParent(false);
            }
        }

        public void stopDiscovery()
        {
            if (disco != null)
            {
                disco.StopBroadcast();
            }
        }
    }
}
