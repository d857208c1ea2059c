/*
 * Defines start, stop and cancel for an audio recording, where stop returns the recorded bytes and
 * MIME type, or null.
 */
namespace GarteZo.Services;

public interface ISaleAudioRecorder
{
    bool IsRecording { get; }

    Task<bool> TryStartAsync();

    Task<SaleAudioResult?> StopAsync();

    Task CancelAsync();
}

public sealed class SaleAudioResult
{
    public required byte[] Data { get; init; }

    public required string MimeType { get; init; }
}
