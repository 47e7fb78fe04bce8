/*
 * Describes the stored user profile: the patient identifier, card, name, contact and payer
 * details, an optional PIN, and the biometry and demo flags, plus an asynchronous reset of the
 * credentials.
 */
using System.Threading.Tasks;

namespace Bririvo.Security
{
    public interface IUser
    {
        string PatientEncUid { get; set; }

        string Card { get; set; }

        string LastName { get; set; }
        string FirstName { get; set; }
        string MiddleName { get; set; }
        string Phone { get; set; }
        string Email { get; set; }
        string Payer { get; set; }
        int? Pin { get; set; }

        bool IsBiometryAllowed { get; set; }
        bool IsDemoMode { get; set; }

        Task ResetCredentialsAsync(bool unregisterPush);
    }
}
