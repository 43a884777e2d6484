/*
 * Finds 360 cameras in the local network by mDNS/DNS-SD: asks 224.0.0.251:5353 (through the host map,
 * which names the address that stands in for it; nothing is sent when it names none) for instances of a
 * service type, listens for answers for a few seconds and reports the instances whose name
 * contains serviceName as intents "ip:port:instanceName" (on the main thread, while owner lives).
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace RenraVo.SimpleUi.Util
{
    public class CamDiscovery
    {
        public const string SERVICE_TYPE = "_osc._tcp";
        public const string THETA_SERVICE_NAME = "THETA";
        private const int DISCOVERY_TIME_MS = 5000;
        private CancellationTokenSource cancellation;

        public CamDiscovery() { }

        public void collectAllCamerasFound(string serviceType, string serviceName, GameObject owner, Action<HashSet<string>> onIntentsFound)
        {
            stopCamDiscovery();
            cancellation = new CancellationTokenSource();
            var token = cancellation.Token;
            MainThread.getInstance();
            Task.Run(() => {
                var intents = new HashSet<string>();
                try {
                    intents = browse(serviceType.TrimEnd('.') + ".local", serviceName, token);
                } catch (Exception e) {
                    Log.e("Camera discovery failed", e);
                }
                MainThread.InvokeAsync(() => {
                    if (!token.IsCancellationRequested && owner != null) onIntentsFound(intents);
                });
            });
        }

        public void stopCamDiscovery()
        {
            cancellation?.Cancel();
        }

        private static HashSet<string> browse(string serviceType, string serviceName, CancellationToken token)
        {
            var instances = new HashSet<string>();
            var services = new Dictionary<string, KeyValuePair<string, int>>(); // instance -> (host, port)
            var addresses = new Dictionary<string, string>();                   // host -> ipv4
            using (var udp = new UdpClient(new IPEndPoint(IPAddress.Any, 0))) {
                var query = newQuery(serviceType);
                var mdns = UnityEngine.Networking.HostMap.Route("224.0.0.251", 5353);
                if (mdns == null) return instances;
                udp.Send(query, query.Length, mdns);
                udp.Client.ReceiveTimeout = 200; // a blocking receive: an abandoned asynchronous one would take the next answer
                var end = DateTime.UtcNow.AddMilliseconds(DISCOVERY_TIME_MS);
                while (DateTime.UtcNow < end && !token.IsCancellationRequested) {
                    byte[] answer;
                    try {
                        IPEndPoint from = null;
                        answer = udp.Receive(ref from);
                    } catch (SocketException) {
                        continue; // nothing within the timeout
                    }
                    try {
                        readRecords(answer, serviceType, instances, services, addresses);
                    } catch (Exception) {
                        // not a readable DNS answer
                    }
                }
            }
            var intents = new HashSet<string>();
            foreach (var instance in instances) {
                KeyValuePair<string, int> service;
                string ip;
                string name = instance.Split('.')[0];
                if (name.IndexOf(serviceName, StringComparison.OrdinalIgnoreCase) < 0) continue;
                if (services.TryGetValue(instance, out service) && addresses.TryGetValue(service.Key, out ip)) {
                    intents.Add(ip + ":" + service.Value + ":" + name);
                }
            }
            return intents;
        }

        private static byte[] newQuery(string name)
        {
            var q = new List<byte> { 0, 0, 0, 0, 0, 1, 0, 0, 0, 0, 0, 0 }; // id, flags, 1 question
            foreach (var label in name.Split('.')) {
                var bytes = Encoding.UTF8.GetBytes(label);
                q.Add((byte)bytes.Length);
                q.AddRange(bytes);
            }
            q.AddRange(new byte[] { 0, 0, 12, 0, 1 }); // end of name, type PTR, class IN
            return q.ToArray();
        }

        private static void readRecords(byte[] msg, string serviceType, HashSet<string> instances,
            Dictionary<string, KeyValuePair<string, int>> services, Dictionary<string, string> addresses)
        {
            int pos = 4;
            int questions = readUShort(msg, ref pos);
            int records = readUShort(msg, ref pos) + readUShort(msg, ref pos) + readUShort(msg, ref pos);
            for (int i = 0; i < questions; i++) {
                readName(msg, ref pos);
                pos += 4;
            }
            for (int i = 0; i < records; i++) {
                string name = readName(msg, ref pos);
                int type = readUShort(msg, ref pos);
                pos += 6; // class, ttl
                int length = readUShort(msg, ref pos);
                int data = pos;
                if (type == 12 && name.Equals(serviceType, StringComparison.OrdinalIgnoreCase)) {
                    instances.Add(readName(msg, ref data));
                } else if (type == 33) { // SRV: priority, weight, port, target
                    data += 4;
                    int port = readUShort(msg, ref data);
                    services[name] = new KeyValuePair<string, int>(readName(msg, ref data), port);
                } else if (type == 1 && length == 4) {
                    addresses[name] = msg[data] + "." + msg[data + 1] + "." + msg[data + 2] + "." + msg[data + 3];
                }
                pos += length;
            }
        }

        private static int readUShort(byte[] msg, ref int pos)
        {
            int v = (msg[pos] << 8) | msg[pos + 1];
            pos += 2;
            return v;
        }

        private static string readName(byte[] msg, ref int pos)
        {
            var labels = new List<string>();
            int p = pos;
            bool jumped = false;
            for (int hops = 0; hops < 64; hops++) {
                int len = msg[p];
                if (len == 0) {
                    if (!jumped) pos = p + 1;
                    break;
                }
                if ((len & 0xC0) == 0xC0) {
                    if (!jumped) pos = p + 2;
                    p = ((len & 0x3F) << 8) | msg[p + 1];
                    jumped = true;
                    continue;
                }
                labels.Add(Encoding.UTF8.GetString(msg, p + 1, len));
                p += len + 1;
            }
            return string.Join(".", labels);
        }
    }
}
