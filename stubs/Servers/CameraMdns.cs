// Stands in for the mDNS (DNS-SD) answers of a Theta V in Wi-Fi client mode on the LAN: a UDP responder on loopback
// (hosts.map sends the discovery's 224.0.0.251:5353 to udp://127.0.0.1:5354; --mdns-port sets the port, and when it is
// taken a free one is used and noted in the configuration key "mdns-port"). A PTR query for _osc._tcp.local is
// answered, as to a one-shot query, by unicast to the asker: the instance THETAYL<serial>._osc._tcp.local, its SRV
// (port 80 on THETAYL<serial>.local) and A record (ThetaClientMode.Address), while the camera is a Theta V and on.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Hosting;

namespace Servers
{
    static class CameraMdns
    {
        const string Service = "_osc._tcp.local";

        public static void Map(WebApplication app, CameraDevice cam) {
            int port = int.Parse(app.Configuration["mdns-port"] ?? "5354");
            UdpClient udp;
            try {
                udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
            } catch (SocketException) {
                udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
                Console.Error.WriteLine("mDNS stand-in: port " + port + " is taken, answering on " + ((IPEndPoint)udp.Client.LocalEndPoint).Port);
            }
            app.Configuration["mdns-port"] = ((IPEndPoint)udp.Client.LocalEndPoint).Port.ToString();
            var stopping = app.Services.GetService(typeof(IHostApplicationLifetime)) as IHostApplicationLifetime;
            stopping.ApplicationStopping.Register(() => udp.Dispose());
            Task.Run(async () => {
                while (true) {
                    UdpReceiveResult q;
                    try {
                        q = await udp.ReceiveAsync(stopping.ApplicationStopping);
                    } catch (Exception) {
                        return;
                    }
                    try {
                        var answer = Answer(cam, q.Buffer);
                        if (answer != null) await udp.SendAsync(answer, answer.Length, q.RemoteEndPoint);
                    } catch (Exception e) {
                        Console.Error.WriteLine("mDNS stand-in: " + e.Message);
                    }
                }
            });
        }

        static byte[] Answer(CameraDevice cam, byte[] q) {
            if (!cam.On || cam.Model.Name != "RICOH THETA V" || q.Length < 12 || (q[2] & 0x80) != 0) return null;
            int count = (q[4] << 8) | q[5], pos = 12;
            bool asked = false;
            for (int i = 0; i < count; i++) {
                var labels = new List<string>();
                while (q[pos] != 0) { labels.Add(Encoding.UTF8.GetString(q, pos + 1, q[pos])); pos += q[pos] + 1; }
                pos++;
                int type = (q[pos] << 8) | q[pos + 1];
                pos += 4;
                if ((type == 12 || type == 255) && string.Join(".", labels).Equals(Service, StringComparison.OrdinalIgnoreCase)) asked = true;
            }
            if (!asked) return null;
            string id = ThetaClientMode.CameraId(cam), instance = id + "." + Service, host = id + ".local";
            var m = new List<byte> { q[0], q[1], 0x84, 0x00, 0, 0, 0, 1, 0, 0, 0, 2 };
            Record(m, Service, 12, Name(instance));
            var srv = new List<byte> { 0, 0, 0, 0, 0, 80 };
            srv.AddRange(Name(host));
            Record(m, instance, 33, srv.ToArray());
            Record(m, host, 1, IPAddress.Parse(ThetaClientMode.Address).GetAddressBytes());
            return m.ToArray();
        }

        static void Record(List<byte> m, string name, int type, byte[] data) {
            m.AddRange(Name(name));
            m.AddRange(new byte[] { (byte)(type >> 8), (byte)type, 0, 1, 0, 0, 0x11, 0x94, (byte)(data.Length >> 8), (byte)data.Length });
            m.AddRange(data);
        }

        static byte[] Name(string name) {
            var b = new List<byte>();
            foreach (var label in name.Split('.')) {
                var l = Encoding.UTF8.GetBytes(label);
                b.Add((byte)l.Length);
                b.AddRange(l);
            }
            b.Add(0);
            return b.ToArray();
        }
    }
}
