// Stand-in for the device sensors behind Input.location / compass / gyro (LocationService, LocationInfo, Compass,
// Gyroscope): location comes from a device position that a run or test sets (below); the other sensors report rest
// values or the values a run or test sets.
namespace UnityEngine
{
    public enum LocationServiceStatus { Stopped = 0, Initializing = 1, Running = 2, Failed = 3 }

    public struct LocationInfo
    {
        public float latitude { get; internal set; }
        public float longitude { get; internal set; }
        public float altitude { get; internal set; }
        public float horizontalAccuracy { get; internal set; }
        public float verticalAccuracy { get; internal set; }
    }

    // The device's location: off unless a run sets UNITY_LOCATION="latitude,longitude[,altitude[,seconds until the fix]]"
    // or a test calls simulateDevice. Start() initializes and reports Running with that fix after the given (game) seconds;
    // a device without a fix stays Initializing.
    public class LocationService
    {
        bool deviceOn;
        LocationInfo? deviceFix;
        float secondsUntilFix = 1f, startedAt;
        LocationServiceStatus state = LocationServiceStatus.Stopped;

        LocationService() {
            var env = System.Environment.GetEnvironmentVariable("UNITY_LOCATION");
            if (string.IsNullOrEmpty(env)) return;
            var v = System.Array.ConvertAll(env.Split(','), x => float.Parse(x, System.Globalization.CultureInfo.InvariantCulture));
            simulateDevice(true, v[0], v[1], v.Length > 2 ? v[2] : 0f, 5f, v.Length > 3 ? v[3] : 1f);
        }

        // enabledByUser: location allowed in the device settings; latitude/longitude null: the device finds no fix.
        public void simulateDevice(bool enabledByUser, float? latitude, float? longitude, float altitude = 0f, float accuracy = 5f, float secondsUntilFix = 1f) {
            deviceOn = enabledByUser;
            deviceFix = latitude.HasValue && longitude.HasValue
                ? new LocationInfo { latitude = latitude.Value, longitude = longitude.Value, altitude = altitude, horizontalAccuracy = accuracy, verticalAccuracy = accuracy }
                : (LocationInfo?)null;
            this.secondsUntilFix = secondsUntilFix;
        }

        public bool isEnabledByUser { get { return deviceOn; } }
        public LocationServiceStatus status {
            get {
                if (state == LocationServiceStatus.Initializing && deviceFix.HasValue && Time.time - startedAt >= secondsUntilFix) {
                    lastData = deviceFix.Value;
                    state = LocationServiceStatus.Running;
                }
                return state;
            }
        }
        public LocationInfo lastData { get; private set; }

        public void Start() { Start(10f, 10f); }
        public void Start(float desiredAccuracyInMeters) { Start(desiredAccuracyInMeters, 10f); }
        public void Start(float desiredAccuracyInMeters, float updateDistanceInMeters) {
            if (state != LocationServiceStatus.Stopped) return;
            state = deviceOn ? LocationServiceStatus.Initializing : LocationServiceStatus.Failed;
            startedAt = Time.time;
        }
        public void Stop() { state = LocationServiceStatus.Stopped; }
    }

    public class Compass
    {
        public bool enabled { get; set; }
        public float trueHeading { get; set; }
        public float magneticHeading { get; set; }
    }

    public class Gyroscope
    {
        public bool enabled { get; set; }
        public float updateInterval { get; set; } = 0.0167f;
        public Quaternion attitude { get; set; } = Quaternion.identity;
        public Vector3 rotationRate { get { return Vector3.zero; } }
        public Vector3 rotationRateUnbiased { get { return Vector3.zero; } }
    }
}
