// Stands in for Windows.Media.Capture (MediaCapture and its settings) and Windows.Media.MediaProperties
// (MediaEncodingProfile): records the simulated microphone into the file it is given.
using System.Diagnostics;
using Windows.Devices.Enumeration;
using Windows.Media.MediaProperties;
using Windows.Storage;

namespace Windows.Media.Capture
{
    public enum StreamingCaptureMode
    {
        Audio
    }

    public enum MediaCategory
    {
        Communications
    }

    public enum MediaCaptureSharingMode
    {
        SharedReadOnly
    }

    public sealed class MediaCaptureInitializationSettings
    {
        public StreamingCaptureMode StreamingCaptureMode { get; set; }

        public MediaCategory MediaCategory { get; set; }

        public MediaCaptureSharingMode SharingMode { get; set; }

        /// <summary>Unset means the default microphone.</summary>
        public string? AudioDeviceId { get; set; }
    }

    /// <summary>
    /// Captures audio from the simulated microphone. The recording is silence as long as the time
    /// from start to stop, written as a 16-bit PCM WAV file when it stops.
    /// </summary>
    public sealed class MediaCapture : IDisposable
    {
        private bool _initialized;
        private StorageFile? _file;
        private MediaEncodingProfile? _profile;
        private readonly Stopwatch _clock = new Stopwatch();

        /// <summary>Asks for microphone access (the consent prompt) and opens the device.</summary>
        public Task InitializeAsync(MediaCaptureInitializationSettings settings)
        {
            if (!string.IsNullOrEmpty(settings.AudioDeviceId) && settings.AudioDeviceId != SimulatedMicrophone.Id)
            {
                throw new ArgumentException($"No audio device '{settings.AudioDeviceId}'.");
            }

            if (SimulatedMicrophone.Request() != DeviceAccessStatus.Allowed)
            {
                throw new UnauthorizedAccessException("Access to the microphone is denied.");
            }

            _initialized = true;
            return Task.CompletedTask;
        }

        public Task StartRecordToStorageFileAsync(MediaEncodingProfile encodingProfile, StorageFile file)
        {
            if (!_initialized || _file != null)
            {
                throw new InvalidOperationException(_initialized ? "Already recording." : "MediaCapture is not initialized.");
            }

            _profile = encodingProfile;
            _file = file;
            _clock.Restart();
            return Task.CompletedTask;
        }

        public Task StopRecordAsync()
        {
            if (_file == null)
            {
                throw new InvalidOperationException("Not recording.");
            }

            _clock.Stop();
            WriteWave(_file.Path, _profile!, _clock.Elapsed);
            _file = null;
            return Task.CompletedTask;
        }

        /// <summary>Ends a recording still running, then closes the device.</summary>
        public void Dispose()
        {
            if (_file != null)
            {
                StopRecordAsync();
            }

            _initialized = false;
        }

        private static void WriteWave(string path, MediaEncodingProfile profile, TimeSpan duration)
        {
            int blockAlign = profile.ChannelCount * 2;
            int dataLength = (int)(duration.TotalSeconds * profile.SampleRate) * blockAlign;

            using var writer = new BinaryWriter(File.Create(path));
            writer.Write("RIFF"u8);
            writer.Write(36 + dataLength);
            writer.Write("WAVEfmt "u8);
            writer.Write(16);
            writer.Write((short)1);
            writer.Write((short)profile.ChannelCount);
            writer.Write(profile.SampleRate);
            writer.Write(profile.SampleRate * blockAlign);
            writer.Write((short)blockAlign);
            writer.Write((short)16);
            writer.Write("data"u8);
            writer.Write(dataLength);
            writer.Write(new byte[dataLength]);
        }
    }
}

namespace Windows.Media.MediaProperties
{
    public enum AudioEncodingQuality
    {
        High
    }

    /// <summary>
    /// How a recording is encoded: sample rate and channels.
    /// </summary>
    public sealed class MediaEncodingProfile
    {
        private MediaEncodingProfile(int sampleRate, int channelCount)
        {
            SampleRate = sampleRate;
            ChannelCount = channelCount;
        }

        public int SampleRate { get; }

        public int ChannelCount { get; }

        public static MediaEncodingProfile CreateM4a(AudioEncodingQuality quality) => new MediaEncodingProfile(44100, 1);
    }
}
