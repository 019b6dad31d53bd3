/*
 * Builds and reads account-activation tokens. GenerateToken copies the client's id and email into
 * serialized members, stamps the current local time and serializes the model to JSON. It then
 * AES-encrypts that JSON through TransCrypt with a fixed salt and replaces '/' and '+' with text
 * markers. RestoreToken undoes these steps, and IsTokenExpired checks the restored stamp against a
 * 48-hour window. The Password pair carries validation attributes for the form that sets the new
 * password.
 */
using Newtonsoft.Json;
using SLib.Security;
using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace JalneNia.CustomerBookingAPI.Models
{
    [DataContract]
    public class ClientActivationModel
    {
        public long? Id { get; set; }
        public string Email { get; set; }

        [DataMember(Order = 1)]
        public string TokenDate { get; private set; }

        [DataMember(Order = 2)]
        public string HiddenEmail { get; set; }

        [DataMember(Order = 3)]
        public long? HiddenRefClient { get; set; }

        private const int TOKEN_EXPIRE_IN_MINUTES = 2880; //2j/48hrs
        /// <summary>
        /// The stamp is twelve digits: day, month, two-digit year, then 24-hour hour, minute and
        /// second. The invariant culture is used both when writing and when parsing.
        /// </summary>
        private const string DATE_TIME_FORMAT = "ddMMyyHHmmss";
        private const string TOKEN_ERROR = "Could not generate Token. ";
        private const string TOKEN_SALT = "TOKEN_SALT_PLACEHOLDER";

        [Required(ErrorMessage = "Password is required")]
        [StringLength(255, ErrorMessage = "Must be between 5 and 255 characters", MinimumLength = 3)]
        [DataType(DataType.Password)]
        public string Password { get; set; }

        [Required(ErrorMessage = "Confirm Password is required")]
        [StringLength(255, ErrorMessage = "Must be between 5 and 255 characters", MinimumLength = 3)]
        [DataType(DataType.Password)]
        [Compare("Password")]
        public string ConfirmPassword { get; set; }

        public bool IsTokenExpired
        {
            get
            {
                if (string.IsNullOrWhiteSpace(TokenDate))
                {
                    return true;
                }

                try
                {
                    DateTime tokenDate = DateTime.ParseExact(TokenDate, DATE_TIME_FORMAT, System.Globalization.CultureInfo.InvariantCulture);
                    // Adds 2880 minutes to the stamp and compares the result with local now. A
                    // token stamped 47 hours ago is still valid; one stamped 49 hours ago is
                    // expired.
                    return tokenDate.AddMinutes(TOKEN_EXPIRE_IN_MINUTES) < DateTime.Now;
                }
                catch
                {
                    // Any parse failure, such as a stamp in another format, counts as expired
                    // instead of throwing.
                    return true;
                }
            }
        }

        public string TokenExpiresIn
        {
            get
            {
                // 2880 / 60 = 48, which rounds to 48 and is shown as "48 hours".
                return string.Format("{0} hours", Math.Round((double)TOKEN_EXPIRE_IN_MINUTES / 60, 1));
            }
        }

        public string GenerateToken()
        {
            if (string.IsNullOrWhiteSpace(Email))
            {
                throw new Exception(string.Format("{0} Email is empty", TOKEN_ERROR));
            }

            // Copies Id and Email into serialized members, since Id and Email themselves are not
            // DataMembers.
            HiddenRefClient = Id;
            HiddenEmail = Email;
            TokenDate = DateTime.Now.ToString(DATE_TIME_FORMAT);

            string tokenString = TransCrypt.Encrypt(JsonConvert.SerializeObject(this), TransCrypt.CryptAlgorithmEnum.AES, TOKEN_SALT);

            // The encrypted text may contain '/' and '+', which have special meaning in URLs. Both
            // are replaced with markers, and RestoreToken reverses exactly these two replacements
            // before decrypting.
            string encodedToken = tokenString.Replace("/", "#FWSL").Replace("+", "#PLS");

            return encodedToken;
        }

        public static ClientActivationModel RestoreToken(string token)
        {
            // Only DataMember values are restored, because Id and Email were never serialized. A
            // caller reads the client from HiddenRefClient and HiddenEmail, then checks
            // IsTokenExpired.
            ClientActivationModel tokenModel = JsonConvert.DeserializeObject<ClientActivationModel>(TransCrypt.Decrypt(token.Replace("#FWSL", "/").Replace("#PLS", "+"),
                TransCrypt.CryptAlgorithmEnum.AES, TOKEN_SALT));

            return tokenModel;
        }
    }
}
