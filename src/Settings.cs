/*
 * Exposes Web.config appSettings as typed properties. One shared instance serves the database and
 * messenger settings interfaces, while the encryption, report, vehicle tracker and shortener
 * values are static. Each property reads its key anew on every access, so a changed value is seen
 * without making a new instance. MessengerEnabled alone is read once, when the instance is made,
 * and can then be set in code.
 */
using System;
using System.Configuration;
using SLib.TDData.Core;
using SLib.TDMessage.Core;

namespace JalneNia.CustomerBookingAPI
{
    /// <summary>
    /// The application's settings, read from the appSettings of Web.config.
    /// </summary>
    public class Settings : IDBSettings, IMessengerSettings
    {
        public static Settings Instance { get; } = new Settings();

        private static string Read(string name) => ConfigurationManager.AppSettings[name];
        /// <summary>
        /// True only for "true" in any letter case; a missing key or any other text gives false.
        /// </summary>
        private static bool ReadFlag(string name) => string.Equals(Read(name), "true", StringComparison.OrdinalIgnoreCase);

        public string ProjectName => Read("ProjectName");
        public bool LogReadRequests => ReadFlag("LogReadRequests");
        public bool LogSaveRequests => ReadFlag("LogSaveRequests");
        public bool LogDetailed => ReadFlag("LogDetailed");

        public string DatabaseHost => Read("DatabaseHost");
        /// <summary>
        /// A missing key gives 0, since Convert.ToInt32 turns null into 0; text that is not a
        /// number throws FormatException.
        /// </summary>
        public int DatabasePort => Convert.ToInt32(Read("DatabasePort"));
        public string DatabaseName => Read("DatabaseName");
        public string DatabaseLogin => Read("DatabaseLogin");
        public string DatabasePassword => Read("DatabasePassword");
        public string DatabaseUser => Read("DatabaseUser");

        public bool MessengerEnabled { get; set; } = ReadFlag("MessengerEnabled");
        public string MessengerProvider => Read("MessengerProvider");
        public string MessengerBrokerName => Read("MessengerBrokerName");
        public string MessengerHost => Read("MessengerHost");
        public int MessengerPort => Convert.ToInt32(Read("MessengerPort"));
        public string MessengerUser => Read("MessengerUser");
        public string MessengerPassword => Read("MessengerPassword");

        public static string EncryptionKey => Read("EncryptionKey");
        public static string ReportsApiUri => Read("ReportsApiUri");
        public static string VechicleTrackerUri => Read("VechicleTrackerUri");
        public static string VehicleTrackerUsername => Read("VehicleTrackerUsername");
        public static string VechicleTrackerPassword => Read("VechicleTrackerPassword");
        /// <summary>
        /// Used only when the key is absent; an empty value is kept as it is.
        /// </summary>
        public static string ShortenerUri => Read("ShortenerUri") ?? "https://tinyurl.com/api-create.php?url=";
    }
}
