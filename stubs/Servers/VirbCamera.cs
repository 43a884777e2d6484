// Stands in for the Garmin VIRB 360's camera API at 192.168.0.1: POST /virb with a JSON body {"command": ...}:
// status (battery 0-100, photos remaining, state), deviceInfo, snapPicture (answers when the photo is taken, with its
// media url); GET /DCIM/<file> (the JPEG). Battery and mode come from CameraDevice's settings.
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Servers
{
    static class VirbCamera
    {
        const string A = "192.168.0.1";

        public static void Map(WebApplication app, CameraDevice cam) {
            app.MapPost("/" + A + "/virb", async (HttpRequest r) => {
                if (!cam.At(A, "virb")) return Results.NotFound();
                var command = (await OscCamera.Body(r))?["command"]?.ToString();
                switch (command) {
                    case "status":
                        return CameraDevice.Json(new {
                            apiMin = 1, apiMax = 4, totalSpace = 64000000, availableSpace = 64000000 - cam.Captures.Count * 8000,
                            gpsAccuracy = -1, gpsLatitude = 0.0, gpsLongitude = 0.0, speed = 0, antSensor = 0, btSensor = 0, btHeadset = 0, wifiSensor = 1,
                            recordingTimeRemaining = 7200, photosRemaining = cam.S.errors.Contains("NO_MEMORY") ? 3 : 8000 - cam.Captures.Count,
                            photoCount = cam.Captures.Count, recordingTime = 0, wifiMode = "AP",
                            state = cam.S.mode == "video" ? "recording" : "idle", lastMediaEventTime = 0,
                            batteryLevel = (float)(cam.S.battery * 100), result = 1, batteryChargingState = 0,
                        });
                    case "deviceInfo":
                        return CameraDevice.Json(new { deviceInfo = new[] { new { model = cam.Model.Name, firmware = long.Parse(cam.Model.Firmware), type = cam.Model.Manufacturer, partNumber = "006-B2600-00", deviceId = long.Parse(cam.Model.Serial), macAddress = "c4:ac:59:00:03:60" } }, result = 1 });
                    case "snapPicture":
                        if (cam.S.mode != "image") return CameraDevice.Json(new { result = 0 });
                        var c = cam.StartCapture(cam.ImageWidth, cam.ImageWidth / 2, "100_VIRB/V{0:D7}.JPG");
                        while (!c.done) await System.Threading.Tasks.Task.Delay(100);
                        var url = "http://" + A + "/DCIM/" + c.file;
                        return CameraDevice.Json(new { result = 1, media = new { type = "photo", url, thumbUrl = url, name = System.IO.Path.GetFileName(c.file) } });
                    default:
                        return CameraDevice.Json(new { result = 0 });
                }
            });
            app.MapGet("/" + A + "/DCIM/{**file}", (string file) => cam.At(A, "virb") ? cam.Photo(file) : Results.NotFound());
        }
    }
}
