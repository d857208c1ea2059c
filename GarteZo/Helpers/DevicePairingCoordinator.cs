namespace GarteZo.Helpers
{
    /// <summary>
    /// Start-up hand-shake between the background start in MauiProgram and the Index page: the
    /// first pairing releases the start, and the end of the start releases Index.
    /// </summary>
    public static class DevicePairingCoordinator
    {
        private static readonly object Gate = new();
        private static TaskCompletionSource firstPair = NewSignal();
        private static TaskCompletionSource startup = NewSignal();

        private static TaskCompletionSource NewSignal() => new(TaskCreationOptions.RunContinuationsAsynchronously);

        /// <summary>
        /// Re-arms the signals a previous session completed. A signal still pending may already be
        /// awaited by Index, so it is kept rather than replaced.
        /// </summary>
        public static void ResetForSession()
        {
            lock (Gate)
            {
                if (firstPair.Task.IsCompleted) firstPair = NewSignal();
                if (startup.Task.IsCompleted) startup = NewSignal();
            }
        }

        public static Task WaitForFirstPairAsync()
        {
            lock (Gate) return firstPair.Task;
        }

        public static void SignalFirstPairCompleted()
        {
            lock (Gate) firstPair.TrySetResult();
        }

        public static void MarkStartupComplete()
        {
            lock (Gate) startup.TrySetResult();
        }

        /// <summary>
        /// Completes when the start is done; at once when it already is.
        /// </summary>
        public static Task WaitForStartupCompleteAsync()
        {
            lock (Gate) return startup.Task;
        }
    }
}
