/*
 * Logs a patient in by password, by SMS code or by device biometrics, and logs out, keeping the
 * outcome in App.User and a private flag. The password and SMS paths first reset the stored
 * credentials and store the card in formatted form, then call the patient repository. On success
 * they store the returned encrypted id and go through LoggedIn, which raises OnLoggedIn. Biometric
 * login stores no id, so it depends on one left from an earlier login. IsLoggedIn is true only
 * while both the flag and that id are set.
 */
using Brimevex.Global;
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using static Bririvo.Data.Repository;
using Bririvo.WebApi.Shared.Data.Model;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;

namespace Bririvo.Security
{
    public static class AuthenticationService
    {
        /// <summary>
        /// Backing flag for IsLoggedIn; alone it is not enough, since the getter also needs
        /// App.User.PatientEncUid to be non-null.
        /// </summary>
        private static bool _isLoggedIn;
        public static AuthenticationChangedDelegate OnLoggedIn;
        public static AuthenticationChangedDelegate OnLoggedOut;
        /// <summary>
        /// Clears the credentials and push registration before each attempt, so nothing from an
        /// earlier session is left if this one fails.
        /// </summary>
        public static async Task LoginWithPasswordAsync(string card, string password, Action onSuccess, MethodResultErrorDelegate onError)
        {
            await App.User.ResetCredentialsAsync(unregisterPush: true);

            App.User.Card = GetFormattedCard(card);
            // The repository gets the formatted card stored on App.User, not the raw input.
            PatientVerifyPasswordResult result = await Data.Repository.Patient.VerifyPasswordAsync(App.User.Card, password);
            if (result.MethodResult.IsSuccess)
            {
                App.User.PatientEncUid = result.EncUid;
                LoggedIn();
                onSuccess();
            }
            else
                onError(result.MethodResult.ErrorCode, result.MethodResult.ErrorMessage);
        }

        /// <summary>
        /// First step of SMS login: the session id passed to onSuccess is what
        /// LoginVerifyPhoneAsync needs together with the code the user receives.
        /// </summary>
        public static async Task SendSmsCodeAsync(string card, string phone, Action<Guid> onSuccess, MethodResultErrorDelegate onError)
        {
            await StoreSmsCredentialsAsync(card, phone);

            VCodeSendSmsResult result = await Data.Repository.Patient.SendSmsCodeAsync(App.User.Card, App.User.Phone);
            if (result.MethodResult.IsSuccess)
                onSuccess(result.SessionId);
            else
                onError(result.MethodResult.ErrorCode, result.MethodResult.ErrorMessage);
        }

        /// <summary>
        /// Resets the stored credentials and stores the card and phone of an SMS login.
        /// </summary>
        internal static async Task StoreSmsCredentialsAsync(string card, string phone)
        {
            await App.User.ResetCredentialsAsync(unregisterPush: true);

            App.User.Card = GetFormattedCard(card);
            // Any "+7" in the readable phone is replaced by "8" before the phone is stored and
            // sent.
            App.User.Phone = TextHelpers.ExtractPhone(phone).ToReadablePhone().Replace("+7", "8");
        }

        /// <summary>
        /// Takes the session id from SendSmsCodeAsync; on success it finishes login the same way as
        /// the password path.
        /// </summary>
        public static async Task LoginVerifyPhoneAsync(Guid sessionId, int code, Action onSuccess, MethodResultErrorDelegate onError)
        {
            VCodeVerifyResult result = await Data.Repository.Patient.VerifyPhoneAsync(sessionId, code);
            if (result.MethodResult.IsSuccess)
            {
                App.User.PatientEncUid = result.EncUid;
                LoggedIn();
                onSuccess();
            }
            else
                onError(result.MethodResult.ErrorCode, result.MethodResult.ErrorMessage);
        }

        public static async Task LoginWithBiometryAsync(Action onSuccess, Action<string> onError)
        {
            // Needs biometry allowed and an encrypted id from an earlier login; otherwise onError
            // gets a fixed message and no prompt is shown.
            if (!IsBiometryEnabled)
            {
                onError("Вход по отпечатку пальца недоступен.");
                return;
            }
            // The prompt text names the fingerprint for AuthenticationType.Fingerprint and Face ID
            // for any other type; App.FingerprintCancellation can cancel the prompt.
            AuthenticationType type = await CrossFingerprint.Current.GetAuthenticationTypeAsync();
            FingerprintAuthenticationResult result = await CrossFingerprint.Current.AuthenticateAsync(
                string.Format(@"Используйте {0} для входа в личный кабинет.", type == AuthenticationType.Fingerprint ? "отпечаток пальца" : "Face ID"),
                App.FingerprintCancellation.Token);
            if (result.Authenticated)
            {
                // No server call is made here: the stored PatientEncUid, checked non-null by
                // IsBiometryEnabled, is reused, so IsLoggedIn becomes true once the flag is set.
                LoggedIn();
                onSuccess();
            }
            else
            {
                if (result.Status == FingerprintAuthenticationResultStatus.Canceled)
                {
                    // ничего не делаем, пользователь сам отменил
                    return;
                }
                string error = null;
                switch (result.Status)
                {
                    case FingerprintAuthenticationResultStatus.Failed:
                        error = "Не удалось распознать биометрические данные.";
                        break;
                    case FingerprintAuthenticationResultStatus.TooManyAttempts:
                        error = "Слишком много неудачных попыток распознавания. Используйте пароль.";
                        break;
                    default:
                        // Any other status puts the enum's name into the message.
                        error = string.Format("Не удалось войти с использованием биометрической аутентификации. Ошибка: {0}", result.Status.ToString());
                        break;
                }
                onError(error);
            }
        }

        /// <summary>
        /// Keeps only the digits, then puts "A" in front and a dash before the last two. For
        /// example, "12 345-67" gives "1234567" and then "A12345-67". The input must hold at least
        /// two digits, or Substring throws.
        /// </summary>
        static string GetFormattedCard(string card)
        {
            card = Regex.Replace(card, @"[^\d]+", "");
            return string.Format("A{0}-{1}",
                card.Substring(0, card.Length - 2),
                card.Substring(card.Length - 2));
        }

        /// <summary>
        /// Shared success step of all three logins; it also clears demo mode and starts push
        /// registration.
        /// </summary>
        static void LoggedIn()
        {
            IsLoggedIn = true;
            App.User.IsDemoMode = false;
            App.Device.RegisterPushAsync();
            OnLoggedIn?.Invoke();
        }

        public static bool IsLoggedIn
        {
            get => _isLoggedIn && App.User.PatientEncUid != null;
            private set => _isLoggedIn = value;
        }

        public static bool IsBiometryEnabled => App.User.IsBiometryAllowed && App.User.PatientEncUid != null;

        /// <summary>
        /// In demo mode the stored credentials are kept and only the flag and the mode are cleared;
        /// OnLoggedOut is raised in both cases.
        /// </summary>
        public static async Task LogoutAsync()
        {
            IsLoggedIn = false;
            if (!App.User.IsDemoMode)
                await App.User.ResetCredentialsAsync(unregisterPush: true);
            App.User.IsDemoMode = false;
            OnLoggedOut?.Invoke();
        }

        public delegate void AuthenticationChangedDelegate();
    }
}
