/*
 * Holds the current patient's account fields, each persisted through Xamarin.Essentials
 * SecureStorage under a key equal to the property name. A getter reads storage only while its
 * cached field is null, then keeps returning the cached value. A setter updates the cache and
 * writes through, and a null value removes the key instead of storing it. ResetCredentialsAsync
 * runs every persisted property through its setter with null, optionally unregistering push first,
 * so the stored account is wiped along with the in-memory copy. IsDemoMode and IsBiometryAllowed
 * are plain properties here and are not written to storage.
 */
using System.Threading.Tasks;
using Bririvo.WebApi.Shared.Data;
using Xamarin.Essentials;

namespace Bririvo.Security
{
    public abstract class UserBase : IUser
    {
        private const string PATIENT_USER_NAME = "Patient";

        private string _patientEncUid;
        private string _card;
        private string _lastName;
        private string _firstName;
        private string _middleName;
        private string _phone;
        private string _email;
        private string _payer;
        private int? _pin;

        public string PatientEncUid
        {
            get
            {
                // In demo mode storage is skipped, so the id stays null unless it was assigned in
                // memory during this session.
                if (_patientEncUid == null && IsDemoMode == false)
                {
                    _patientEncUid = GetAccountProperty(nameof(PatientEncUid));
                }
                return _patientEncUid;
            }
            set
            {
                _patientEncUid = value;
                SetAccountProperty(nameof(PatientEncUid), value);
            }
        }

        public string Card
        {
            get
            {
                // Because null marks "not loaded", a key missing from storage is looked up again
                // on every get; the other string properties behave the same way.
                if (_card == null)
                {
                    _card = GetAccountProperty(nameof(Card));
                }
                return _card;
            }
            set
            {
                _card = value;
                SetAccountProperty(nameof(Card), value);
            }
        }

        public string LastName
        {
            get
            {
                if (_lastName == null)
                {
                    _lastName = GetAccountProperty(nameof(LastName));
                }
                return _lastName;
            }
            set
            {
                _lastName = value;
                SetAccountProperty(nameof(LastName), value);
            }
        }

        public string FirstName
        {
            get
            {
                if (_firstName == null)
                {
                    _firstName = GetAccountProperty(nameof(FirstName));
                }
                return _firstName;
            }
            set
            {
                _firstName = value;
                SetAccountProperty(nameof(FirstName), value);
            }
        }

        public string MiddleName
        {
            get
            {
                if (_middleName == null)
                {
                    _middleName = GetAccountProperty(nameof(MiddleName));
                }
                return _middleName;
            }
            set
            {
                _middleName = value;
                SetAccountProperty(nameof(MiddleName), value);
            }
        }

        public string Phone
        {
            get
            {
                if (_phone == null)
                {
                    _phone = GetAccountProperty(nameof(Phone));
                }
                return _phone;
            }
            set
            {
                _phone = value;
                SetAccountProperty(nameof(Phone), value);
            }
        }

        public string Email
        {
            get
            {
                if (_email == null)
                {
                    _email = GetAccountProperty(nameof(Email));
                }
                return _email;
            }
            set
            {
                _email = value;
                SetAccountProperty(nameof(Email), value);
            }
        }

        public string Payer
        {
            get
            {
                if (_payer == null)
                {
                    _payer = GetAccountProperty(nameof(Payer));
                }
                return _payer;
            }
            set
            {
                _payer = value;
                SetAccountProperty(nameof(Payer), value);
            }
        }

        public int? Pin
        {
            get
            {
                if (_pin == null)
                {
                    // The PIN is stored as its decimal text, so 1234 is saved as "1234" and parsed
                    // back to 1234 here.
                    var value = GetAccountProperty(nameof(Pin));
                    if (value != null)
                    {
                        // int.Parse throws FormatException if the stored text is not a whole
                        // number, and OverflowException if it does not fit in an int.
                        _pin = int.Parse(value);
                    }
                }
                return _pin;
            }
            set
            {
                _pin = value;
                // A null PIN gives a null string, which removes the key rather than storing text.
                SetAccountProperty(nameof(Pin), _pin?.ToString());
            }
        }

        /// <summary>
        /// Clears the account both in memory and in secure storage; pass true to also unregister
        /// this device from push notifications before the wipe.
        /// </summary>
        public async Task ResetCredentialsAsync(bool unregisterPush)
        {
            if (unregisterPush == true)
            {
                // unregister push notifications
                await App.Device.UnregisterPushAsync();
            }

            // Each null assignment goes through the setter, so the matching storage key is
            // removed, not just the cached field.
            PatientEncUid = null;
            Card = null;
            LastName = null;
            FirstName = null;
            MiddleName = null;
            Phone = null;
            Email = null;
            Payer = null;
            Pin = null;
            // Resetting these flags affects only memory here, since neither property is persisted
            // by this class.
            IsBiometryAllowed = false;
            IsDemoMode = false;
        }

        public bool IsDemoMode { get; set; }

        /// <summary>
        /// Virtual so a derived user type can supply its own storage or rules for the biometry
        /// flag.
        /// </summary>
        public virtual bool IsBiometryAllowed { get; set; }

        #region User Properties

        private string GetAccountProperty(string name)
        {
            // Result blocks the calling thread until the platform read finishes; SecureStorage
            // returns null for a missing key, which callers leave uncached.
            return SecureStorage.GetAsync(name).Result;
        }

        private void SetAccountProperty(string name, string value)
        {
            if (value == null)
            {
                // Removing the key means a later get finds nothing and returns null.
                SecureStorage.Remove(name);
            }
            else
            {
                // The write is started but not awaited, so it may still be in progress when the
                // setter returns; the cached field is already updated, so this instance sees the
                // new value at once.
                SecureStorage.SetAsync(name, value);
            }
        }


        #endregion

    }
}
