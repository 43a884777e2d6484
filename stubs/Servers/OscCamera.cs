// Stands in for the OSC HTTP API of the 360 cameras on Wi-Fi (Ricoh Theta V/S/SC, Samsung Gear 360 and 2017, LG 360,
// NCTech Iris, Bublcam, Insta360 One X), each at its model's address (CameraDevice.Models): GET /osc/info,
// POST /osc/state, POST /osc/commands/execute (camera.startSession/updateSession/closeSession, setOptions,
// getOptions, takePicture, getImage), POST /osc/commands/status (takePicture runs "inProgress" until the photo is
// taken), GET /files/<file> (fileUrl of API level 2; level 1 gives a fileUri for camera.getImage). Command errors are
// answered as the app reads them: {"state":"error","error":{code,message}}. The camera's errors, battery level and
// capture mode come from CameraDevice's settings.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Servers
{
    static class OscCamera
    {
        public static void Map(WebApplication app, CameraDevice cam) {
            foreach (var address in CameraDevice.Models.Where(m => m.Protocol == "osc").Select(m => m.Address).Distinct()) {
                var a = address;
                app.MapGet("/" + a + "/osc/info", () => cam.At(a, "osc") ? CameraDevice.Json(Info(cam)) : Results.NotFound());
                app.MapPost("/" + a + "/osc/state", () => cam.At(a, "osc") ? CameraDevice.Json(State(cam, a)) : Results.NotFound());
                app.MapPost("/" + a + "/osc/commands/execute", async (HttpRequest r) => cam.At(a, "osc") ? Execute(cam, a, await Body(r)) : Results.NotFound());
                app.MapPost("/" + a + "/osc/commands/status", async (HttpRequest r) => cam.At(a, "osc") ? Status(cam, a, (await Body(r))?["id"]?.ToString()) : Results.NotFound());
                app.MapGet("/" + a + "/files/{**file}", (string file) => cam.At(a, "osc") ? cam.Photo(file) : Results.NotFound());
            }
        }

        public static async System.Threading.Tasks.Task<JsonNode> Body(HttpRequest r) {
            var text = await new StreamReader(r.Body).ReadToEndAsync();
            try {
                return text.Trim().Length == 0 ? null : JsonNode.Parse(text);
            } catch (Exception) {
                return null;
            }
        }

        public static object Info(CameraDevice cam) {
            var m = cam.Model;
            return new Dictionary<string, object> {
                { "manufacturer", m.Manufacturer }, { "model", m.Name }, { "serialNumber", m.Serial }, { "firmwareVersion", m.Firmware },
                { "supportUrl", "" }, { "gps", false }, { "gyro", true }, { "uptime", cam.Uptime },
                { "api", new[] { "/osc/info", "/osc/state", "/osc/checkForUpdates", "/osc/commands/execute", "/osc/commands/status" } },
                { "endpoints", new { httpPort = 80, httpUpdatesPort = 80 } },
                { "apiLevel", m.ApiVersion == 1 ? new[] { 1 } : new[] { 1, 2 } },
                { "captureMode", cam.S.mode },
                { "_wlanMacAddress", "00:45:78:bc:" + (m.Serial.Sum(ch => ch) & 0xff).ToString("x2") + ":01" },
            };
        }

        public static object State(CameraDevice cam, string address) {
            var latest = cam.Captures.Values.Where(c => c.done).OrderBy(c => c.number).LastOrDefault();
            var s = new Dictionary<string, object> {
                { "batteryLevel", cam.S.battery }, { "storageChanged", false },
                { "_captureStatus", cam.Captures.Values.Any(c => !c.done) ? "shooting" : "idle" },
                { "_apiVersion", cam.Model.ApiVersion }, { "_batteryState", "disconnect" },
                { "_cameraError", cam.S.errors.ToList() }, { "_capturedPictures", cam.Captures.Count },
            };
            if (cam.Model.ApiVersion == 1) {
                s["sessionId"] = cam.SessionId;
                s["_latestFileUri"] = latest?.file ?? "";
            } else {
                s["_latestFileUrl"] = latest == null ? "" : FileUrl(address, latest);
            }
            return new Dictionary<string, object> { { "fingerprint", "FIG_" + cam.S.fileCounter.ToString("D4") }, { "state", s } };
        }

        static string FileUrl(string address, CameraDevice.Capture c) {
            return "http://" + address + "/files/" + c.file;
        }

        public static IResult Error(string name, string code, string message) {
            return CameraDevice.Json(new { name, state = "error", error = new { code, message } });
        }

        static IResult Done(string name, object results) {
            return CameraDevice.Json(new { name, state = "done", results });
        }

        static IResult Execute(CameraDevice cam, string address, JsonNode body) {
            string name = body?["name"]?.ToString();
            var p = body?["parameters"];
            bool oneX = cam.Model.Id == "insta-one-x";
            switch (name) {
                case "camera.startSession":
                    cam.SessionId = "SID_" + (cam.S.fileCounter + 1).ToString("D4");
                    return Done(name, new { sessionId = cam.SessionId, timeout = 180 });
                case "camera.updateSession":
                case "camera.closeSession":
                    if (cam.Model.ApiVersion == 1 && p?["sessionId"]?.ToString() != cam.SessionId) return Error(name, "invalidSessionId", "Session " + p?["sessionId"] + " is not open");
                    if (name == "camera.closeSession") cam.SessionId = null;
                    return Done(name, new { sessionId = cam.SessionId, timeout = 180 });
                case "camera.setOptions":
                    var o = p?["options"] as JsonObject;
                    if (o == null) return Error(name, "missingParameter", "options missing");
                    foreach (var kv in o) {
                        switch (kv.Key) {
                            case "hdr": cam.S.hdr = kv.Value.ToString() == "true" || kv.Value.ToString() == "hdr"; break;
                            case "dateTimeZone": cam.S.dateTimeZone = kv.Value.ToString(); break;
                            case "captureMode": cam.S.mode = kv.Value.ToString(); break;
                            case "sleepDelay": cam.S.sleepDelay = (int)kv.Value; break;
                            case "fileFormat": cam.S.width = (int)kv.Value["width"]; break;
                            default: return Error(name, "invalidParameterName", "Option " + kv.Key + " is not supported");
                        }
                    }
                    cam.save();
                    return Done(name, null);
                case "camera.getOptions":
                    var all = new Dictionary<string, object> {
                        { "hdr", cam.S.hdr }, { "hdrSupport", oneX ? new[] { "off", "hdr" } : new[] { "off", "on" } }, { "captureMode", cam.S.mode },
                        { "fileFormat", new { type = "jpeg", width = cam.ImageWidth, height = cam.ImageWidth / 2 } },
                        { "dateTimeZone", cam.S.dateTimeZone }, { "sleepDelay", cam.S.sleepDelay },
                    };
                    var names = (p?["optionNames"] as JsonArray)?.Select(n => n.ToString()).ToList() ?? all.Keys.ToList();
                    return Done(name, new { options = names.Where(all.ContainsKey).ToDictionary(n => n, n => all[n]) });
                case "camera.takePicture":
                    if (cam.Model.ApiVersion == 1 && p?["sessionId"]?.ToString() != cam.SessionId) return Error(name, "invalidSessionId", "Session " + p?["sessionId"] + " is not open");
                    if (cam.S.mode != "image") return Error(name, "disabledCommand", oneX ? "Currently camera is not working in image mode" : "Command is disabled while the camera is in " + cam.S.mode + " mode");
                    if (cam.Captures.Values.Any(c => !c.done)) return Error(name, "disabledCommand", "Camera is already shooting");
                    var cap = cam.StartCapture(cam.ImageWidth, cam.ImageWidth / 2, cam.Model.Manufacturer == "RICOH" ? "100RICOH/R00{0:D5}.JPG" : "100CAMERA/IMG_{0:D4}.JPG");
                    return CameraDevice.Json(new { name, state = "inProgress", id = cap.id, progress = new { completion = 0f } });
                case "camera.getImage":
                    var uri = p?["fileUri"]?.ToString();
                    if (cam.Model.ApiVersion != 1) return Error(name, "unknownCommand", "camera.getImage is not in API level 2");
                    return cam.Photo(uri);
                default:
                    return Error(name, "unknownCommand", "Command " + name + " is unknown");
            }
        }

        static IResult Status(CameraDevice cam, string address, string id) {
            CameraDevice.Capture c;
            if (id == null || !cam.Captures.TryGetValue(id, out c)) return Error("camera.takePicture", "invalidParameterValue", "Command " + id + " is unknown");
            if (!c.done) {
                c.polls++;
                return CameraDevice.Json(new { name = "camera.takePicture", state = "inProgress", id = c.id, progress = new { completion = cam.Completion(c) } });
            }
            object results = cam.Model.ApiVersion == 1 ? new { fileUri = c.file } : (object)new { fileUrl = FileUrl(address, c) };
            return CameraDevice.Json(new { name = "camera.takePicture", state = "done", id = c.id, results });
        }
    }
}
