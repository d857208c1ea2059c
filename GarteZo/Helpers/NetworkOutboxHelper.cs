using TorsaRix.Helpers;

namespace GarteZo.Helpers;

/// <summary>
/// Запускает выгрузку в фоне; ошибки выгрузки подавляются.
/// </summary>
public static class NetworkOutboxHelper
{
    /// <summary>
    /// The returned task is discarded; the caller never learns whether the export finished.
    /// operationTag is not used.
    /// </summary>
    public static void TryEnqueueExport(Func<Task> exportTask, string operationTag)
    {
        _ = Task.Run(async () =>
        {
            try
            {
                await exportTask().ConfigureAwait(false);
            }
            catch (Exception)
            {
            }
        });
    }
}
