// Stands in for the 360fly camera's HTTP API at 192.168.2.1 (every request carries X-360fly-API-Version):
// GET /360fly/ping (empty 200), GET /360fly/status (cam_status with low_battery / low_storage, battery, storage,
// power), GET /360fly/info, POST /360fly/camera/photo (answers when the photo is taken: 201 with its Location),
// GET /360fly/media/<file> (the JPEG). Battery and mode come from CameraDevice's settings.
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Servers
{
    static class Fly360Camera
    {
        const string A = "192.168.2.1";

        public static void Map(WebApplication app, CameraDevice cam) {
            app.MapGet("/" + A + "/360fly/ping", (HttpRequest r) => check(cam, r) ?? Results.Ok());
            app.MapGet("/" + A + "/360fly/status", (HttpRequest r) => check(cam, r) ?? CameraDevice.Json(new {
                cam_status = new { mode = cam.S.mode == "image" ? 1 : 2, usb = false, low_battery = cam.S.battery <= 0.15, low_storage = cam.S.errors.Contains("NO_MEMORY"), high_temperature = cam.S.errors.Contains("HIGH_TEMPERATURE"), rec_error = 0 },
                battery = new { charge_mode = 0, level = (int)(cam.S.battery * 100), status = 1 },
                storage = new { capacity = 64000, usage = cam.Captures.Count * 4, available = 64000 - cam.Captures.Count * 4 },
                power = new { mode = 1 },
            }));
            app.MapGet("/" + A + "/360fly/info", (HttpRequest r) => check(cam, r) ?? CameraDevice.Json(new {
                model_no = cam.Model.Name, ble_version = "1.0", serial_no = cam.Model.Serial, hw_version = "B2", mac_address = "00:1f:c6:00:36:01",
                name = "360fly-" + cam.Model.Serial.Substring(cam.Model.Serial.Length - 4), system_id = cam.Model.Serial, manufacturer = cam.Model.Manufacturer, sw_version = cam.Model.Firmware,
            }));
            app.MapPost("/" + A + "/360fly/camera/photo", async (HttpRequest r, HttpResponse resp) => {
                var fail = check(cam, r);
                if (fail != null) return fail;
                if (cam.S.mode != "image") return Results.Conflict(new { error = "camera is recording video" });
                var c = cam.StartCapture(cam.ImageWidth, cam.ImageWidth / 2, "PHOTO_{0:D4}.jpg");
                while (!c.done) await System.Threading.Tasks.Task.Delay(100);
                resp.Headers["Location"] = "/360fly/media/" + c.file;
                return Results.StatusCode(201);
            });
            app.MapGet("/" + A + "/360fly/media/{**file}", (string file) => cam.At(A, "fly360") ? cam.Photo(file) : Results.NotFound());
        }

        static IResult check(CameraDevice cam, HttpRequest r) {
            if (!cam.At(A, "fly360")) return Results.NotFound();
            if (string.IsNullOrEmpty(r.Headers["X-360fly-API-Version"])) return Results.BadRequest(new { error = "X-360fly-API-Version header missing" });
            return null;
        }
    }
}
