/*
 * Turns NetworkManager's server and client connect and disconnect events into single actions,
 * which SimpleNetworkHost and SimpleNetworkClient set. Each setter replaces the previous action.
 * An event with no action set does nothing.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;
using UnityEngine.UI;
using UnityEngine.Networking.NetworkSystem;
using UnityEngine.Events;

namespace RenraVo.Networking
{
    public class SimpleNetworkManager : NetworkManager
    {
        private UnityAction<NetworkConnection> onServerConnectAction;
        private UnityAction<NetworkConnection> onServerDisconnectAction;
        private UnityAction<NetworkConnection> onClientConnectAction;
        private UnityAction<NetworkConnection> onClientDisconnectAction;

        public void setOnServerConnectCallback(UnityAction<NetworkConnection> onClientConnectAction)
        {
            this.onServerConnectAction = onClientConnectAction;
        }

        public void setOnServerDisconnectCallback(UnityAction<NetworkConnection> onClientDisconnectAction)
        {
            this.onServerDisconnectAction = onClientDisconnectAction;
        }

        public void setOnClientConnectCallback(UnityAction<NetworkConnection> onClientConnectAction)
        {
            this.onClientConnectAction = onClientConnectAction;
        }

        public void setOnClientDisconnectCallback(UnityAction<NetworkConnection> onClientDisconnectAction)
        {
            this.onClientDisconnectAction = onClientDisconnectAction;
        }

        #region server callbacks
        // server callbacks
        public override void OnServerConnect(NetworkConnection conn)
        {
            // The base NetworkManager handler isn't called, so only the stored action runs for
            // this event.
            if (onServerConnectAction != null)
                onServerConnectAction(conn);
        }

        public override void OnServerDisconnect(NetworkConnection conn)
        {
            if (onServerDisconnectAction != null)
                onServerDisconnectAction(conn);
        }
        #endregion

        #region client callbacks

        /// <summary>
        /// Without a call to the base, the manager's own client-connect handling doesn't run. Only
        /// the stored action runs, and in SimpleNetworkClient that action registers the message
        /// handlers.
        /// </summary>
        public override void OnClientConnect(NetworkConnection conn)
        {
            if (onClientConnectAction != null)
                onClientConnectAction(conn);
        }

        /// <summary>
        /// Only the stored action runs; SimpleNetworkClient's action stops the client and enables
        /// discovery again.
        /// </summary>
        public override void OnClientDisconnect(NetworkConnection conn)
        {
            if (onClientDisconnectAction != null)
                onClientDisconnectAction(conn);
        }

        #endregion
    }
}
