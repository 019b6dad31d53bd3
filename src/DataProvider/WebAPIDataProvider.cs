/*
 * Provides the customer booking API's database and messaging access through one shared instance.
 * GetInstance creates it under a lock, and the constructor then opens DataBaseAccess, waits for it
 * to report Ready, resolves the database login to UserId and, when the settings also implement
 * IMessengerSettings, starts the message client. Most data methods follow one pattern: inside
 * Task.Run they begin a transaction on DB, create a stored-procedure command, add parameters and
 * read rows into models, then commit and return. On failure they roll back, log through
 * DBManager.LogCommandError and rethrow. The write procedures also receive UserId as the acting
 * user, and messages go out through BroadcastMessage only while the messenger is enabled.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using SLib.Logger;
using SLib.TDData.Core;
using SLib.TDMessage.Core;
using JalneNia.CommonClasses;
using JalneNia.CustomerBookingAPI.Models;
using JalneNia.CustomerBookingAPI.Models.BodyModels;
using JalneNia.DatabaseProvider;
using JalneNia.MessageClasses.Standard;

namespace JalneNia.CustomerBookingAPI.DataProvider
{
    public partial class WebAPIDataProvider : IJalneNiaAPIDataProvider, IJalneNiaAPIAuthRepository
    {
        /// <summary>
        /// The single database gateway for every method in this class. The constructor creates it,
        /// and it must exist before Init runs because Init polls its Status and issues the first
        /// query through it.
        /// </summary>
        public DataBaseAccess DB { get; private set; }
        /// <summary>
        /// Id of the database login named in the settings. Init resolves it once through GetUserId,
        /// and later procedures pass it as P_RefUser or P_UserId. Because the setter is public, a
        /// change affects every later call on the shared instance.
        /// </summary>
        public long UserId { get; set; }

        /// <summary>
        /// Null when the settings object passed to the constructor does not also implement
        /// IMessengerSettings. SendAndForgetMessages and InitMessenger check for that, and
        /// InitMessenger can switch MessengerEnabled off on it.
        /// </summary>
        private readonly IMessengerSettings m_MessengerSettings;

        /// <summary>
        /// The shared instance handed out by GetInstance. KillInstance sets it back to null, and
        /// the next GetInstance call then builds a fresh one.
        /// </summary>
        protected static WebAPIDataProvider m_Instance;
        /// <summary>
        /// One logger for the class, chosen by the declaring type of the static initializer, which
        /// is WebAPIDataProvider.
        /// </summary>
        private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Serialises creation of m_Instance, so two callers that both find it null still get a
        /// single constructed provider.
        /// </summary>
        private static readonly object m_InitLocker = new object();

        /// <summary>
        /// Creation is reached through GetInstance. All three steps run in this order because Init
        /// needs DB for its readiness wait and its user lookup, and InitMessenger, called from
        /// Init, reads m_MessengerSettings. Any exception from Init escapes the constructor, so
        /// m_Instance is not assigned.
        /// </summary>
        protected WebAPIDataProvider(IDBSettings settings)
        {
            if (DB == null) DB = new DataBaseAccess(settings);
            // The "as" cast yields null rather than throwing when the settings carry no messenger
            // configuration. That null is how the messenger paths detect an unconfigured provider.
            m_MessengerSettings = settings as IMessengerSettings;
            Init(settings);
        }
        /// <summary>
        /// The settings are used only when no instance exists yet. Once one is built, later calls
        /// return it whatever settings they pass, until KillInstance clears it.
        /// </summary>
        public static WebAPIDataProvider GetInstance(IDBSettings settings)
        {

            // Fast path for an existing instance: waits up to 50 x 100 ms (about 5 seconds) for
            // the database to report Ready, blocking the calling thread, then returns the shared
            // instance or throws with the current status. This check runs outside the lock, so
            // callers can read the instance while another thread is still assigning it. The field
            // is read once, so a KillInstance on another thread cannot null it midway.
            var instance = m_Instance;
            if (instance != null)
            {
                for (var t = 0; t < 50; t++)
                {
                    if (instance.DB.Status == TDDBCore.TDDBCoreStatusEnum.Ready) break;
                    System.Threading.Thread.Sleep(100);
                }

                if (instance.DB.Status == TDDBCore.TDDBCoreStatusEnum.Ready) return instance;

                throw new Exception($"Could not continue. DataProvider {instance.DB.Status}");
            }


            // Slow path: the first caller constructs the provider while holding the lock, so that
            // caller waits through Init's readiness wait and user lookup. Other callers either
            // wait here or, once m_Instance is assigned, take the fast path above.
            lock (m_InitLocker)
            {
                // Checked again inside the lock because another thread may have created the
                // instance between the unlocked read and acquiring the lock.
                if (m_Instance == null)
                    m_Instance = new WebAPIDataProvider(settings);
                instance = m_Instance;
            }
            return instance;
        }
        /// <summary>
        /// Clears the shared reference without taking m_InitLocker. Callers that already hold the
        /// old instance keep using it, and the next GetInstance builds a new one from whatever
        /// settings it is given.
        /// </summary>
        public static void KillInstance()
        {
            m_Instance = null;
        }
        /// <summary>
        /// Runs once per instance from the constructor. It blocks for up to about 5 seconds waiting
        /// for DB, then resolves UserId, then starts messaging. A database that is not Ready, or a
        /// failed user lookup, aborts construction. A messenger failure only logs a warning.
        /// </summary>
        private void Init(IDBSettings settings)
        {
            m_Log.Debug("Initializing ....");
            // Up to 50 polls with 100 ms sleeps between them give a wait of about 5 seconds. The
            // status is checked once more afterwards, so a database that becomes Ready only during
            // the last sleep still passes.
            for (var t = 0; t < 50; t++)
            {
                if (DB.Status == TDDBCore.TDDBCoreStatusEnum.Ready) break;
                System.Threading.Thread.Sleep(100);
            }

            if (DB.Status != TDDBCore.TDDBCoreStatusEnum.Ready)
                throw new Exception($"Could not continue. DataProvider {DB.Status}");


            // The login goes to GetUserId, which upper-cases it before the lookup. For example, a
            // setting of "apiuser" is looked up as "APIUSER".
            UserId = GetUserId(settings.DatabaseUser);

            m_Log.DebugFormat("Logged as {0} [{1}]", settings.DatabaseUser, UserId);

            // Any messenger start-up failure is swallowed here after a warning, so the provider
            // still serves database calls. Broadcasting then depends on MessengerEnabled, which
            // InitMessenger clears when the client fails to start.
            try { InitMessenger(); } catch { m_Log.Warn("Could not init Messenger"); }

            m_Log.Debug("Initializing Complete!");
        }

        /// <summary>
        /// Starts the shared JalneNiaMessageClientHelper client from the six messenger settings,
        /// but only when settings exist and MessengerEnabled is true. Otherwise it only logs a
        /// warning, and the broadcast paths later skip sending.
        /// </summary>
        protected void InitMessenger()
        {
            try
            {
                if (m_MessengerSettings != null && m_MessengerSettings.MessengerEnabled)
                {
                    try
                    {
                        JalneNiaMessageClientHelper.Instance.InitMessenger(
                               m_MessengerSettings.MessengerProvider,
                               m_MessengerSettings.MessengerBrokerName,
                               m_MessengerSettings.MessengerHost,
                               m_MessengerSettings.MessengerPort,
                               m_MessengerSettings.MessengerUser,
                               m_MessengerSettings.MessengerPassword);
                    }
                    catch (Exception e)
                    {
                        m_Log.Error("Can`t init Messaging Client", e);
                        // Turning the flag off makes BroadcastMessage and SendAndForgetMessages
                        // skip sending for the rest of this instance's life, instead of calling a
                        // client that failed to start.
                        m_MessengerSettings.MessengerEnabled = false;
                    }
                }
                else
                {
                    m_Log.Warn("Messenger is not Enabled! Broadcasting messages is not possible, please check settings ...");
                }
            }
            catch (Exception e)
            {
                m_Log.Error("Could not start CommonCacheSynchronizer", e);
                // Rethrows to Init, which catches it and logs a further warning. The outer handler
                // therefore only adds a log entry before construction continues.
                throw;
            }
        }

        /// <summary>
        /// Sends one message through the shared message client, using the name and routing key
        /// taken from the message itself. When messaging is disabled it only logs the message name.
        /// A failed send is logged as a warning and not rethrown, so one bad message does not stop
        /// a batch.
        /// </summary>
        protected void BroadcastMessage(object sender, TdMessage message)
        {
            // Dereferences m_MessengerSettings without a null check. The only caller shown,
            // SendAndForgetMessages, has already confirmed it is non-null and enabled.
            if (!m_MessengerSettings.MessengerEnabled)
                m_Log.WarnFormat("Could not send Message: {0}", message.Name);
            else
            {
                try
                {
                    m_Log.DebugFormat("Sending Message: {0} - {1}", message.Name, message);
                    // The final false is passed as given to the helper's BroadcastMessage. The
                    // sender object is forwarded unchanged, and SendAndForgetMessages passes this
                    // provider.
                    JalneNiaMessageClientHelper.Instance.BroadcastMessage(
                        sender,
                        message.Name, message, message.GetRoutingKey(), false);
                }
                catch (System.Exception ex)
                {
                    m_Log.Warn("Failed to broadcast a message.", ex);
                }
            }
        }
        /// <summary>
        /// Returns immediately and sends the messages on a background task, so the caller learns
        /// nothing about success. Nothing is sent for a null or empty list, or when the messenger
        /// is missing or disabled. The list is enumerated later on that task, so adding to or
        /// removing from it after the call can make the foreach throw there.
        /// </summary>
        public void SendAndForgetMessages(List<TdMessage> messages)
        {
            if (messages == null || messages.Count == 0) return;

            // Settings without IMessengerSettings leave the messenger unconfigured.
            if (m_MessengerSettings == null || !m_MessengerSettings.MessengerEnabled)
            {
                m_Log.Warn("Could not send Messages. Messenger was not configured");
                return;
            }

            // LongRunning asks the scheduler for a dedicated thread instead of a pool thread for
            // the batch loop. The returned task is not awaited or stored, so the loop's outcome is
            // never observed here.
            Task.Factory.StartNew(() =>
            {
                // Messages are sent one at a time in list order. Each call handles its own
                // failures, so a failed message is logged and the loop moves on to the next one.
                foreach (var message in messages)
                {
                    BroadcastMessage(this, message);
                }

            }, TaskCreationOptions.LongRunning).ConfigureAwait(false);
        }

        /// <summary>
        /// Succeeds when the database answers a timestamp query and throws when it does not. The
        /// timestamp is discarded, so the awaited task only reports that the database is reachable.
        /// The apiKey argument is not used by the shown code.
        /// </summary>
        public async Task ChannelValidation(string apiKey)
        {
            await Task.Run(() => {
                // Runs on a pool thread so the blocking database call does not hold the caller's
                // thread.
                return DB.GetSystemTimeStamp();
                }).ConfigureAwait(false);
        }

        /// <summary>
        /// Looks up the Id of a login through UserId_S. Only the first row is read, and its Id
        /// column becomes the result. Init calls it once to set UserId.
        /// </summary>
        private long GetUserId(string loginName)
        {
            ITDCommand command = null;
            // Every select in this class begins its transaction with true, and the write methods
            // pass false. The transaction is committed even after a read, so that it ends on the
            // success path as well.
            var transaction = DB.BeginTransaction(true);
            try
            {
                command = DB.CreateCommand("UserId_S", "Id", transaction);

                // The login is sent upper-cased, so the lookup matches regardless of the case
                // written in the settings.
                command.Parameters.Add("@P_Login", DBType.AnsiString).Value = loginName.ToUpper();

                long res;
                using (var r = command.ExecuteReader())
                {
                    // The return value of Read is not checked, so the code relies on the procedure
                    // returning at least one row for this login.
                    r.Read();

                    res = r.GetInt64(r.GetOrdinal("Id"));
                }
                transaction.Commit();
                return res;
            }
            catch (Exception e)
            {
                // Rolls back before logging, so the transaction is ended even when logging fails.
                // The command may still be null here if CreateCommand itself threw, and the log
                // call receives it as it is.
                transaction.Rollback();
                DBManager.LogCommandError("GetUserId", e, command, m_Log);
                throw;
            }
            finally
            {
                // The null-conditional covers a failure in CreateCommand, where no command exists
                // to dispose.
                command?.Dispose();
            }
        }

        /// <summary>
        /// Validates a login, password and booking API key through CustomerAPI_ValidateUser_S. It
        /// returns null when no row comes back, and the last row read when several do. The password
        /// is passed exactly as received.
        /// </summary>
        public async Task<IdentityUser> GetIdentityUser(string userName, string password, string bookingApiKey)
        {
            return await Task.Run(() => {
                ITDCommand command = null;
                var transaction = DB.BeginTransaction(true);
                try
                {
                    // The second argument lists the columns requested from the procedure.
                    // RefSupplier is requested, but the reader below does not map it.
                    command = DB.CreateCommand("CustomerAPI_ValidateUser_S", "Id, Login, FirstName, LastName, IsActive, BookingApiKey, RefClient, RefUser, RefSupplier, AccountNumber, Email, Role",
                                                transaction);

                    command.Parameters.Add("P_Login", DBType.AnsiString).Value = userName;
                    command.Parameters.Add("P_Password", DBType.AnsiString).Value = password;
                    command.Parameters.Add("P_BookingApikey", DBType.AnsiString).Value = bookingApiKey;

                    IdentityUser identityUser = null;
                    using (var r = command.ExecuteReader())
                    {
                        // Ordinals are resolved once before the loop, so each row is read by index
                        // rather than by name. The column lookups happen even when there are no
                        // rows.
                        var ordId = r.GetOrdinal("Id");
                        var ordLogin = r.GetOrdinal("Login");
                        var ordFName = r.GetOrdinal("FirstName");
                        var ordLName = r.GetOrdinal("LastName");
                        var ordIsActive = r.GetOrdinal("IsActive");
                        var ordApiKey = r.GetOrdinal("BookingApiKey");
                        var ordRefClient = r.GetOrdinal("Refclient");
                        var ordRefUser = r.GetOrdinal("RefUser");
                        var ordAccNum = r.GetOrdinal("AccountNumber");
                        var ordEmail = r.GetOrdinal("Email");
                        var ordRole = r.GetOrdinal("Role");
                        while (r.Read())
                        {
                            // Nullable text columns become empty strings rather than null, and
                            // RefClient becomes a null ClientId. IsActive is true only for a
                            // non-null value equal to 1; for example 0 or 2 gives false. Id, Login
                            // and RefUser are read without null checks.
                            identityUser = new IdentityUser()
                            {
                                Id = r.GetInt64(ordId),
                                Login = r.GetString(ordLogin),
                                FirstName = r.IsDBNull(ordFName) ? string.Empty : r.GetString(ordFName),
                                LastName = r.IsDBNull(ordLName) ? string.Empty : r.GetString(ordLName),
                                IsActive = !r.IsDBNull(ordIsActive) && r.GetInt32(ordIsActive) == 1,
                                BookingApiKey = r.IsDBNull(ordApiKey) ? string.Empty : r.GetString(ordApiKey),
                                ClientId = r.IsDBNull(ordRefClient) ? null : (long?)r.GetInt64(ordRefClient),
                                RefUser = r.GetInt64(ordRefUser),
                                AccountNumber = r.IsDBNull(ordAccNum) ? string.Empty : r.GetString(ordAccNum),
                                Email = r.IsDBNull(ordEmail) ? string.Empty : r.GetString(ordEmail),
                                Role = r.IsDBNull(ordRole) ? string.Empty : r.GetString(ordRole),
                            };
                        }
                    }
                    // The read-only transaction is committed before the identity is returned, and
                    // a null identity (no match) is a normal result, not an error.
                    transaction.Commit();
                    return identityUser;
                }
                catch (Exception e)
                {
                    transaction.Rollback();
                    DBManager.LogCommandError("GetIdentityUser", e, command, m_Log);
                    throw;
                }
                finally
                {
                    command?.Dispose();
                }
            }).ConfigureAwait(false);
        }


        /// <summary>
        /// Same validation and row mapping as GetIdentityUser, but the user is identified by
        /// username plus application id and key instead of a password. A null result means no
        /// match, and with several rows the last one wins.
        /// </summary>
        public async Task<IdentityUser> GetIdentityAppSecretUser(string username, string appId, string appKey, string apiKey)
        {
            return await Task.Run(() => {
                ITDCommand command = null;
                var transaction = DB.BeginTransaction(true);
                try
                {
                    // Requests the same column list as GetIdentityUser, so IdentityUser is filled
                    // identically. The only differences are the procedure and its four parameters.
                    command = DB.CreateCommand("CustomerAPI_ValidateAppSecretUser_S", "Id, Login, FirstName, LastName, IsActive, BookingApiKey, RefClient, RefUser, RefSupplier, AccountNumber, Email, Role", transaction);

                    command.Parameters.Add("P_Username", DBType.AnsiString).Value = username;
                    command.Parameters.Add("P_AppId", DBType.AnsiString).Value = appId;
                    command.Parameters.Add("P_AppKey", DBType.AnsiString).Value = appKey;
                    command.Parameters.Add("P_BookingApikey", DBType.AnsiString).Value = apiKey;

                    IdentityUser identityUser = null;
                    using (var r = command.ExecuteReader())
                    {
                        var ordId = r.GetOrdinal("Id");
                        var ordLogin = r.GetOrdinal("Login");
                        var ordFName = r.GetOrdinal("FirstName");
                        var ordLName = r.GetOrdinal("LastName");
                        var ordIsActive = r.GetOrdinal("IsActive");
                        var ordApiKey = r.GetOrdinal("BookingApiKey");
                        var ordRefClient = r.GetOrdinal("Refclient");
                        var ordRefUser = r.GetOrdinal("RefUser");
                        var ordAccNum = r.GetOrdinal("AccountNumber");
                        var ordEmail = r.GetOrdinal("Email");
                        var ordRole = r.GetOrdinal("Role");
                        // Each row replaces identityUser, so only the last row survives when the
                        // procedure returns more than one.
                        while (r.Read())
                        {
                            identityUser = new IdentityUser()
                            {
                                Id = r.GetInt64(ordId),
                                Login = r.GetString(ordLogin),
                                FirstName = r.IsDBNull(ordFName) ? string.Empty : r.GetString(ordFName),
                                LastName = r.IsDBNull(ordLName) ? string.Empty : r.GetString(ordLName),
                                IsActive = !r.IsDBNull(ordIsActive) && r.GetInt32(ordIsActive) == 1,
                                BookingApiKey = r.IsDBNull(ordApiKey) ? string.Empty : r.GetString(ordApiKey),
                                ClientId = r.IsDBNull(ordRefClient) ? null : (long?)r.GetInt64(ordRefClient),
                                RefUser = r.GetInt64(ordRefUser),
                                AccountNumber = r.IsDBNull(ordAccNum) ? string.Empty : r.GetString(ordAccNum),
                                Email = r.IsDBNull(ordEmail) ? string.Empty : r.GetString(ordEmail),
                                Role = r.IsDBNull(ordRole) ? string.Empty : r.GetString(ordRole),
                            };
                        }
                    }
                    transaction.Commit();
                    return identityUser;
                }
                catch (Exception e)
                {
                    transaction.Rollback();
                    DBManager.LogCommandError("GetAppSecretUser", e, command, m_Log);
                    throw;
                }
                finally
                {
                    command?.Dispose();
                }
            }).ConfigureAwait(false);
        }


        /// <summary>
        /// Validates application credentials together with the booking API key and returns an
        /// IdentityAppUser holding only the Id. When no row matches, the result is null.
        /// </summary>
        public async Task<IdentityAppUser> GetIdentityAppUser(string appId, string appKey, string apiKey)
        {
            return await Task.Run(() => {
                ITDCommand command = null;
                var transaction = DB.BeginTransaction(true);
                try
                {
                    command = DB.CreateCommand("CustomerAPI_ValidateAppUser_S", "Id",
                                                transaction);

                    command.Parameters.Add("P_AppId", DBType.AnsiString).Value = appId;
                    command.Parameters.Add("P_AppKey", DBType.AnsiString).Value = appKey;
                    command.Parameters.Add("P_BookingApikey", DBType.AnsiString).Value = apiKey;

                    IdentityAppUser identityUser = null;
                    using (var r = command.ExecuteReader())
                    {
                        var ordId = r.GetOrdinal("Id");

                        // As in the other validation methods, a later row overwrites an earlier
                        // one, and no rows leave the result null.
                        while (r.Read())
                        {
                            identityUser = new IdentityAppUser()
                            {
                                Id = r.GetInt64(ordId),
                            };
                        }
                    }
                    transaction.Commit();
                    return identityUser;
                }
                catch (Exception e)
                {
                    transaction.Rollback();
                    DBManager.LogCommandError("GetIdentityAppUser", e, command, m_Log);
                    throw;
                }
                finally
                {
                    command?.Dispose();
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Get the API Key to used as part to request controller (Agent - Third Party connection)
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public async Task<string> GetAPIKey(long Id)
        {
            return await Task.Run(() => {
                ITDCommand command = null;
                var transaction = DB.BeginTransaction(true);
                try
                {
                    // Looks up the key stored for a user through BookingAPI_GetAPIKey_S. The Id is
                    // passed as P_RefUser, and the key comes from the first column of the first
                    // row.
                    command = DB.CreateCommand("BookingAPI_GetAPIKey_S", "Apikey", transaction);
                    command.Parameters.Add("P_RefUser", DBType.Int64).Value = Id;
                    // The result is null when the procedure returns no row or a database null.
                    var result = command.ExecuteScalar() as string;
                    transaction.Commit();
                    return result;
                }
                catch (Exception e)
                {
                    transaction.Rollback();
                    DBManager.LogCommandError("GetIdentityUser", e, command, m_Log);
                    throw;
                }
                finally
                {
                    command?.Dispose();
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Validates a contact's user name and password against a client account number through
        /// CustomerAPI_ValidateAccountUser_S. It returns null when no row matches, or the last row
        /// when several do.
        /// </summary>
        public async Task<IdentityAccountUser> GetAccountUser(string userName, string password, string accountNumber)
        {
            return await Task.Run(() => {
                ITDCommand command = null;
                var transaction = DB.BeginTransaction(true);
                try
                {
                    // Requests seventeen columns. RefContact is mapped to the model's UserId
                    // further down, not to a field of the same name.
                    command = DB.CreateCommand("CustomerAPI_ValidateAccountUser_S", "ClientId, Code, AccountNumber, PhoneNo, MobileNo, Email, ContactName, Login, FirstName, LastName, DateOfBirth, IsActive, Description, RefPort, RefContact, BookingApiKey, RefContactRole",
                                                transaction);

                    command.Parameters.Add("P_UserName", DBType.AnsiString).Value = userName;
                    command.Parameters.Add("P_Password", DBType.AnsiString).Value = password;
                    command.Parameters.Add("P_AccountNumber", DBType.AnsiString).Value = accountNumber;

                    IdentityAccountUser identityUser = null;
                    using (var r = command.ExecuteReader())
                    {
                        var ordClientId = r.GetOrdinal("ClientId");
                        var ordCode = r.GetOrdinal("Code");
                        var ordAccountNumber = r.GetOrdinal("AccountNumber");
                        var ordPhoneNo = r.GetOrdinal("PhoneNo");
                        var ordMobileNo = r.GetOrdinal("MobileNo");
                        var ordEmail = r.GetOrdinal("Email");
                        var ordContactName = r.GetOrdinal("ContactName");
                        var ordLogin = r.GetOrdinal("Login");
                        var ordFirstName = r.GetOrdinal("FirstName");
                        var ordLastName = r.GetOrdinal("LastName");
                        var ordDOB = r.GetOrdinal("DateOfBirth");
                        var ordIsActive = r.GetOrdinal("IsActive");
                        var ordDesc = r.GetOrdinal("Description");
                        var ordRefPort = r.GetOrdinal("RefPort");
                        var ordRefContact = r.GetOrdinal("RefContact");
                        var ordBookingApiKey = r.GetOrdinal("BookingApiKey");
                        var ordRefContactRole = r.GetOrdinal("RefContactRole");
                        while (r.Read())
                        {
                            // Text columns map to empty strings when null; DateOfBirth, RefPort
                            // and RefContactRole map to null. IsActive is true only for 1.
                            // ClientId and RefContact are read without null checks, so the
                            // procedure is expected to fill them.
                            identityUser = new IdentityAccountUser()
                            {
                                ClientId = r.GetInt64(ordClientId),
                                Code = r.IsDBNull(ordCode) ? string.Empty : r.GetString(ordCode),
                                AccountNumber = r.IsDBNull(ordAccountNumber) ? string.Empty : r.GetString(ordAccountNumber),
                                PhoneNo = r.IsDBNull(ordPhoneNo) ? string.Empty : r.GetString(ordPhoneNo),
                                MobileNo = r.IsDBNull(ordMobileNo) ? string.Empty : r.GetString(ordMobileNo),
                                Email = r.IsDBNull(ordEmail) ? string.Empty : r.GetString(ordEmail),
                                ContactName = r.IsDBNull(ordContactName) ? string.Empty : r.GetString(ordContactName),
                                Login = r.IsDBNull(ordLogin) ? string.Empty : r.GetString(ordLogin),
                                FirstName = r.IsDBNull(ordFirstName) ? string.Empty : r.GetString(ordFirstName),
                                LastName = r.IsDBNull(ordLastName) ? string.Empty : r.GetString(ordLastName),
                                DateOfBirth = r.IsDBNull(ordDOB) ? null : (DateTime?)r.GetDateTime(ordDOB),
                                IsActive = !r.IsDBNull(ordIsActive) && r.GetInt32(ordIsActive) == 1,
                                Description = r.IsDBNull(ordDesc) ? string.Empty : r.GetString(ordDesc),
                                RefPort = r.IsDBNull(ordRefPort) ? null : (long?)r.GetInt64(ordRefPort),
                                UserId = r.GetInt64(ordRefContact),
                                BookingApiKey = r.IsDBNull(ordBookingApiKey) ? string.Empty : r.GetString(ordBookingApiKey),
                                RefContactRole = r.IsDBNull(ordRefContactRole) ? null : (long?)r.GetInt64(ordRefContactRole),
                            };
                        }
                    }
                    transaction.Commit();
                    return identityUser;
                }
                catch (Exception e)
                {
                    transaction.Rollback();
                    DBManager.LogCommandError("GetAccountUser", e, command, m_Log);
                    throw;
                }
                finally
                {
                    command?.Dispose();
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Suburbs whose description and state match the given filters, read through
        /// BookingAPINew_Suburb_S. Both filters are optional, and coordinates stay null when the
        /// database has none.
        /// </summary>
        public async Task<List<SuburbModel>> GetSuburbList(string state = null, string suburb = null)
        {
            return await Task.Run(() => {
                ITDCommand command = null;
                var transaction = DB.BeginTransaction(true);
                try
                {
                    command = DB.CreateCommand("BookingAPINew_Suburb_S", "Id, Description, PostCode, StateDescription, Longitude, Latitude",
                                                transaction);
                    // A null filter is sent as an empty string, never as a database null. For
                    // example, GetSuburbList("NSW") sends an empty P_DescriptionFilter and "NSW"
                    // as P_StateFilter.
                    DB.AddParameterWithValue(command, "P_DescriptionFilter", suburb ?? string.Empty);
                    DB.AddParameterWithValue(command, "P_StateFilter", state ?? string.Empty);
                    var list = new List<SuburbModel>();
                    using (var r = command.ExecuteReader())
                    {
                        var ordId = r.GetOrdinal("Id");
                        var ordSuburb = r.GetOrdinal("Description");
                        var ordPostCode = r.GetOrdinal("PostCode");
                        var ordState = r.GetOrdinal("StateDescription");
                        var ordLongitude = r.GetOrdinal("Longitude");
                        var ordLatitude = r.GetOrdinal("Latitude");
                        while (r.Read())
                        {
                            list.Add(new SuburbModel()
                            {
                                Id = r.IsDBNull(ordId) ? null : (long?)r.GetInt64(ordId),
                                Suburb = r.IsDBNull(ordSuburb) ? string.Empty : r.GetString(ordSuburb),
                                PostCode = r.IsDBNull(ordPostCode) ? string.Empty : r.GetString(ordPostCode),
                                State = r.IsDBNull(ordState) ? string.Empty : r.GetString(ordState),
                                Longitude = r.IsDBNull(ordLongitude) ? null : (double?)r.GetDouble(ordLongitude),
                                Latitude = r.IsDBNull(ordLatitude) ? null : (double?)r.GetDouble(ordLatitude)
                            });
                        }
                    }
                    transaction.Commit();
                    return list;
                }
                catch (Exception e)
                {
                    transaction.Rollback();
                    DBManager.LogCommandError("GetSuburbList", e, command, m_Log);
                    throw;
                }
                finally
                {
                    command?.Dispose();
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Suburbs linked to a port, read through BookingAPI_SuburbByPortId_S. The body model
        /// supplies only PortId, and the result maps the same columns as GetSuburbList without
        /// coordinates.
        /// </summary>
        public async Task<List<SuburbByPortModel>> GetSuburbListByPort(SuburbByPortBodyModel suburbByPortBodyModel)
        {

            return await Task.Run(() => {
                ITDCommand command = null;
                var transaction = DB.BeginTransaction(true);
                try
                {
                    command = DB.CreateCommand("BookingAPI_SuburbByPortId_S", "Id, Description, PostCode, StateDescription",
                                                transaction);
                    // The parameter name is "PortId" as written here, without the P_ prefix used
                    // elsewhere, and the procedure receives it under that name.
                    DB.AddParameterWithValue(command, "PortId", suburbByPortBodyModel.PortId);

                    var list = new List<SuburbByPortModel>();
                    using (var r = command.ExecuteReader())
                    {
                        var ordId = r.GetOrdinal("Id");
                        var ordSuburb = r.GetOrdinal("Description");
                        var ordPostCode = r.GetOrdinal("PostCode");
                        var ordState = r.GetOrdinal("StateDescription");
                        while (r.Read())
                        {
                            list.Add(new SuburbByPortModel()
                            {
                                Id = r.IsDBNull(ordId) ? null : (long?)r.GetInt64(ordId),
                                Suburb = r.IsDBNull(ordSuburb) ? string.Empty : r.GetString(ordSuburb),
                                PostCode = r.IsDBNull(ordPostCode) ? string.Empty : r.GetString(ordPostCode),
                                StateDescription = r.IsDBNull(ordState) ? string.Empty : r.GetString(ordState),
                            });
                        }
                    }
                    transaction.Commit();
                    return list;
                }
                catch (Exception e)
                {
                    transaction.Rollback();
                    DBManager.LogCommandError("GetSuburbList", e, command, m_Log);
                    throw;
                }
                finally
                {
                    command?.Dispose();
                }
            }).ConfigureAwait(false);
        }

        #region Settings, sundries, excess bookings and client accounts

        /// <summary>
        /// Reads one column of the current row as T; a database null gives default(T).
        /// </summary>
        private static T Col<T>(IDataRecord r, string name)
        {
            // Reads by column name, so a misspelt or absent column fails here.
            var value = r[name];
            // Null and DBNull both give default(T). For example, Col<long?> gives null, Col<bool>
            // gives false, Col<decimal> gives 0 and Col<string> gives null.
            if (value == null || value is DBNull) return default(T);
            // For nullable targets the value is converted to the underlying type first. For
            // example, a decimal 5 read with Col<long?> becomes ChangeType(5m, long), which gives
            // 5L, and is then unboxed into long?. An integer 1 read with Col<bool> becomes true.
            return (T)Convert.ChangeType(value, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T));
        }

        /// <summary>
        /// Application settings as name/value pairs; callers look them up by upper-cased name.
        /// </summary>
        public async Task<List<ParametersModel>> GetParameters()
        {
            // Reads every setting through CustomerAPI_Parameters_S with no parameters. The empty
            // column list leaves DbGetList to map the columns the procedure returns.
            return await Task.Run(() =>
            {
                var transaction = DB.BeginTransaction(true);
                try
                {
                    var result = new List<ParametersModel>();
                    // The initial empty list is kept only if the callback never runs. Otherwise it
                    // is replaced with whatever DbGetList produces.
                    DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_Parameters_S", string.Empty, transaction), cmd =>
                    {
                        result = DB.DbGetList<ParametersModel>(cmd);
                    });
                    transaction.Commit();
                    return result;
                }
                catch (Exception e)
                {
                    transaction.Rollback();
                    DBManager.LogCommandError("GetParameters", e, null, m_Log);
                    throw;
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Vehicle types with the toll vehicle group used by the toll charge lookup.
        /// </summary>
        public async Task<List<VehicleTypeModel>> GetVehicleTypeForTCList()
        {
            // Same shape as GetParameters, over CustomerAPI_VehicleTypeForTC_S, with no
            // parameters.
            return await Task.Run(() =>
            {
                var transaction = DB.BeginTransaction(true);
                try
                {
                    var result = new List<VehicleTypeModel>();
                    DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_VehicleTypeForTC_S", string.Empty, transaction), cmd =>
                    {
                        result = DB.DbGetList<VehicleTypeModel>(cmd);
                    });
                    transaction.Commit();
                    return result;
                }
                catch (Exception e)
                {
                    transaction.Rollback();
                    DBManager.LogCommandError("GetVehicleTypeForTCList", e, null, m_Log);
                    throw;
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Pickup (first type 1 point), vias (type 3) by LegNo, then drop-off (first type 2 point).
        /// Taken from BookingPointList, or from LocationBookingPointList when that is empty.
        /// </summary>
        private static List<BookingPointModel> QuoteRoute(GetQuoteRequestModel q)
        {
            // A null BookingPointList counts as empty, so the location list is used as a fallback,
            // and a request without either list yields an empty route.
            var points = q.BookingPointList ?? new List<BookingPointModel>();
            // Only type, suburb, leg number, ETA and facility are copied from each location point,
            // because those are the fields QuoteRoute and the quote call read.
            if (points.Count == 0 && q.LocationBookingPointList != null)
                points = q.LocationBookingPointList.Select(p => new BookingPointModel { RefBookingPointType = p.RefBookingPointType, RefSuburb = p.RefSuburb, LegNo = p.LegNo, ETA = p.ETA, RefFacility = p.RefFacility }).ToList();
            // Extra pickups or drop-offs beyond the first are dropped, and points of any other
            // type are ignored. For example, points [drop-off suburb 30, via leg 2 suburb 20,
            // pickup suburb 10, via leg 1 suburb 15] become the route 10, 15, 20, 30.
            return points.Where(p => p.RefBookingPointType == 1).Take(1)
                .Concat(points.Where(p => p.RefBookingPointType == 3).OrderBy(p => p.LegNo))
                .Concat(points.Where(p => p.RefBookingPointType == 2).Take(1)).ToList();
        }

        /// <summary>
        /// Quote per vehicle type with its applicable sundries. The procedure returns one row per
        /// quote and sundry (ChargeType null when a quote has none); rows of one quote are
        /// consecutive and are gathered into its AdditionalCharges.
        /// </summary>
        public async Task<List<QuoteWithSundriesModel>> GetBookingPriceWithSundries(GetQuoteRequestModel q)
        {
            // Builds the route, sends one quote request to CustomerAPI_GetQuoteWithSundries_S and
            // folds the returned rows into one quote per vehicle type, each with its sundry
            // charges. It returns an empty list when no rows come back.
            return await Task.Run(() =>
            {
                var transaction = DB.BeginTransaction(true);
                try
                {
                    var route = QuoteRoute(q);
                    var start = route.FirstOrDefault(p => p.RefBookingPointType == 1);
                    var end = route.FirstOrDefault(p => p.RefBookingPointType == 2);
                    // A single numeric id is wrapped in tildes to form a one-element delimited
                    // list, and anything else is sent unchanged. For example, "5" becomes "~5~",
                    // while "~5~7~" stays as it is.
                    var vehicleTypes = long.TryParse(q.RefVehicleTypeRequest, out _) ? "~" + q.RefVehicleTypeRequest + "~" : q.RefVehicleTypeRequest;
                    var result = new List<QuoteWithSundriesModel>();
                    DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_GetQuoteWithSundries_S", string.Empty, transaction), cmd =>
                    {
                        DB.AddParameter(cmd, "P_BookingId", DBType.Int64).Value = q.Id;
                        DB.AddParameter(cmd, "P_ClientId", DBType.Int64).Value = q.RefClient;
                        DB.AddParameter(cmd, "P_PortId", DBType.Int64).Value = q.RefPort;
                        DB.AddParameter(cmd, "P_LocalityId", DBType.Int64).Value = q.LocalityId;
                        DB.AddParameter(cmd, "P_VehicleTypeDelimitedIds", DBType.String).Value = vehicleTypes;
                        DB.AddParameter(cmd, "P_BookingDate", DBType.DateTime).Value = q.BookingDate;
                        // The route's suburb ids are joined into a tilde-delimited list that
                        // starts and ends with a tilde. For example, suburbs 10, 15, 20 and 30
                        // give "~10~15~20~30~", and an empty route gives "~".
                        DB.AddParameter(cmd, "P_BookingPointInfo", DBType.String).Value = "~" + string.Concat(route.Select(p => p.RefSuburb + "~"));
                        // With no pickup point, start is null, so the facility and start time are
                        // sent as null. The same applies to the end time without a drop-off.
                        DB.AddParameter(cmd, "P_RefFacilityOfStartPoint", DBType.Int64).Value = start?.RefFacility;
                        DB.AddParameter(cmd, "P_NoOfStops", DBType.Int32).Value = q.NoOfStops;
                        DB.AddParameter(cmd, "P_BookingStartTime", DBType.DateTime).Value = start?.ETA;
                        DB.AddParameter(cmd, "P_BookingEndTime", DBType.DateTime).Value = end?.ETA;
                        DB.AddParameter(cmd, "P_TotalDistance", DBType.Int32).Value = q.TotalDistance;
                        DB.AddParameter(cmd, "P_NoOfPax", DBType.Int32).Value = q.NoOfPax;
                        DB.AddParameter(cmd, "P_UserId", DBType.Int64).Value = UserId;
                        DB.AddParameter(cmd, "P_BookingApiKey", DBType.String).Value = q.BookingApiKey;
                        DB.AddParameter(cmd, "P_AsDirected", DBType.Boolean).Value = q.BookByHour;
                        DB.AddParameter(cmd, "P_EstimatedEndTime", DBType.DateTime).Value = q.EstimatedEndTime;
                        using (var r = cmd.ExecuteReader())
                        {
                            while (r.Read())
                            {
                                // Only the most recent quote is compared, so this grouping relies
                                // on the procedure returning all rows of one vehicle type
                                // together.
                                var quote = result.LastOrDefault();
                                // A new quote starts whenever the vehicle type differs from the
                                // previous row's. For example, rows (3, A), (3, B), (4, no charge)
                                // give a quote for 3 with charges A and B and a quote for 4 with
                                // none. Two rows with a null type compare equal and join one
                                // quote.
                                if (quote == null || quote.RefVehicleType != Col<long?>(r, "RefVehicleType"))
                                {
                                    // All quote fields come from the first row of its group, and
                                    // later rows of the group contribute only their charge. A null
                                    // CurrencyCode falls back to "AUD", while null prices become
                                    // 0.
                                    quote = new QuoteWithSundriesModel
                                    {
                                        Id = Col<long?>(r, "Id"),
                                        RefVehicleType = Col<long?>(r, "RefVehicleType"),
                                        VehicleType = Col<string>(r, "VehicleType"),
                                        PriceCost = Col<decimal>(r, "PriceCost"),
                                        MaxBaggage = Col<string>(r, "MaxBaggage"),
                                        MaxSpace = Col<string>(r, "MaxSpace"),
                                        Levy = Col<decimal>(r, "Levy"),
                                        CurrencyCode = Col<string>(r, "CurrencyCode") ?? "AUD",
                                        RateType = Col<string>(r, "RateType"),
                                        startLocationSuburbId = Col<long?>(r, "startLocationSuburbId"),
                                        endLocationSuburbId = Col<long?>(r, "endLocationSuburbId"),
                                        AdditionalCharges = new List<AdditionalCharges>()
                                    };
                                    result.Add(quote);
                                }
                                // A null ChargeType marks a row that only carries the quote, so no
                                // charge is added. A null ChargePrice on a real charge becomes 0.
                                var chargeType = Col<string>(r, "ChargeType");
                                if (chargeType != null)
                                    quote.AdditionalCharges.Add(new AdditionalCharges { ChargeType = chargeType, Price = Col<decimal>(r, "ChargePrice") });
                            }
                        }
                    });
                    transaction.Commit();
                    return result;
                }
                catch (Exception e)
                {
                    transaction.Rollback();
                    DBManager.LogCommandError("GetBookingPriceWithSundries", e, null, m_Log);
                    throw;
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Bookings whose proxy number is active, with their status.
        /// </summary>
        public async Task<List<ActiveProxyNumberModel>> GetActiveProxyNumbersList()
        {
            // Parameterless list read through CustomerAPI_ActiveProxyNumber_S, mapped with
            // DbGetList in the same way as GetParameters.
            return await Task.Run(() =>
            {
                var transaction = DB.BeginTransaction(true);
                try
                {
                    var result = new List<ActiveProxyNumberModel>();
                    DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_ActiveProxyNumber_S", string.Empty, transaction), cmd =>
                    {
                        result = DB.DbGetList<ActiveProxyNumberModel>(cmd);
                    });
                    transaction.Commit();
                    return result;
                }
                catch (Exception e)
                {
                    transaction.Rollback();
                    DBManager.LogCommandError("GetActiveProxyNumbersList", e, null, m_Log);
                    throw;
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Localities (with suburb and port) matching an address, city and state.
        /// </summary>
        public async Task<List<LocalityByAddressModel>> GetLocalityByAddress(LocalityByAddressBodyModel req)
        {
            // The three request values are passed as they are, including nulls, and the procedure
            // does the matching.
            return await Task.Run(() =>
            {
                var transaction = DB.BeginTransaction(true);
                try
                {
                    var result = new List<LocalityByAddressModel>();
                    DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_LocalityByAddress_S", string.Empty, transaction), cmd =>
                    {
                        DB.AddParameter(cmd, "P_State", DBType.String).Value = req.State;
                        DB.AddParameter(cmd, "P_City", DBType.String).Value = req.City;
                        DB.AddParameter(cmd, "P_Address", DBType.String).Value = req.Address;
                        result = DB.DbGetList<LocalityByAddressModel>(cmd);
                    });
                    transaction.Commit();
                    return result;
                }
                catch (Exception e)
                {
                    transaction.Rollback();
                    DBManager.LogCommandError("GetLocalityByAddress", e, null, m_Log);
                    throw;
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Passenger id and active flag of the contact with this email within the client; a null
        /// id when there is none. The second element is the active flag, as the caller uses it.
        /// </summary>
        public async Task<(long? PassengerId, bool EmailAlreadyExistAsPassenger)> VerifyContactEmail(ForgotPasswordBodyModel req)
        {
            // The tuple defaults to (null, false) when the procedure returns no row. A row's null
            // PassengerId or IsActive maps to null and false through Col.
            return await Task.Run(() =>
            {
                var transaction = DB.BeginTransaction(true);
                try
                {
                    (long? PassengerId, bool EmailAlreadyExistAsPassenger) result = (null, false);
                    DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_VerifyContactEmail_S", string.Empty, transaction), cmd =>
                    {
                        DB.AddParameter(cmd, "P_Email", DBType.String).Value = req.Email;
                        DB.AddParameter(cmd, "P_RefClient", DBType.Int64).Value = req.RefClient;
                        DB.AddParameter(cmd, "P_BookingApiKey", DBType.String).Value = req.BookingApiKey;
                        using (var r = cmd.ExecuteReader())
                        {
                            // Only the first row is read, and any further rows are ignored.
                            if (r.Read()) result = (Col<long?>(r, "PassengerId"), Col<bool>(r, "IsActive"));
                        }
                    });
                    transaction.Commit();
                    return result;
                }
                catch (Exception e)
                {
                    transaction.Rollback();
                    DBManager.LogCommandError("VerifyContactEmail", e, null, m_Log);
                    throw;
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Whether the email belongs to the client with this account number. Never null.
        /// </summary>
        public async Task<ClientEmailVerifyModel> VerifyClientEmail(ForgotClientPasswordBodyModel req)
        {
            // Checks an email against an account number and booking API key through
            // CustomerAPI_VerifyClientEmail_S.
            return await Task.Run(() =>
            {
                var transaction = DB.BeginTransaction(true);
                try
                {
                    ClientEmailVerifyModel result = null;
                    DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_VerifyClientEmail_S", string.Empty, transaction), cmd =>
                    {
                        DB.AddParameter(cmd, "P_Email", DBType.String).Value = req.Email;
                        DB.AddParameter(cmd, "P_AccountNumber", DBType.String).Value = req.AccountNumber;
                        DB.AddParameter(cmd, "P_BookingApiKey", DBType.String).Value = req.BookingApiKey;
                        result = DB.DbGetObject<ClientEmailVerifyModel>(cmd);
                    });
                    transaction.Commit();
                    // When DbGetObject gives null, a new model with its default values is returned
                    // in its place.
                    return result ?? new ClientEmailVerifyModel();
                }
                catch (Exception e)
                {
                    transaction.Rollback();
                    DBManager.LogCommandError("VerifyClientEmail", e, null, m_Log);
                    throw;
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Sets the booking's e-mail recipient flags; returns the booking id the procedure reports.
        /// </summary>
        public async Task<long?> UpdateBookingEmailFlag(BookingEmailModel req)
        {
            return await Task.Run(() =>
            {
                // Write transaction: false is passed here and in every other method of this class
                // that changes data.
                var transaction = DB.BeginTransaction(false);
                try
                {
                    long? result = null;
                    DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_BookingEmailFlag_U", string.Empty, transaction), cmd =>
                    {
                        DB.AddParameter(cmd, "P_BookingId", DBType.Int64).Value = req.BookingId;
                        DB.AddParameter(cmd, "P_EmailToClient", DBType.Boolean).Value = req.EmailToClient;
                        DB.AddParameter(cmd, "P_EmailToPassenger", DBType.Boolean).Value = req.EmailToPassenger;
                        DB.AddParameter(cmd, "P_EmailToSupplier", DBType.Boolean).Value = req.EmailToSupplier;
                        DB.AddParameter(cmd, "P_EmailToOther", DBType.Boolean).Value = req.EmailToOther;
                        DB.AddParameter(cmd, "P_EmailExtra", DBType.String).Value = req.EmailExtra;
                        DB.AddParameter(cmd, "P_BookingApiKey", DBType.String).Value = req.BookingApiKey;
                        DB.AddParameter(cmd, "P_RefUser", DBType.Int64).Value = UserId;
                        // P_Result is an output parameter, so its value can be read only after
                        // ExecuteNonQuery returns.
                        var id = DB.AddParameter(cmd, "P_Result", DBType.Int64, ParameterDirection.Output);
                        cmd.ExecuteNonQuery();
                        // A null or DBNull output gives a null result, and any other value is
                        // converted to long. For example, a decimal 42 from the database becomes
                        // 42.
                        result = id.Value == null || id.Value is DBNull ? (long?)null : Convert.ToInt64(id.Value);
                    });
                    transaction.Commit();
                    return result;
                }
                catch (Exception e)
                {
                    transaction.Rollback();
                    DBManager.LogCommandError("UpdateBookingEmailFlag", e, null, m_Log);
                    throw;
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Sundries that apply to a client, locality and vehicle type.
        /// </summary>
        public async Task<List<BookingSundryModel>> GetBookingSundriesList(FixedParkingChargesModel req)
        {
            // Reads the applicable sundries through CustomerAPI_Sundry_S. The model's three ids
            // are sent as they are, so nulls in it reach the procedure unchanged.
            return await Task.Run(() =>
            {
                var transaction = DB.BeginTransaction(true);
                try
                {
                    var result = new List<BookingSundryModel>();
                    DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_Sundry_S", string.Empty, transaction), cmd =>
                    {
                        DB.AddParameter(cmd, "P_ClientId", DBType.Int64).Value = req.ClientId;
                        DB.AddParameter(cmd, "P_LocalityId", DBType.Int64).Value = req.LocalityId;
                        DB.AddParameter(cmd, "P_VehicleTypeId", DBType.Int64).Value = req.VehicleTypeId;
                        result = DB.DbGetList<BookingSundryModel>(cmd);
                    });
                    transaction.Commit();
                    return result;
                }
                catch (Exception e)
                {
                    transaction.Rollback();
                    DBManager.LogCommandError("GetBookingSundriesList", e, null, m_Log);
                    throw;
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// The fixed parking charge configured for a client, locality and vehicle type, or null.
        /// </summary>
        public async Task<FixedParkingChargesModel> FixedParkingCharges(FixedParkingChargesModel req)
        {
            // Uses the request model's three ids as filters and returns a newly read model, or
            // null from DbGetObject when nothing is configured.
            return await Task.Run(() =>
            {
                var transaction = DB.BeginTransaction(true);
                try
                {
                    FixedParkingChargesModel result = null;
                    DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_FixedParkingCharges_S", string.Empty, transaction), cmd =>
                    {
                        DB.AddParameter(cmd, "P_ClientId", DBType.Int64).Value = req.ClientId;
                        DB.AddParameter(cmd, "P_LocalityId", DBType.Int64).Value = req.LocalityId;
                        DB.AddParameter(cmd, "P_VehicleTypeId", DBType.Int64).Value = req.VehicleTypeId;
                        result = DB.DbGetObject<FixedParkingChargesModel>(cmd);
                    });
                    transaction.Commit();
                    return result;
                }
                catch (Exception e)
                {
                    transaction.Rollback();
                    DBManager.LogCommandError("FixedParkingCharges", e, null, m_Log);
                    throw;
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Inserts or updates each sundry line of the booking in one transaction.
        /// </summary>
        public async Task SaveBookingSundry(SaveBookingSundryModel req)
        {
            // All lines share one write transaction, so an error on any line rolls back every
            // earlier line saved in this call.
            await Task.Run(() =>
            {
                var transaction = DB.BeginTransaction(false);
                try
                {
                    // A null BookingSundryList is treated as empty, so the call just commits an
                    // empty transaction.
                    foreach (var line in req.BookingSundryList ?? new List<BookingSundryListModel>())
                    {
                        DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_BookingSundry_IU", string.Empty, transaction), cmd =>
                        {
                            DB.AddParameter(cmd, "P_Id", DBType.Int64).Value = line.Id;
                            DB.AddParameter(cmd, "P_RefBooking", DBType.Int64).Value = req.BookingId;
                            DB.AddParameter(cmd, "P_RefBookingSundry", DBType.Int64).Value = line.RefBookingSundry;
                            DB.AddParameter(cmd, "P_Description", DBType.String).Value = line.Description;
                            DB.AddParameter(cmd, "P_IsProvidedByCompanyFlag", DBType.Boolean).Value = line.IsProvidedByCompanyFlag;
                            DB.AddParameter(cmd, "P_Amount", DBType.Decimal).Value = line.Amount;
                            DB.AddParameter(cmd, "P_RefUser", DBType.Int64).Value = UserId;
                            var id = DB.AddParameter(cmd, "P_Result", DBType.Int64, ParameterDirection.Output);
                            cmd.ExecuteNonQuery();
                            // The saved id is written back into the caller's line object, so a new
                            // line (for example Id null) carries its database id afterwards. Ids
                            // assigned before a later failure stay on the objects even though the
                            // rollback undoes those rows.
                            line.Id = Convert.ToInt64(id.Value);
                        });
                    }
                    // Commit happens only after every line has been saved.
                    transaction.Commit();
                }
                catch (Exception e)
                {
                    transaction.Rollback();
                    DBManager.LogCommandError("SaveBookingSundry", e, null, m_Log);
                    throw;
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Booking restrictions and messages of a port for a date, in the order the caller checks
        /// them.
        /// </summary>
        public async Task<List<ReservationInfoModel>> GetReservationInfo(ReservationInfoBodyModel req)
        {
            // The four request values are passed to CustomerAPI_ReservationInfo_S, and the rows
            // are kept in the order the procedure returns them.
            return await Task.Run(() =>
            {
                var transaction = DB.BeginTransaction(true);
                try
                {
                    var result = new List<ReservationInfoModel>();
                    DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_ReservationInfo_S", string.Empty, transaction), cmd =>
                    {
                        DB.AddParameter(cmd, "P_PortId", DBType.Int64).Value = req.PortId;
                        DB.AddParameter(cmd, "P_MessageDate", DBType.DateTime).Value = req.MessageDate;
                        DB.AddParameter(cmd, "P_PickupDateTime", DBType.DateTime).Value = req.PickupDateTime;
                        DB.AddParameter(cmd, "P_VehicleTypeId", DBType.Int64).Value = req.VehicleTypeId;
                        result = DB.DbGetList<ReservationInfoModel>(cmd);
                    });
                    transaction.Commit();
                    return result;
                }
                catch (Exception e)
                {
                    transaction.Rollback();
                    DBManager.LogCommandError("GetReservationInfo", e, null, m_Log);
                    throw;
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Tracker id of the vehicle assigned to the booking, or null.
        /// </summary>
        public async Task<string> GetVehicleTrackerId(VehicleTrackingBodyModel req)
        {
            return await Task.Run(() =>
            {
                var transaction = DB.BeginTransaction(true);
                try
                {
                    string result = null;
                    // Unlike the other methods in this region, this one names the TrackerId
                    // column, and it reads the value with ExecuteScalar.
                    DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_VehicleTrackerId_S", "TrackerId", transaction), cmd =>
                    {
                        DB.AddParameter(cmd, "P_BookingNumber", DBType.String).Value = req.BookingNumber;
                        DB.AddParameter(cmd, "P_BookingApiKey", DBType.String).Value = req.BookingApiKey;
                        // A null or non-text scalar, or no row at all, gives a null tracker id
                        // through the "as string" cast.
                        result = cmd.ExecuteScalar() as string;
                    });
                    transaction.Commit();
                    return result;
                }
                catch (Exception e)
                {
                    transaction.Rollback();
                    DBManager.LogCommandError("GetVehicleTrackerId", e, null, m_Log);
                    throw;
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// When the master booking already has an excess booking, updates its amount and returns
        /// true; otherwise returns false.
        /// </summary>
        public async Task<bool> ExcessBookingExist(long? bookingId, decimal excessAmount)
        {
            return await Task.Run(() =>
            {
                // Runs as a write because the procedure may update the existing excess booking's
                // amount in the same call.
                var transaction = DB.BeginTransaction(false);
                try
                {
                    long excessId = 0;
                    DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_ExcessBookingExist_U", string.Empty, transaction), cmd =>
                    {
                        DB.AddParameter(cmd, "P_BookingId", DBType.Int64).Value = bookingId;
                        DB.AddParameter(cmd, "P_ExcessAmount", DBType.Decimal).Value = excessAmount;
                        DB.AddParameter(cmd, "P_RefUser", DBType.Int64).Value = UserId;
                        var id = DB.AddParameter(cmd, "P_Result", DBType.Int64, ParameterDirection.Output);
                        cmd.ExecuteNonQuery();
                        // The output value is converted directly to long without a DBNull check,
                        // unlike UpdateBookingEmailFlag.
                        excessId = Convert.ToInt64(id.Value);
                    });
                    transaction.Commit();
                    // Any positive id counts as an existing excess booking, while 0 or a negative
                    // value gives false. For example, an output of 812 gives true.
                    return excessId > 0;
                }
                catch (Exception e)
                {
                    transaction.Rollback();
                    DBManager.LogCommandError("ExcessBookingExist", e, null, m_Log);
                    throw;
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// The master booking's passengers as passenger records of the client with this account
        /// number (copied there when needed); each row's Id is a passenger id.
        /// </summary>
        public async Task<List<BookingPassengerModel>> ChangeExcessBookingClient(long initialBookingId, string accountNo)
        {
            return await Task.Run(() =>
            {
                // Runs as a write because the procedure may copy the passengers into the target
                // client before returning them.
                var transaction = DB.BeginTransaction(false);
                try
                {
                    var result = new List<BookingPassengerModel>();
                    DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_ExcessBookingPassenger_IU", string.Empty, transaction), cmd =>
                    {
                        DB.AddParameter(cmd, "P_BookingId", DBType.Int64).Value = initialBookingId;
                        DB.AddParameter(cmd, "P_AccountNo", DBType.String).Value = accountNo;
                        DB.AddParameter(cmd, "P_RefUser", DBType.Int64).Value = UserId;
                        // The rows returned by the insert/update procedure are mapped directly
                        // into the result list.
                        result = DB.DbGetList<BookingPassengerModel>(cmd);
                    });
                    transaction.Commit();
                    return result;
                }
                catch (Exception e)
                {
                    transaction.Rollback();
                    DBManager.LogCommandError("ChangeExcessBookingClient", e, null, m_Log);
                    throw;
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Writes the group numbers that link an excess booking to its master booking.
        /// </summary>
        public async Task SaveBookingGroupNumber(BookingModel booking, BookingModel masterBooking)
        {
            await Task.Run(() =>
            {
                // Write transaction for a single update that carries no output value.
                var transaction = DB.BeginTransaction(false);
                try
                {
                    DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_BookingGroupNumber_U", string.Empty, transaction), cmd =>
                    {
                        DB.AddParameter(cmd, "P_BookingId", DBType.Int64).Value = booking.Id;
                        DB.AddParameter(cmd, "P_GroupNumber", DBType.String).Value = booking.GroupNumber;
                        // A null masterBooking sends null master id and group number, so a booking
                        // can be written without a master link.
                        DB.AddParameter(cmd, "P_MasterBookingId", DBType.Int64).Value = masterBooking?.Id;
                        DB.AddParameter(cmd, "P_MasterGroupNumber", DBType.String).Value = masterBooking?.GroupNumber;
                        DB.AddParameter(cmd, "P_RefUser", DBType.Int64).Value = UserId;
                        cmd.ExecuteNonQuery();
                    });
                    transaction.Commit();
                }
                catch (Exception e)
                {
                    transaction.Rollback();
                    DBManager.LogCommandError("SaveBookingGroupNumber", e, null, m_Log);
                    throw;
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Contact roles lookup.
        /// </summary>
        public async Task<List<ContactRoleModel>> GetContactRole()
        {
            // Parameterless lookup through CustomerAPI_ContactRole_S, following the same pattern
            // as GetParameters.
            return await Task.Run(() =>
            {
                var transaction = DB.BeginTransaction(true);
                try
                {
                    var result = new List<ContactRoleModel>();
                    DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_ContactRole_S", string.Empty, transaction), cmd =>
                    {
                        result = DB.DbGetList<ContactRoleModel>(cmd);
                    });
                    transaction.Commit();
                    return result;
                }
                catch (Exception e)
                {
                    transaction.Rollback();
                    DBManager.LogCommandError("GetContactRole", e, null, m_Log);
                    throw;
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// One client's account details, or null.
        /// </summary>
        public async Task<ClientAccountDetailsModel> GetClientAccountDetails(ClientAccountBodyModel req)
        {
            // The client id and booking API key are both sent, and DbGetObject maps a single row
            // or gives null.
            return await Task.Run(() =>
            {
                var transaction = DB.BeginTransaction(true);
                try
                {
                    ClientAccountDetailsModel result = null;
                    DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_ClientAccountDetails_S", string.Empty, transaction), cmd =>
                    {
                        DB.AddParameter(cmd, "P_ClientId", DBType.Int64).Value = req.ClientId;
                        DB.AddParameter(cmd, "P_BookingApiKey", DBType.String).Value = req.BookingApiKey;
                        result = DB.DbGetObject<ClientAccountDetailsModel>(cmd);
                    });
                    transaction.Commit();
                    return result;
                }
                catch (Exception e)
                {
                    transaction.Rollback();
                    DBManager.LogCommandError("GetClientAccountDetails", e, null, m_Log);
                    throw;
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// The contacts of a client.
        /// </summary>
        public async Task<List<ClientContactModel>> GetClientContacts(ClientContactsBodyModel req)
        {
            // Lists a client's contacts filtered by client id and booking API key, mapped with
            // DbGetList.
            return await Task.Run(() =>
            {
                var transaction = DB.BeginTransaction(true);
                try
                {
                    var result = new List<ClientContactModel>();
                    DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_ClientContact_S", string.Empty, transaction), cmd =>
                    {
                        DB.AddParameter(cmd, "P_ClientId", DBType.Int64).Value = req.ClientId;
                        DB.AddParameter(cmd, "P_BookingApiKey", DBType.String).Value = req.BookingApiKey;
                        result = DB.DbGetList<ClientContactModel>(cmd);
                    });
                    transaction.Commit();
                    return result;
                }
                catch (Exception e)
                {
                    transaction.Rollback();
                    DBManager.LogCommandError("GetClientContacts", e, null, m_Log);
                    throw;
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Inserts or updates a client contact and writes the saved id back into contact.Id. A
        /// null Password keeps the stored one.
        /// </summary>
        public async Task SaveClientContact(SaveClientContactBodyModel contact)
        {
            await Task.Run(() =>
            {
                // One write transaction wraps the single insert/update call, and the id is written
                // back before the commit.
                var transaction = DB.BeginTransaction(false);
                try
                {
                    DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_ClientContact_IU", string.Empty, transaction), cmd =>
                    {
                        DB.AddParameter(cmd, "P_Id", DBType.Int64).Value = contact.Id;
                        DB.AddParameter(cmd, "P_RefClient", DBType.Int64).Value = contact.RefClient;
                        DB.AddParameter(cmd, "P_RefContactTitle", DBType.Int64).Value = contact.RefContactTitle;
                        DB.AddParameter(cmd, "P_RefContactRole", DBType.Int64).Value = contact.RefContactRole;
                        DB.AddParameter(cmd, "P_FirstName", DBType.String).Value = contact.FirstName;
                        DB.AddParameter(cmd, "P_LastName", DBType.String).Value = contact.LastName;
                        DB.AddParameter(cmd, "P_ContactName", DBType.String).Value = contact.ContactName;
                        DB.AddParameter(cmd, "P_Login", DBType.String).Value = contact.Login;
                        // The password is passed exactly as held in the model, and a null value
                        // reaches the procedure as null.
                        DB.AddParameter(cmd, "P_Password", DBType.String).Value = contact.Password;
                        DB.AddParameter(cmd, "P_PhoneNo", DBType.String).Value = contact.PhoneNo;
                        DB.AddParameter(cmd, "P_MobileNo", DBType.String).Value = contact.MobileNo;
                        DB.AddParameter(cmd, "P_Email", DBType.String).Value = contact.Email;
                        DB.AddParameter(cmd, "P_FascimileNo", DBType.String).Value = contact.FascimileNo;
                        DB.AddParameter(cmd, "P_BillingFlag", DBType.Boolean).Value = contact.BillingFlag;
                        DB.AddParameter(cmd, "P_IsRegular", DBType.Boolean).Value = contact.IsRegular;
                        DB.AddParameter(cmd, "P_IsActive", DBType.Boolean).Value = contact.IsActive;
                        DB.AddParameter(cmd, "P_RefUser", DBType.Int64).Value = UserId;
                        var id = DB.AddParameter(cmd, "P_Result", DBType.Int64, ParameterDirection.Output);
                        cmd.ExecuteNonQuery();
                        // A new contact receives its database id here, and an existing one gets
                        // back the id the procedure reports.
                        contact.Id = Convert.ToInt64(id.Value);
                    });
                    transaction.Commit();
                }
                catch (Exception e)
                {
                    transaction.Rollback();
                    DBManager.LogCommandError("SaveClientContact", e, null, m_Log);
                    throw;
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// One page of a client's passengers; every row carries the total number of matching
        /// passengers in TotalCount.
        /// </summary>
        public async Task<PaginatedResponseModel<PassengerByClientModel>> GetPaginatedPassengersByClient(long refClient, long conatactId, string bookingApiKey, int pageNumber = 1, int pageSize = 50)
        {
            return await Task.Run(() =>
            {
                // The page number and size go to the procedure unchanged, and the page itself is
                // selected there.
                var transaction = DB.BeginTransaction(true);
                try
                {
                    var data = new List<PassengerByClientModel>();
                    long total = 0;
                    DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_PassengersByClient_S", string.Empty, transaction), cmd =>
                    {
                        DB.AddParameter(cmd, "P_RefClient", DBType.Int64).Value = refClient;
                        DB.AddParameter(cmd, "P_ContactId", DBType.Int64).Value = conatactId;
                        DB.AddParameter(cmd, "P_BookingApiKey", DBType.String).Value = bookingApiKey;
                        DB.AddParameter(cmd, "P_PageNumber", DBType.Int32).Value = pageNumber;
                        DB.AddParameter(cmd, "P_PageSize", DBType.Int32).Value = pageSize;
                        using (var r = cmd.ExecuteReader())
                        {
                            while (r.Read())
                            {
                                // Overwritten on each row, so the value from the last row is kept.
                                // An empty page leaves it at 0, which yields zero pages.
                                total = Col<long>(r, "TotalCount");
                                data.Add(new PassengerByClientModel
                                {
                                    Id = Col<long>(r, "Id"),
                                    RefClient = Col<long>(r, "RefClient"),
                                    IsActive = Col<bool>(r, "IsActive"),
                                    IsPermanent = Col<bool>(r, "IsPermanent"),
                                    RefContactTitle = Col<long?>(r, "RefContactTitle"),
                                    FirstName = Col<string>(r, "FirstName"),
                                    LastName = Col<string>(r, "LastName"),
                                    Email = Col<string>(r, "Email"),
                                    PhoneNo = Col<string>(r, "PhoneNo"),
                                    StartDate = Col<DateTime?>(r, "StartDate"),
                                    RefChauffer = Col<long?>(r, "RefChauffer"),
                                    RefVehicleType = Col<long?>(r, "RefVehicleType"),
                                    Code = Col<string>(r, "Code")
                                });
                            }
                        }
                    });
                    transaction.Commit();
                    // TotalPages rounds up: for example, 101 passengers with a page size of 50
                    // give (101 + 49) / 50 = 3 pages. A page size of 0 or less gives 0 pages
                    // instead of dividing by zero.
                    return new PaginatedResponseModel<PassengerByClientModel>
                    {
                        Data = data,
                        Pagination = new PaginationModel { PageNumber = pageNumber, PageSize = pageSize, TotalCount = total, TotalPages = pageSize > 0 ? (int)((total + pageSize - 1) / pageSize) : 0 }
                    };
                }
                catch (Exception e)
                {
                    transaction.Rollback();
                    DBManager.LogCommandError("GetPaginatedPassengersByClient", e, null, m_Log);
                    throw;
                }
            }).ConfigureAwait(false);
        }

        #endregion
    }
}
