using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Threading.Tasks;
using SLib.Logger;
using SLib.TDData.Core;
using SLib.TDMessage.Core;
using JalneNia.CommonClasses;
using JalneNia.CustomerBookingAPI.Models;
using JalneNia.DatabaseProvider;
using JalneNia.MessageClasses.Standard;

namespace JalneNia.CustomerBookingAPI.DataProvider
{
    public class WebAPIDataProvider : IJalneNiaAPIDataProvider, IJalneNiaAPIAuthRepository
    {
        public DataBaseAccess DB { get; private set; }
        public long UserId { get; set; }

        private readonly IMessengerSettings m_MessengerSettings;

        protected static WebAPIDataProvider m_Instance;
        private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly object m_InitLocker = new object();

        protected WebAPIDataProvider(IDBSettings settings)
        {
            // DB is always null at this point in a fresh object, so a new DataBaseAccess is
            // created for every constructed provider.
            if (DB == null) DB = new DataBaseAccess(settings);
            // Messenger settings are optional: when the settings object does not also implement
            // IMessengerSettings this stays null and InitMessenger only logs a warning.
            m_MessengerSettings = settings as IMessengerSettings;
            Init(settings);
        }
        public static WebAPIDataProvider GetInstance(IDBSettings settings)
        {

            // Fast path for an existing instance: waits up to 50 x 100 ms (about 5 seconds) for
            // the database to report Ready, blocking the calling thread, then returns the shared
            // instance or throws with the current status. This check runs outside the lock, so
            // callers can read the instance while another thread is still assigning it.
            if (m_Instance != null)
            {
                for (var t = 0; t < 50; t++)
                {
                    if (m_Instance.DB.Status == TDDBCore.TDDBCoreStatusEnum.Ready) break;
                    System.Threading.Thread.Sleep(100);
                }

                if (m_Instance.DB.Status == TDDBCore.TDDBCoreStatusEnum.Ready) return m_Instance;

                throw new Exception($"Could not continue. DataProvider {m_Instance.DB.Status}");
            }


            // Double-checked creation under m_InitLocker so only one provider is built when
            // several first requests arrive together. The constructor runs inside the lock, so a
            // slow database start holds every other first caller here too.
            lock (m_InitLocker)
            {
                // Settings passed on later calls are ignored once an instance exists; the first
                // caller's settings win for the lifetime of the process, until KillInstance clears
                // it.
                if (m_Instance == null)
                    m_Instance = new WebAPIDataProvider(settings);
            }
            return m_Instance;
        }
        /// <summary>
        /// Only drops the static reference; nothing is disposed here, and the next GetInstance call
        /// builds a fresh provider with a new DataBaseAccess.
        /// </summary>
        public static void KillInstance()
        {
            m_Instance = null;
        }
        /// <summary>
        /// Startup sequence: wait for the database, resolve the login's user id, then start the
        /// messenger. The order matters because GetUserId needs a Ready database, and a failure
        /// there aborts construction while a messenger failure does not.
        /// </summary>
        private void Init(IDBSettings settings)
        {
            m_Log.Debug("Initializing ....");
            // Same 50 x 100 ms budget as GetInstance, so construction blocks for up to about 5
            // seconds before giving up.
            for (var t = 0; t < 50; t++)
            {
                if (DB.Status == TDDBCore.TDDBCoreStatusEnum.Ready) break;
                System.Threading.Thread.Sleep(100);
            }

            if (DB.Status != TDDBCore.TDDBCoreStatusEnum.Ready)
                throw new Exception($"Could not continue. DataProvider {DB.Status}");


            // Throws if the database user has no matching row, which makes the whole provider fail
            // to construct.
            UserId = GetUserId(settings.DatabaseUser);

            m_Log.DebugFormat("Logged as {0} [{1}]", settings.DatabaseUser, UserId);

            // Messenger failures are swallowed here so the provider still starts; sending then
            // depends on MessengerEnabled.
            try { InitMessenger(); } catch { m_Log.Warn("Could not init Messenger"); }

            m_Log.Debug("Initializing Complete!");
        }

        /// <summary>
        /// When the broker client cannot be initialised, MessengerEnabled is switched off on the
        /// shared settings object so later sends log a warning instead of calling an uninitialised
        /// client.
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
                throw;
            }
        }

        /// <summary>
        /// Every failure is logged and swallowed, so one bad message never stops the others in a
        /// batch. Assumes m_MessengerSettings is not null.
        /// </summary>
        protected void BroadcastMessage(object sender, TdMessage message)
        {
            if (!m_MessengerSettings.MessengerEnabled)
                m_Log.WarnFormat("Could not send Message: {0}", message.Name);
            else
            {
                try
                {
                    m_Log.DebugFormat("Sending Message: {0} - {1}", message.Name, message);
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
        /// Fire-and-forget: messages are sent on a separate long-running task and this returns at
        /// once, so the caller gets no result or error. An empty or null list is a no-op. The list
        /// is read later on that task, so callers should not change it after the call.
        /// </summary>
        public void SendAndForgetMessages(List<TdMessage> messages)
        {
            if (messages == null || messages.Count == 0) return;

            // Reads m_MessengerSettings without a null check; this relies on the settings object
            // implementing IMessengerSettings.
            if (!m_MessengerSettings.MessengerEnabled)
            {
                m_Log.Warn("Could not send Messages. Messenger was not configured");
                return;
            }

            Task.Factory.StartNew(() =>
            {
                foreach (var message in messages)
                {
                    BroadcastMessage(this, message);
                }

            }, TaskCreationOptions.LongRunning).ConfigureAwait(false);
        }

        /// <summary>
        /// Only proves the database answers by fetching its timestamp; apiKey is not used, and any
        /// database error surfaces as a faulted task.
        /// </summary>
        public async Task ChannelValidation(string apiKey)
        {
            await Task.Run(() => {
                return DB.GetSystemTimeStamp();
                }).ConfigureAwait(false);
        }

        /// <summary>
        /// The login is upper-cased before lookup, so matching is case-insensitive as long as
        /// stored logins are upper case. Reads only the first row; with no rows the Read result is
        /// ignored and GetInt64 throws, which is rolled back and rethrown.
        /// </summary>
        private long GetUserId(string loginName)
        {
            ITDCommand command = null;
            var transaction = DB.BeginTransaction(true);
            try
            {
                command = DB.CreateCommand("UserId_S", "Id", transaction);

                command.Parameters.Add("@P_Login", DBType.VarChar).Value = loginName.ToUpper();

                long res;
                using (var r = command.ExecuteReader())
                {
                    r.Read();

                    res = r.GetInt64(r.GetOrdinal("Id"));
                }
                transaction.Commit();
                return res;
            }
            catch (Exception e)
            {
                transaction.Rollback();
                DBManager.LogCommandError("GetUserId", e, command, m_Log);
                throw;
            }
            finally
            {
                command?.Dispose();
            }
        }

        /// <summary>
        /// Returns null when the credentials match no row. When several rows come back, the last
        /// one wins because each row overwrites identityUser. IsActive is true only for a non-null
        /// value of exactly 1.
        /// </summary>
        public async Task<IdentityUser> GetIdentityUser(string userName, string password, string bookingApiKey)
        {
            return await Task.Run(() => {
                ITDCommand command = null;
                var transaction = DB.BeginTransaction(true);
                try
                {
                    // RefSupplier is requested by the procedure but not mapped into IdentityUser.
                    command = DB.CreateCommand("CustomerAPI_ValidateUser_S", "Id, Login, FirstName, LastName, IsActive, BookingApiKey, RefClient, RefUser, RefSupplier, AccountNumber, Email, Role",
                                                transaction);

                    command.Parameters.Add("P_Login", DBType.VarChar).Value = userName;
                    command.Parameters.Add("P_Password", DBType.VarChar).Value = password;
                    command.Parameters.Add("P_BookingApikey", DBType.VarChar).Value = bookingApiKey;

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
        /// Same row mapping and null/last-row rules as GetIdentityUser, but authenticates by user
        /// name plus app id and key instead of a password.
        /// </summary>
        public async Task<IdentityUser> GetIdentityAppSecretUser(string username, string appId, string appKey, string apiKey)
        {
            return await Task.Run(() => {
                ITDCommand command = null;
                var transaction = DB.BeginTransaction(true);
                try
                {
                    command = DB.CreateCommand("CustomerAPI_ValidateAppSecretUser_S", "Id, Login, FirstName, LastName, IsActive, BookingApiKey, RefClient, RefUser, RefSupplier, AccountNumber, Email, Role", transaction);

                    command.Parameters.Add("P_Username", DBType.VarChar).Value = username;
                    command.Parameters.Add("P_AppId", DBType.VarChar).Value = appId;
                    command.Parameters.Add("P_AppKey", DBType.VarChar).Value = appKey;
                    command.Parameters.Add("P_BookingApikey", DBType.VarChar).Value = apiKey;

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
        /// Validates a partner application by app id and key; returns null when no row matches,
        /// otherwise the id of the last row read.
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

                    command.Parameters.Add("P_AppId", DBType.VarChar).Value = appId;
                    command.Parameters.Add("P_AppKey", DBType.VarChar).Value = appKey;
                    command.Parameters.Add("P_BookingApikey", DBType.VarChar).Value = apiKey;

                    IdentityAppUser identityUser = null;
                    using (var r = command.ExecuteReader())
                    {
                        var ordId = r.GetOrdinal("Id");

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
                    command = DB.CreateCommand("BookingAPI_GetAPIKey_S", "Apikey", transaction);
                    command.Parameters.Add("P_RefUser", DBType.Int64).Value = Id;
                    // The cast gives null when the procedure returns no row or a database null; it
                    // throws if the column is not a string.
                    var result = (string)command.ExecuteScalar();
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
        /// Authenticates a customer account user by name, password and account number. Null means
        /// no match; with several rows the last one wins.
        /// </summary>
        public async Task<IdentityAccountUser> GetAccountUser(string userName, string password, string accountNumber)
        {
            return await Task.Run(() => {
                ITDCommand command = null;
                var transaction = DB.BeginTransaction(true);
                try
                {
                    command = DB.CreateCommand("CustomerAPI_ValidateAccountUser_S", "ClientId, Code, AccountNumber, PhoneNo, MobileNo, Email, ContactName, Login, FirstName, LastName, DateOfBirth, IsActive, Description, RefPort, RefContact, BookingApiKey, RefContactRole",
                                                transaction);

                    command.Parameters.Add("P_UserName", DBType.VarChar).Value = userName;
                    command.Parameters.Add("P_Password", DBType.VarChar).Value = password;
                    command.Parameters.Add("P_AccountNumber", DBType.VarChar).Value = accountNumber;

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
                                RefPort = r.GetInt64(ordRefPort),
                                UserId = r.GetInt64(ordRefContact),
                                BookingApiKey = r.IsDBNull(ordBookingApiKey) ? string.Empty : r.GetString(ordBookingApiKey),
                                RefContactRole = r.GetInt64(ordRefContactRole),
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
        /// Null filters are sent as empty strings, so leaving both out passes two empty filters to
        /// the procedure rather than database nulls. Every column is null-tolerant: missing ids and
        /// coordinates stay null, and missing text becomes empty.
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
        /// Throws a NullReferenceException before any database work if the body model is null. An
        /// unknown port gives an empty list, not null.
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
                    // Unlike the other parameters this name has no P_ prefix; the procedure is
                    // bound by this exact name.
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
    }
}
