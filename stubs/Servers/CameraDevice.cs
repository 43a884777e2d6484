// Stands in for the 360 camera that the phone reaches on the camera's own Wi-Fi (and, for the site stream, on the
// LAN): ONE device of a chosen model, which the protocol files answer for (OscCamera: OSC API of the Theta, Gear 360,
// LG, Iris, Bublcam and Insta360 One X; InstaProCamera; Fly360Camera; VirbCamera; ThetaClientMode: the Theta in
// Wi-Fi client mode with its plug-in; CameraMdns: its mDNS answer). The device answers only at its model's address.
// Settings, by command line option or by request (POST /camera-control/settings with the same names as query or
// form fields; GET shows them): --camera-model theta-v (see Models), --camera-power on|off, --camera-battery 0..1,
// --camera-mode image|video, --camera-error COMPASS_CALIBRATION[,..] (errors the camera reports in its state),
// --camera-password <client-mode password> (default: the serial number's digits, as the camera ships),
// --camera-plugin running|stopped, --camera-width <image width> (default: the model's), --camera-capture-ms 2000.
// Settings and the photos taken live in <data>/camera. A photo is a real 2:1 JPEG that the device draws, its size
// from the model's fileFormat option (camera.setOptions or --camera-width), numbered as the camera numbers files.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using StbImageWriteSharp;

namespace Servers
{
    class CameraDevice
    {
        public class ModelInfo
        {
            public string Id, Name, Manufacturer, Protocol, Address, Firmware, Serial;
            public int Width, ApiVersion;
        }

        public static readonly ModelInfo[] Models = {
            new ModelInfo { Id = "theta-v", Name = "RICOH THETA V", Manufacturer = "RICOH", Protocol = "osc", Address = "192.168.1.1", Width = 5376, ApiVersion = 2, Firmware = "3.40.1", Serial = "00112233" },
            new ModelInfo { Id = "theta-s", Name = "RICOH THETA S", Manufacturer = "RICOH", Protocol = "osc", Address = "192.168.1.1", Width = 5376, ApiVersion = 1, Firmware = "01.82", Serial = "00012345" },
            new ModelInfo { Id = "theta-sc", Name = "RICOH THETA SC", Manufacturer = "RICOH", Protocol = "osc", Address = "192.168.1.1", Width = 5376, ApiVersion = 2, Firmware = "1.20.1", Serial = "10012345" },
            new ModelInfo { Id = "gear360", Name = "SM-C200", Manufacturer = "Samsung Electronics", Protocol = "osc", Address = "192.168.107.1", Width = 7776, ApiVersion = 1, Firmware = "C200XXU0AQB2", Serial = "R58H1234" },
            new ModelInfo { Id = "gear360-2017", Name = "SM-R210", Manufacturer = "Samsung Electronics", Protocol = "osc", Address = "192.168.43.1", Width = 5472, ApiVersion = 2, Firmware = "R210XXU0AQH5", Serial = "R58J5678" },
            new ModelInfo { Id = "iris360", Name = "Iris360", Manufacturer = "NCTech", Protocol = "osc", Address = "10.15.1.1", Width = 8000, ApiVersion = 1, Firmware = "1.1.4", Serial = "IR360-0042" },
            new ModelInfo { Id = "lg360", Name = "LG-R105", Manufacturer = "LG Electronics", Protocol = "osc", Address = "192.168.43.1", Width = 5660, ApiVersion = 2, Firmware = "R10510e", Serial = "LGR105-77" },
            new ModelInfo { Id = "bublcam", Name = "Bublcam", Manufacturer = "Bubl Technology", Protocol = "osc", Address = "192.168.0.100", Width = 3840, ApiVersion = 1, Firmware = "0.9.6", Serial = "BUBL-0007" },
            new ModelInfo { Id = "insta-one-x", Name = "Insta360 One X", Manufacturer = "Arashi Vision", Protocol = "osc", Address = "192.168.42.1", Width = 6080, ApiVersion = 2, Firmware = "v1.19.11", Serial = "IXE1234567" },
            new ModelInfo { Id = "insta-pro", Name = "Insta360 Pro", Manufacturer = "Arashi Vision", Protocol = "instapro", Address = "192.168.43.1", Width = 7680, ApiVersion = 2, Firmware = "1.9.16", Serial = "PRO0012345" },
            new ModelInfo { Id = "fly360", Name = "360fly 4K", Manufacturer = "360fly", Protocol = "fly360", Address = "192.168.2.1", Width = 3840, ApiVersion = 1, Firmware = "1.4.1", Serial = "FLY4K00123" },
            new ModelInfo { Id = "virb", Name = "VIRB 360", Manufacturer = "Garmin", Protocol = "virb", Address = "192.168.0.1", Width = 5640, ApiVersion = 1, Firmware = "420", Serial = "3987654321" },
        };

        public class Settings
        {
            public string model = "theta-v";
            public string power = "on";
            public double battery = 0.9;
            public string mode = "image";
            public List<string> errors = new List<string>();
            public string password;
            public string plugin = "stopped";
            public int width;
            public int captureMs = 2000;
            public bool hdr;
            public string dateTimeZone = "";
            public int sleepDelay = 180;
            public int fileCounter;
            public Dictionary<string, string> pluginSettings = new Dictionary<string, string>();
        }

        public class Capture
        {
            public string id;
            public int number, width, height;
            public DateTime started;
            public string file;     // relative to the photo folder, once taken
            public bool done;
            public int polls;      // status requests while shooting
        }

        public static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { IncludeFields = true };
        public static readonly string[] SettingNames = { "model", "power", "battery", "mode", "error", "password", "plugin", "width", "capture-ms" };

        readonly string folder;
        readonly object gate = new object();
        public Settings S;
        public readonly ConcurrentDictionary<string, Capture> Captures = new ConcurrentDictionary<string, Capture>();
        public string SessionId;
        public int Uptime => (int)(DateTime.UtcNow - startedAt).TotalSeconds;
        readonly DateTime startedAt = DateTime.UtcNow;

        public ModelInfo Model => Models.FirstOrDefault(m => m.Id == S.model) ?? Models[0];
        public bool On => S.power != "off";
        public string PhotoFolder => Path.Combine(folder, "DCIM");
        public string Password => S.password ?? Model.Serial.Where(char.IsDigit).Aggregate("", (a, c) => a + c);
        public int ImageWidth => S.width > 0 ? S.width : Model.Width;

        // Whether the device answers at this address (host or "host-port" prefix of hosts.map) with this protocol.
        public bool At(string address, string protocol) {
            return On && Model.Protocol == protocol && Model.Address == address;
        }

        public static void Map(WebApplication app, string data, string[] args) {
            var cam = new CameraDevice(Path.Combine(data, "camera"));
            foreach (var name in SettingNames) {
                var v = app.Configuration["camera-" + name];
                if (v != null) cam.set(name, v);
            }
            cam.save();
            app.MapGet("/camera-control/settings", () => Json(cam.S));
            app.MapGet("/camera-control/captures", () => Json(cam.Captures.Values.OrderBy(c => c.number).ToList()));
            app.MapPost("/camera-control/settings", async (HttpRequest r) => {
                var values = r.Query.ToDictionary(q => q.Key, q => q.Value.ToString());
                if (r.HasFormContentType) foreach (var f in await r.ReadFormAsync()) values[f.Key] = f.Value.ToString();
                foreach (var kv in values) {
                    if (!SettingNames.Contains(kv.Key)) return Results.BadRequest("unknown setting " + kv.Key + "; settings: " + string.Join(", ", SettingNames));
                    cam.set(kv.Key, kv.Value);
                }
                cam.save();
                return Json(cam.S);
            });
            OscCamera.Map(app, cam);
            InstaProCamera.Map(app, cam);
            Fly360Camera.Map(app, cam);
            VirbCamera.Map(app, cam);
            ThetaClientMode.Map(app, cam);
            CameraMdns.Map(app, cam);
        }

        CameraDevice(string folder) {
            this.folder = folder;
            Directory.CreateDirectory(PhotoFolder);
            var file = Path.Combine(folder, "settings.json");
            S = File.Exists(file) ? JsonSerializer.Deserialize<Settings>(File.ReadAllText(file), JsonOptions) : new Settings();
        }

        void set(string name, string v) {
            switch (name) {
                case "model":
                    if (!Models.Any(m => m.Id == v)) throw new ArgumentException("unknown camera model " + v + "; models: " + string.Join(", ", Models.Select(m => m.Id)));
                    S.model = v; break;
                case "power":
                    S.power = v;
                    if (!On) foreach (var c in Captures.Values.Where(c => !c.done).ToList()) Captures.TryRemove(c.id, out _); // a shot in progress is lost
                    break;
                case "battery": S.battery = double.Parse(v, System.Globalization.CultureInfo.InvariantCulture); break;
                case "mode": S.mode = v; break;
                case "error": S.errors = v.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList(); break;
                case "password": S.password = v.Length == 0 ? null : v; break;
                case "plugin": S.plugin = v; break;
                case "width": S.width = int.Parse(v); break;
                case "capture-ms": S.captureMs = int.Parse(v); break;
            }
        }

        public void save() {
            lock (gate) File.WriteAllText(Path.Combine(folder, "settings.json"), JsonSerializer.Serialize(S, JsonOptions));
        }

        public static IResult Json(object o, int status = 200) {
            return Results.Text(JsonSerializer.Serialize(o, JsonOptions), "application/json", null, status);
        }

        // Starts shooting: after the capture time the photo is drawn and saved under the camera's next file name.
        public Capture StartCapture(int width, int height, string name) {
            Capture c;
            lock (gate) {
                S.fileCounter++;
                c = new Capture { id = S.fileCounter.ToString(), number = S.fileCounter, width = width, height = height, started = DateTime.UtcNow };
                save();
            }
            Captures[c.id] = c;
            Task.Run(async () => {
                await Task.Delay(S.captureMs);
                if (!Captures.ContainsKey(c.id)) return;
                var rel = string.Format(name, c.number);
                var path = Path.Combine(PhotoFolder, rel);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllBytes(path, MakeJpeg(c.width, c.height, c.number));
                c.file = rel;
                c.done = true;
            });
            return c;
        }

        public float Completion(Capture c) {
            return c.done ? 1f : Math.Min(0.99f, (float)(DateTime.UtcNow - c.started).TotalMilliseconds / Math.Max(1, S.captureMs));
        }

        // A photo taken (its path relative to the photo folder), or null.
        public IResult Photo(string rel) {
            var path = Path.GetFullPath(Path.Combine(PhotoFolder, rel ?? ""));
            if (!path.StartsWith(PhotoFolder) || !File.Exists(path)) return Results.NotFound();
            return Results.File(File.ReadAllBytes(path), "image/jpeg");
        }

        // An equirectangular view of a room: ceiling, walls with a door every 90 degrees, floor, a red mark at north
        // and one small square per photo number, so that each photo differs.
        public static byte[] MakeJpeg(int w, int h, int number) {
            var px = new byte[w * h * 3];
            int horizon = h / 2, ceiling = h * 3 / 10, floor = h * 7 / 10;
            for (int y = 0; y < h; y++) {
                for (int x = 0; x < w; x++) {
                    int i = (y * w + x) * 3;
                    byte r, g, b;
                    int sector = x * 4 / w, inSector = x * 4 % w;
                    bool door = inSector > w * 4 / 10 && inSector < w * 6 / 10 && y > horizon - h / 8 && y < floor;
                    if (y < ceiling) { r = g = b = (byte)(235 - 40 * y / Math.Max(1, ceiling)); }
                    else if (y > floor) { r = (byte)(150 - 40 * (y - floor) / Math.Max(1, h - floor)); g = (byte)(120 - 30 * (y - floor) / Math.Max(1, h - floor)); b = 90; }
                    else if (door) { r = 110; g = 70; b = 40; }
                    else { r = (byte)(200 - sector * 15); g = (byte)(190 - sector * 5); b = (byte)(170 + sector * 15); }
                    if (x % Math.Max(1, w / 12) == 0 || y == horizon) { r = g = b = 60; }
                    if (Math.Abs(x - w / 2) < Math.Max(2, w / 200) && y > ceiling && y < floor) { r = 220; g = 20; b = 20; }
                    px[i] = r; px[i + 1] = g; px[i + 2] = b;
                }
            }
            int sq = Math.Max(4, w / 100);
            for (int n = 0; n < Math.Min(number, 40); n++)
                for (int y = h / 10; y < h / 10 + sq; y++)
                    for (int x = w / 20 + n * 2 * sq; x < w / 20 + n * 2 * sq + sq && x < w; x++) {
                        int i = (y * w + x) * 3;
                        px[i] = 20; px[i + 1] = 60; px[i + 2] = 200;
                    }
            using (var ms = new MemoryStream()) {
                new ImageWriter().WriteJpg(px, w, h, ColorComponents.RedGreenBlue, ms, 85);
                return ms.ToArray();
            }
        }
    }
}
