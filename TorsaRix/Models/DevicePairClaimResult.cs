namespace TorsaRix.Models
{
    /// <summary>
    /// Answer of the core service to a pairing claim; UserId is the tenant every later call names.
    /// Error holds the text to show when Success is false.
    /// </summary>
    public sealed class DevicePairClaimResult
    {
        public bool Success { get; set; }
        public string? Error { get; set; }
        public string? UserId { get; set; }
    }
}
