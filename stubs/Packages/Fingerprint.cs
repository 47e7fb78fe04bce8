// Stand-in for Plugin.Fingerprint 1.4 (its API), which no registry here serves. Only the members
// the app calls. The device has no sensor unless a host or test sets what the sensor answers:
//     CrossFingerprint.Current = new FingerprintStandIn { Type = AuthenticationType.Fingerprint,
//                                                         Status = FingerprintAuthenticationResultStatus.Succeeded };
using System.Threading;
using System.Threading.Tasks;
using Plugin.Fingerprint.Abstractions;

namespace Plugin.Fingerprint.Abstractions
{
    public enum AuthenticationType
    {
        None,
        Fingerprint,
        Face
    }

    public enum FingerprintAuthenticationResultStatus
    {
        Unknown,
        Succeeded,
        FallbackRequested,
        Failed,
        Canceled,
        TooManyAttempts,
        UnknownError,
        NotAvailable,
        Denied
    }

    public class FingerprintAuthenticationResult
    {
        public bool Authenticated => Status == FingerprintAuthenticationResultStatus.Succeeded;

        public FingerprintAuthenticationResultStatus Status { get; set; }

        public string ErrorMessage { get; set; }
    }

    public interface IFingerprint
    {
        Task<AuthenticationType> GetAuthenticationTypeAsync();

        Task<FingerprintAuthenticationResult> AuthenticateAsync(string reason, CancellationToken cancellationToken = default);
    }
}

namespace Plugin.Fingerprint
{
    public static class CrossFingerprint
    {
        public static IFingerprint Current { get; set; } = new FingerprintStandIn();
    }

    /// <summary>The sensor: answers <see cref="Type"/> and, to every prompt, <see cref="Status"/>.</summary>
    public class FingerprintStandIn : IFingerprint
    {
        public AuthenticationType Type { get; set; } = AuthenticationType.None;

        public FingerprintAuthenticationResultStatus Status { get; set; } = FingerprintAuthenticationResultStatus.NotAvailable;

        public Task<AuthenticationType> GetAuthenticationTypeAsync()
        {
            return Task.FromResult(Type);
        }

        public Task<FingerprintAuthenticationResult> AuthenticateAsync(string reason, CancellationToken cancellationToken = default)
        {
            return Task.FromResult(new FingerprintAuthenticationResult { Status = Status });
        }
    }
}
