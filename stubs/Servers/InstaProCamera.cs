// Stands in for the Insta360 Pro's control API (192.168.43.1:20000, hosts.map prefix "192.168.43.1-20000") and its
// file server (192.168.43.1:8000): POST /osc/commands/execute with camera._disconnect, camera._connect (gives the
// Fingerprint that later commands carry as a header), camera._takePicture (answers the sequence number at once; the
// camera shoots and stitches for the capture time, then lists the number in /osc/state's _idRes), camera._getResult
// {list_ids} (res_array with the stitched panorama's _picUrl), setOptions; POST /osc/state (the app's keep-alive);
// GET /osc/info; GET :8000/<_picUrl>/pano.jpg. The panorama's size is the stitching size of the _takePicture request.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Servers
{
    static class InstaProCamera
    {
        const string Control = "192.168.43.1-20000", Files = "192.168.43.1-8000";

        public static void Map(WebApplication app, CameraDevice cam) {
            string fingerprint = null;
            Func<bool> on = () => cam.At("192.168.43.1", "instapro");
            app.MapGet("/" + Control + "/osc/info", () => on() ? CameraDevice.Json(OscCamera.Info(cam)) : Results.NotFound());
            app.MapPost("/" + Control + "/osc/state", () => on() ? CameraDevice.Json(State(cam)) : Results.NotFound());
            app.MapPost("/" + Control + "/osc/commands/execute", async (HttpRequest r) => {
                if (!on()) return Results.NotFound();
                var body = await OscCamera.Body(r);
                string name = body?["name"]?.ToString();
                var p = body?["parameters"];
                if (name == "camera._disconnect") {
                    fingerprint = null;
                    return CameraDevice.Json(new { name, state = "done" });
                }
                if (name == "camera._connect") {
                    fingerprint = "FP" + Guid.NewGuid().ToString("N").Substring(0, 12);
                    return CameraDevice.Json(new { name, state = "done", results = new Dictionary<string, object> { { "Fingerprint", fingerprint }, { "last_info", State(cam)["state"] } } });
                }
                if (fingerprint == null || r.Headers["Fingerprint"] != fingerprint)
                    return CameraDevice.Json(new { name, state = "exception", error = new { code = "-1", message = "not connected", description = "Connect to the camera first" } });
                switch (name) {
                    case "camera._takePicture":
                        if (cam.S.mode != "image") return CameraDevice.Json(new { name, state = "exception", error = new { code = "-2", message = "camera busy", description = "The camera is recording" } });
                        var st = p?["stiching"];
                        int w = (int?)st?["width"] ?? cam.ImageWidth, h = (int?)st?["height"] ?? cam.ImageWidth / 2;
                        if (cam.S.width > 0) { w = cam.S.width; h = w / 2; }
                        var c = cam.StartCapture(w, h, "PIC_{0:D4}/pano.jpg");
                        return CameraDevice.Json(new { name, state = "done", sequence = c.number });
                    case "camera._getResult":
                        var ids = (p?["list_ids"] as System.Text.Json.Nodes.JsonArray)?.Select(n => n.ToString()).ToList() ?? new List<string>();
                        var res = ids.Select(id => { CameraDevice.Capture c2; cam.Captures.TryGetValue(id, out c2); return c2; })
                            .Where(c2 => c2 != null && c2.done)
                            .Select(c2 => new { id = c2.number, results = new { name = "camera._takePicture", state = "done", sequence = c2.number, results = new { _picUrl = "/" + System.IO.Path.GetDirectoryName(c2.file) } } })
                            .ToList();
                        return CameraDevice.Json(new { name, state = "done", results = new { res_array = res } });
                    case "camera.setOptions":
                        return CameraDevice.Json(new { name, state = "done" });
                    default:
                        return CameraDevice.Json(new { name, state = "exception", error = new { code = "-1", message = "unknown command", description = "Command " + name + " is unknown" } });
                }
            });
            app.MapGet("/" + Files + "/{**file}", (string file) => on() ? cam.Photo(file) : Results.NotFound());
        }

        static Dictionary<string, object> State(CameraDevice cam) {
            int level = (int)Math.Round(cam.S.battery * 100);
            return new Dictionary<string, object> {
                { "fingerprint", "FIG_" + cam.S.fileCounter.ToString("D4") },
                { "state", new Dictionary<string, object> {
                    { "_cam_state", cam.Captures.Values.Any(c => !c.done) ? 8 : 0 },
                    { "_idRes", cam.Captures.Values.Where(c => c.done).Select(c => c.number).OrderBy(n => n).ToList() },
                    { "batteryLevel", cam.S.battery },
                    { "_battery", new { battery_level = level, battery_charge = 0, tmp = 35, int_tmp = 41 } },
                    { "_cameraError", cam.S.errors.ToList() },
                    { "_apiVersion", 2 },
                } },
            };
        }
    }
}
