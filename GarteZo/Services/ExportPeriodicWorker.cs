/*
 * Keeps one background loop that calls the four export helpers in a fixed order every 60 seconds,
 * with the first run after one full interval.
 */
using GarteZo.Helpers;

namespace GarteZo.Services;

public static class ExportPeriodicWorker
{
    private static Task? _loopTask;

    public static void Start()
    {
        // Repeated calls reuse the first loop.
        if (_loopTask != null)
            return;

        _loopTask = Task.Run(RunAsync);
    }

    private static async Task RunAsync()
    {
        var timer = new PeriodicTimer(TimeSpan.FromSeconds(60));

        try
        {
            while (await timer.WaitForNextTickAsync().ConfigureAwait(false))
            {
                // An exception in one export skips the rest of that tick, but the loop keeps
                // running.
                try
                {
                    await ExportHelper.ExportSaleOperation();
                    await ExportHelper.ExportMoney();
                    await ExportHelper.ExportDayClose();
                    await ExportHelper.ExportWorkTime();
                }
                catch (Exception)
                {
                }
            }
        }
        finally
        {
            timer?.Dispose();
        }
    }
}
