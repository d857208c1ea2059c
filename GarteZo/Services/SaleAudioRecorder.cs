/*
 * Records microphone audio into an M4A file in the app cache through Windows MediaCapture, and on
 * stop reads the file into memory and deletes it. TryStartAsync checks microphone permission
 * before starting, and CancelAsync discards the recording and its file. The capture object, file
 * path and IsRecording flag are written only while _sync is held.
 */
using System;
using System.IO;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using GarteZo.Helpers;
using Microsoft.Maui.Storage;
using Windows.Media.Capture;
using Windows.Media.MediaProperties;

namespace GarteZo.Services;

public class SaleAudioRecorder : ISaleAudioRecorder
{
    private readonly SemaphoreSlim _sync = new(1, 1);
    private MediaCapture? _mediaCapture;
    private string? _outputPath;

    public bool IsRecording { get; private set; }

    public async Task<bool> TryStartAsync()
    {
        // An active recording counts as a successful start and is not restarted.
        if (IsRecording)
            return true;

        if (!await RecordingPermissionHelper.HasMicrophoneAccessAsync())
            return false;

        return await StartRecordingInternalAsync();
    }

    public async Task<SaleAudioResult?> StopAsync()
    {
        if (!IsRecording)
            return null;

        return await StopRecordingInternalAsync();
    }

    public Task CancelAsync()
    {
        // Returns at once when no recording, file or capture object remains.
        if (!IsRecording && string.IsNullOrEmpty(_outputPath) && _mediaCapture == null)
            return Task.CompletedTask;

        return CleanupAsync(deleteFile: true);
    }

    private async Task<bool> StartRecordingInternalAsync()
    {
        await _sync.WaitAsync();
        try
        {
            // Drops any leftover capture and file first, so nothing from an earlier recording
            // carries into the new one.
            await ReleaseRecordingUnlockedAsync(deleteFile: true);

            var folder = await Windows.Storage.StorageFolder.GetFolderFromPathAsync(FileSystem.CacheDirectory);
            var file = await folder.CreateFileAsync(
                $"sale-audio-{Guid.NewGuid():N}.m4a",
                Windows.Storage.CreationCollisionOption.ReplaceExisting);

            // The path is stored before capture starts, so a failure below can still delete the
            // file.
            _outputPath = file.Path;
            _mediaCapture = new MediaCapture();

            var initSettings = new MediaCaptureInitializationSettings
            {
                StreamingCaptureMode = StreamingCaptureMode.Audio
            };

            await _mediaCapture.InitializeAsync(initSettings);

            var profile = MediaEncodingProfile.CreateM4a(AudioEncodingQuality.High);
            await _mediaCapture.StartRecordToStorageFileAsync(profile, file);

            IsRecording = true;
            return true;
        }
        catch (Exception)
        {
            // On any failure, the partial capture and file are released and false is returned
            // instead of throwing.
            try
            {
                await ReleaseRecordingUnlockedAsync(deleteFile: true);
            }
            catch
            {
            }

            return false;
        }
        finally
        {
            _sync.Release();
        }
    }

    private async Task<SaleAudioResult?> StopRecordingInternalAsync()
    {
        string? filePath;

        await _sync.WaitAsync();
        try
        {
            // The path is copied before being cleared, so the file can still be read after the
            // lock is released.
            filePath = _outputPath;

            if (_mediaCapture != null)
            {
                try
                {
                    // Stop errors are ignored, so the capture is still released and the state
                    // reset.
                    await _mediaCapture.StopRecordAsync();
                }
                catch
                {
                }
            }

            ReleaseCaptureSync();
            IsRecording = false;
            _outputPath = null;
        }
        finally
        {
            _sync.Release();
        }

        try
        {
            // Reading happens outside the lock, and a missing file or an empty recording yields
            // null.
            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
                return null;

            var bytes = await File.ReadAllBytesAsync(filePath);
            // The file is deleted once it is read, so the audio then exists only in the returned
            // bytes.
            TryDeleteFile(filePath);

            if (bytes.Length == 0)
                return null;

            return new SaleAudioResult
            {
                Data = bytes,
                MimeType = "audio/mp4"
            };
        }
        catch (Exception)
        {
            TryDeleteFile(filePath);
            return null;
        }
    }

    private async Task CleanupAsync(bool deleteFile)
    {
        await _sync.WaitAsync();
        try
        {
            await ReleaseRecordingUnlockedAsync(deleteFile);
        }
        finally
        {
            _sync.Release();
        }
    }

    /// <summary>
    /// The caller must hold _sync. This resets the capture, path and flag, and deletes the file
    /// only when asked to.
    /// </summary>
    private async Task ReleaseRecordingUnlockedAsync(bool deleteFile)
    {
        // Stopping is tried only while recording; a capture that failed before recording began is
        // just disposed.
        if (IsRecording && _mediaCapture != null)
        {
            try
            {
                await _mediaCapture.StopRecordAsync();
            }
            catch
            {
            }
        }

        var filePath = _outputPath;
        ReleaseCaptureSync();
        IsRecording = false;
        _outputPath = null;

        if (deleteFile)
            TryDeleteFile(filePath);
    }

    private void ReleaseCaptureSync()
    {
        if (_mediaCapture == null)
            return;

        try
        {
            _mediaCapture.Dispose();
        }
        catch
        {
        }
        finally
        {
            // Cleared in finally, so a failing Dispose still leaves no capture behind.
            _mediaCapture = null;
        }
    }

    private static void TryDeleteFile(string? path)
    {
        try
        {
            if (!string.IsNullOrEmpty(path) && File.Exists(path))
                File.Delete(path);
        }
        catch
        {
        }
    }
}
