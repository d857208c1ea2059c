using Microsoft.Maui.Storage;
using TorsaRix.Models;

namespace GarteZo.Helpers
{
    /// <summary>
    /// Keeps the device pairing in MAUI Preferences, as Index does for the pending pair code.
    /// </summary>
    public static class DevicePairingStorage
    {
        private const string UserIdKey = "galsaren_pair_user_id";

        public static Task<bool> HasPersistedPairingAsync() =>
            Task.FromResult(!string.IsNullOrEmpty(Preferences.Default.Get(UserIdKey, string.Empty)));

        /// <summary>
        /// Stores a successful claim and applies its tenant at once, so the calls that follow the
        /// pairing already carry the UserId.
        /// </summary>
        public static Task SaveAsync(DevicePairClaimResult result)
        {
            Preferences.Default.Set(UserIdKey, result.UserId ?? string.Empty);
            CommonAppHelper.UserId = result.UserId ?? string.Empty;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Applies the stored pairing and then reads the tenant's settings; does nothing when the
        /// device has not been paired.
        /// </summary>
        public static async Task TryApplyPersistedConnectionAsync()
        {
            var userId = Preferences.Default.Get(UserIdKey, string.Empty);
            if (string.IsNullOrEmpty(userId))
                return;
            CommonAppHelper.UserId = userId;
            await CommonAppHelper.GetAllSettings();
        }

        /// <summary>
        /// Forgets the stored pairing (settings › reset); the next start asks for a pair code again.
        /// The running session keeps its UserId, so the reset can still fetch the work points and
        /// import for the one chosen.
        /// </summary>
        public static void Clear()
        {
            Preferences.Default.Remove(UserIdKey);
        }
    }
}
