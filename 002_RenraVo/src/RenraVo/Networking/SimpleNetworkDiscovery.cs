/*
 * Extends NetworkDiscovery so that received broadcasts go to one listener set by the caller, and
 * so that the outgoing broadcast payload can be replaced directly.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.Networking.NetworkSystem;

namespace RenraVo.Networking
{
    public class SimpleNetworkDiscovery : NetworkDiscovery
    {
        private UnityAction<string, string> action = null;

        public override void OnReceivedBroadcast(string fromAddr, string data)
        {
            // A listener must be set before broadcasts arrive, because it is invoked without a
            // null check.
            action(fromAddr, data);
        }

        public void setOnReceivedBroadcastListener(UnityAction<string, string> action)
        {
            this.action = action;
        }

        public void setBroadcastData(string data)
        {
            broadcastData = data;


            var field = typeof(NetworkDiscovery).GetField("m_MsgOutBuffer", System.Reflection.BindingFlags.NonPublic
                | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.GetField);
            // Copies the string's UTF-16 chars at two bytes each, so "ab" becomes a 4-byte buffer.
            // Reflection then puts that buffer into NetworkDiscovery's private outgoing field.
            var buffer = new byte[data.Length*2];
            System.Buffer.BlockCopy(data.ToCharArray(), 0, buffer, 0, buffer.Length);
            field.SetValue(this, buffer);
        }
    }
}
