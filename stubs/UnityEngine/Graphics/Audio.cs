// Stand-in for UnityEngine.AudioClip and AudioSource: samples are held and playback is timed with Time.time, nothing is heard.
using System;

namespace UnityEngine
{
    public enum AudioType { UNKNOWN = 0, ACC = 1, AIFF = 2, IT = 10, MOD = 12, MPEG = 13, OGGVORBIS = 14, S3M = 17, WAV = 20, XM = 21, XMA = 22, VAG = 23, AUDIOQUEUE = 24 }
    public enum AudioDataLoadState { Unloaded = 0, Loading = 1, Loaded = 2, Failed = 3 }

    public sealed class AudioClip : Object
    {
        float[] data = new float[0];

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }
        public AudioDataLoadState loadState { get; private set; } = AudioDataLoadState.Unloaded;

        AudioClip() { }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) {
            return new AudioClip {
                name = name, samples = lengthSamples, channels = channels, frequency = frequency,
                data = new float[Math.Max(0, lengthSamples * channels)], loadState = AudioDataLoadState.Loaded
            };
        }

        public bool LoadAudioData() { loadState = AudioDataLoadState.Loaded; return true; }

        public bool SetData(float[] values, int offsetSamples) {
            int start = offsetSamples * channels;
            if (values == null || start < 0 || start >= data.Length) return false;
            Array.Copy(values, 0, data, start, Math.Min(values.Length, data.Length - start));
            return true;
        }
    }

    public sealed class AudioSource : Behaviour
    {
        float startTime = float.NaN;

        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public float pitch { get; set; } = 1f;
        public float spatialBlend { get; set; }

        public bool isPlaying {
            get {
                if (float.IsNaN(startTime) || clip == null) return false;
                if (loop) return true;
                if ((Time.time - startTime) * Math.Abs(pitch) < clip.length) return true;
                startTime = float.NaN;
                return false;
            }
        }

        public void Play() { startTime = Time.time; }
        public void Stop() { startTime = float.NaN; }
        public void Pause() { startTime = float.NaN; }
        public void PlayOneShot(AudioClip clip) { }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
    }
}
