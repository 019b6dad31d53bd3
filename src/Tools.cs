using System.Reflection;
using SLib.Security;

namespace JalneNia.CustomerBookingAPI
{
    /// <summary>
    /// Encryption of stored card and merchant fields and of report links, with the key from the settings.
    /// </summary>
    public static class Tools
    {
        public static string Version => Assembly.GetExecutingAssembly().GetName().Version.ToString();

        public static string Encrypt(string text) => text == null ? null : TransCrypt.Encrypt(text, TransCrypt.CryptAlgorithmEnum.AES, Settings.EncryptionKey);

        public static string Decrypt(this string text) => TransCrypt.Decrypt(text, TransCrypt.CryptAlgorithmEnum.AES, Settings.EncryptionKey);

        public static string CustomerBookingAPI_Encrypt(this string text) => Encrypt(text);
    }
}
