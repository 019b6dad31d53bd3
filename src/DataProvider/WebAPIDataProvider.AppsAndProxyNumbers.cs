/*
 * Reads and writes merchants, cost centres, cards, airlines, discounts, app registrations, proxy
 * phone numbers, lookup lists and bookings by running stored procedures through DB, each method
 * doing its database work inside Task.Run. Every method opens a transaction with
 * DB.BeginTransaction, runs its commands against it, commits before returning, and on any
 * exception rolls back and rethrows. Single objects and lists come from DB.DbGetObject and
 * DB.DbGetList inside DB.ExecuteTDCommand callbacks, while the airline, message group and two push
 * status lists are read row by row from a data reader. RegisterAppDetails and
 * GetBookingByProxyNumber chain several procedures in one transaction, each later call depending
 * on a value returned by an earlier one.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using SLib.Logger;
using SLib.TDData.Core;
using JalneNia.CustomerBookingAPI.Models;

namespace JalneNia.CustomerBookingAPI.DataProvider
{
    /// <summary>
    /// This class provides implementation for all the methods that need the database
    /// </summary>
    public partial class WebAPIDataProvider : IJalneNiaAPIDataProvider, IJalneNiaAPIAuthRepository
    {
        #region IJalneNiaAPIDataProvider

        /// <summary>
        /// Looks up a merchant by the pair of client id and booking API key. Both values go to the
        /// procedure unchanged, so any matching rule lives in CustomerAPI_GetMerchant_S.
        /// </summary>
        public async Task<MerchantModel> GetMerchantDetails(MerchantBodyModel merchantBodyModel)
        {
            // Task.Run moves the blocking database calls onto a thread-pool thread, and
            // ConfigureAwait(false) lets the caller continue without returning to a captured
            // synchronization context.
            return await Task.Run(() =>
            {
                var transaction = DB.BeginTransaction(true);
                try
                {
                    var merchantModel = new MerchantModel();
                    // The callback writes into the captured local, so the empty model created
                    // above is replaced by whatever DbGetObject returns, including null if it
                    // returns null.
                    DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_GetMerchant_S", string.Empty, transaction), (cmd) =>
                    {
                        DB.AddParameter(cmd, "P_ClientId", DBType.Int64).Value = merchantBodyModel.ClientId;
                        DB.AddParameter(cmd, "P_BookingApiKey", DBType.String).Value = merchantBodyModel.BookingApiKey;

                        merchantModel = DB.DbGetObject<MerchantModel>(cmd);
                    });

                    // Commit runs only after the callback has finished, so the model is returned
                    // only when the whole transaction succeeded.
                    transaction.Commit();
                    return merchantModel;
                }
                catch (Exception)
                {
                    // The bare throw rethrows the original exception with its stack trace after
                    // the rollback; unlike the reader-based methods, this path logs nothing here.
                    transaction.Rollback();
                    throw;
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Takes the same client id and booking API key pair as GetMerchantDetails and returns
        /// every row the procedure yields as a list.
        /// </summary>
        public async Task<List<CostCenterModel>> GetCostCenters(CostCenterBodyModel costCenterBodyModel)
        {
            return await Task.Run(() =>
            {
                var transaction = DB.BeginTransaction(true);
                try
                {
                    var costCenter = new List<CostCenterModel>();
                    DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_CostCenter_S", string.Empty, transaction), (cmd) =>
                    {
                        DB.AddParameter(cmd, "P_ClientId", DBType.Int64).Value = costCenterBodyModel.ClientId;
                        DB.AddParameter(cmd, "P_BookingApiKey", DBType.String).Value = costCenterBodyModel.BookingApiKey;

                        // DbGetList replaces the empty list, so a procedure with no rows is mapped
                        // to whatever DbGetList returns for an empty result.
                        costCenter = DB.DbGetList<CostCenterModel>(cmd);
                    });

                    transaction.Commit();
                    return costCenter;
                }
                catch (Exception)
                {
                    transaction.Rollback();
                    throw;
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Takes no input: the procedure receives no parameters, so which card details come back is
        /// decided entirely by CustomerAPI_GetCardDetails_S.
        /// </summary>
        public async Task<ReadCreditCardModel> GetCards()
        {
            return await Task.Run(() =>
            {
                var transaction = DB.BeginTransaction(true);
                try
                {
                    var cards = new ReadCreditCardModel();
                    DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_GetCardDetails_S", string.Empty, transaction), (cmd) =>
                    {
                        cards = DB.DbGetObject<ReadCreditCardModel>(cmd);
                    });

                    transaction.Commit();
                    return cards;
                }
                catch (Exception)
                {
                    transaction.Rollback();
                    throw;
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Reads the airline list with a data reader instead of DbGetList, mapping each row by hand
        /// so that nulls become null ids or empty strings.
        /// </summary>
        public async Task<List<AirlineModel>> GetAirlines()
        {
            return await Task.Run(() =>
            {
                // Declared outside the try so that the catch can hand it to the error log and the
                // finally can dispose it; it stays null if CreateCommand throws.
                ITDCommand dbCommand = null;
                var transaction = DB.BeginTransaction(true);
                try
                {
                    // The second argument names the columns read below, whereas the
                    // ExecuteTDCommand-based methods pass an empty string.
                    dbCommand = DB.CreateCommand("CustomerAPI_AirlineFull_S", "Id, Name, AirlineCode", transaction);
                    var airlinesList = new List<AirlineModel>();

                    using (var reader = dbCommand.ExecuteReader())
                    {
                        // Column positions are resolved once before the loop, so each row is read
                        // by index rather than by name.
                        var id = reader.GetOrdinal("Id");
                        var name = reader.GetOrdinal("Name");
                        var airlineCode = reader.GetOrdinal("AirlineCode");

                        while (reader.Read())
                        {
                            // Each field is checked for DBNull first: a row of (NULL, "X", NULL)
                            // becomes Id null, Name "X" and AirlineCode "", so callers never see
                            // null names or codes.
                            airlinesList.Add(new AirlineModel
                            {
                                Id = reader.IsDBNull(id) ? default(Int64?) : reader.GetInt64(id),
                                Name = reader.IsDBNull(name) ? string.Empty : reader.GetString(name),
                                AirlineCode = reader.IsDBNull(airlineCode) ? string.Empty : reader.GetString(airlineCode)
                            });
                        }
                    }
                    // The using block has already closed the reader, so the commit runs with no
                    // reader left open on the command.
                    transaction.Commit();
                    return airlinesList;
                }
                catch (Exception ex)
                {
                    transaction.Rollback();
                    // Logs under the fixed name "GetAirlineList" together with the failing
                    // command, before the exception is rethrown to the caller.
                    DBManager.LogCommandError("GetAirlineList", ex, dbCommand, m_Log);
                    throw;
                }
                finally
                {
                    // Runs on success and failure alike; the null check covers the case where
                    // CreateCommand itself threw.
                    dbCommand?.Dispose();
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Looks up a discount by its code alone, with no client or API key, and returns what
        /// DbGetObject yields for CUSTOMERAPI_Discount_S.
        /// </summary>
        public async Task<DiscountModel> GetDiscount(string DiscountCode)
        {
            return await Task.Run(() =>
            {
                var transaction = DB.BeginTransaction(true);
                try
                {
                    var discount = new DiscountModel();
                    DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_Discount_S", string.Empty, transaction), (cmd) =>
                    {
                        DB.AddParameter(cmd, "P_Code", DBType.String).Value = DiscountCode;

                        discount = DB.DbGetObject<DiscountModel>(cmd);
                    });

                    transaction.Commit();
                    return discount;
                }
                catch (Exception)
                {
                    transaction.Rollback();
                    throw;
                }
            }).ConfigureAwait(false);            
        }

        /// <summary>
        /// Checks a login against the booking API key and, when the procedure reports a positive
        /// id, stores a new app id and key for that contact. Both procedures share one transaction,
        /// so an insert failure also rolls back the validation step.
        /// </summary>
        public async Task<RegisterAppModel> RegisterAppDetails(RegisterAppBodyModel registerAppModel)
        {
            return await Task.Run(() =>
            {
                var transaction = DB.BeginTransaction(true);
                try
                {
                    var registerResult = new RegisterAppModel();
                    DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_ValidateApp_S", string.Empty, transaction), (cmd) =>
                    {
                        DB.AddParameter(cmd, "P_Login", DBType.String).Value = registerAppModel.UserName;
                        DB.AddParameter(cmd, "P_Password", DBType.String).Value = registerAppModel.Password;
                        DB.AddParameter(cmd, "P_AppName", DBType.String).Value = registerAppModel.AppName;
                        DB.AddParameter(cmd, "P_BookingApiKey", DBType.String).Value = registerAppModel.BookingApiKey;

                        // The validation result comes back only through this output parameter; no
                        // result set is read from CustomerAPI_ValidateApp_S.
                        var result = DB.AddParameter(cmd, "P_Result", DBType.Int64, ParameterDirection.Output);
                        cmd.ExecuteNonQuery();
                        // A null output value converts to 0 here, which the check below treats the
                        // same as a rejected login.
                        registerAppModel.Id = Convert.ToInt64(result.Value);
                    });
                    // The procedure's result only reaches this check through registerAppModel.Id,
                    // so the caller's model is changed as a side effect. It reports 0 for a bad login.
                    if (registerAppModel.Id > 0)
                    {
                        // Two independent GUID strings are created before the insert and sent as
                        // the proposed app id and key.
                        var appId = Guid.NewGuid().ToString();
                        var appKey = Guid.NewGuid().ToString();

                        DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_AppInfo_I", string.Empty, transaction), (cmd) =>
                        {
                            // Passes the id returned by the validation step as the contact
                            // reference for the new app record.
                            DB.AddParameter(cmd, "P_RefContact", DBType.String).Value = registerAppModel.Id;
                            DB.AddParameter(cmd, "P_AppName", DBType.String).Value = registerAppModel.AppName;
                            DB.AddParameter(cmd, "P_AppId", DBType.String).Value = appId;
                            DB.AddParameter(cmd, "P_AppKey", DBType.String).Value = appKey;

                            // The stored values are read back through output parameters rather
                            // than taken from the local GUIDs.
                            var resultAppId = DB.AddParameter(cmd, "P_ResultAppId", DBType.String, ParameterDirection.Output);
                            var resultAppKey = DB.AddParameter(cmd, "P_ResultAppKey", DBType.String, ParameterDirection.Output);

                            cmd.ExecuteNonQuery();
                            // The returned id and key are whatever the procedure sets in its
                            // outputs, so they may differ from the GUIDs passed in.
                            registerResult.AppId = Convert.ToString(resultAppId.Value);
                            registerResult.AppKey = Convert.ToString(resultAppKey.Value);
                        });

                    }

                    // Commits on both paths; when validation returned 0 or less, the result keeps
                    // AppId and AppKey as a new RegisterAppModel leaves them.
                    transaction.Commit();
                    return registerResult;
                }
                catch (Exception)
                {
                    transaction.Rollback();
                    throw;
                }
            }).ConfigureAwait(false);   
        }

        /// <summary>
        /// Fetches the proxy number record for one booking id, passed straight to
        /// CustomerAPI_ProxyNumber_S.
        /// </summary>
        public async Task<ProxyContactNumberModel> GetProxyNumber(Int64 BookingId)
        {
            return await Task.Run(() =>
            {
                var transaction = DB.BeginTransaction(true);
                try
                {
                    var proxyNumberModel = new ProxyContactNumberModel();
                    DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_ProxyNumber_S", string.Empty, transaction), (cmd) =>
                    {
                        DB.AddParameter(cmd, "P_BookingId", DBType.Int64).Value = BookingId;

                        proxyNumberModel = DB.DbGetObject<ProxyContactNumberModel>(cmd);
                    });

                    transaction.Commit();
                    return proxyNumberModel;
                }
                catch (Exception)
                {
                    transaction.Rollback();
                    throw;
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Writes the proxy number, session id and active flag for a booking and returns nothing;
        /// the command is created and disposed by hand so a failure can be logged with it.
        /// </summary>
        public async Task UpdateProxyNumber(ProxyContactNumberModel proxyContactNumberModel)
        {
            await Task.Run(() =>
            {
                ITDCommand dbCommand = null;
                // This is the only method here that passes false to BeginTransaction; all the
                // others pass true.
                var transaction = DB.BeginTransaction(false);
                try
                {
                    dbCommand = DB.CreateCommand("CustomerAPI_ProxyNumber_U", string.Empty, transaction);
                    
                    DB.AddParameter(dbCommand, "P_BookingId", DBType.Int64).Value = proxyContactNumberModel.BookingId;
                    DB.AddParameter(dbCommand, "P_ProxyNumber", DBType.String).Value = proxyContactNumberModel.ProxyNumber;
                    DB.AddParameter(dbCommand, "P_SessionId", DBType.String).Value = proxyContactNumberModel.SessionId;
                    DB.AddParameter(dbCommand, "P_IsProxyNumberActive", DBType.Boolean).Value = proxyContactNumberModel.IsProxyNumberActive;
                    // The acting user comes from this instance's UserId rather than from the
                    // model, so the same model updated by different instances records different
                    // users.
                    DB.AddParameter(dbCommand, "P_RefUser", DBType.String).Value = UserId;

                    dbCommand.ExecuteNonQuery();

                    // Nothing is read back, so success means only that ExecuteNonQuery did not
                    // throw before the commit.
                    transaction.Commit();
                    return;
                }
                catch (Exception ex)
                {
                    transaction.Rollback();
                    // nameof ties the log entry to this method name, so renaming the method keeps
                    // the log label in step.
                    DBManager.LogCommandError(nameof(UpdateProxyNumber), ex, dbCommand, m_Log);
                    throw;
                }
                finally
                {
                    dbCommand?.Dispose();
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Same reader pattern as GetAirlines, reading Id, Description and Code from
        /// CustomerAPI_MessageGroup_S with nulls mapped to a null id or empty strings.
        /// </summary>
        public async Task<List<MessageGroupModel>> GetMessageGroupList()
        {
            return await Task.Run(() =>
            {
                ITDCommand dbCommand = null;
                var transaction = DB.BeginTransaction(true);
                try
                {
                    dbCommand = DB.CreateCommand("CustomerAPI_MessageGroup_S", "Id, Description, Code", transaction);
                    var messageGroupList = new List<MessageGroupModel>();
                    using (var reader = dbCommand.ExecuteReader())
                    {
                        var id = reader.GetOrdinal("Id");
                        var description = reader.GetOrdinal("Description");
                        var code = reader.GetOrdinal("Code");
                        while (reader.Read())
                        {
                            messageGroupList.Add(new MessageGroupModel
                            {
                                Id = reader.IsDBNull(id) ? default(Int64?) : reader.GetInt64(id),
                                Description = reader.IsDBNull(description) ? string.Empty : reader.GetString(description),
                                Code = reader.IsDBNull(code) ? string.Empty : reader.GetString(code)
                            });
                        }
                    }
                    // The reader is already closed by its using block when the transaction
                    // commits.
                    transaction.Commit();
                    return messageGroupList;
                }
                catch (Exception ex)
                {
                    transaction.Rollback();
                    DBManager.LogCommandError(nameof(GetMessageGroupList), ex, dbCommand, m_Log);
                    throw;
                }
                finally
                {
                    dbCommand?.Dispose();
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Same reader pattern as GetMessageGroupList but against
        /// CustomerAPI_PushNotificationPushStatus_S, producing PushStatusModel rows.
        /// </summary>
        public async Task<List<PushStatusModel>> GetPushStatusList()
        {
            return await Task.Run(() =>
            {
                ITDCommand dbCommand = null;
                var transaction = DB.BeginTransaction(true);
                try
                {
                    dbCommand = DB.CreateCommand("CustomerAPI_PushNotificationPushStatus_S", "Id, Description, Code", transaction);
                    var pushStatusList = new List<PushStatusModel>();
                    using (var reader = dbCommand.ExecuteReader())
                    {
                        var id = reader.GetOrdinal("Id");
                        var description = reader.GetOrdinal("Description");
                        var code = reader.GetOrdinal("Code");
                        while (reader.Read())
                        {
                            pushStatusList.Add(new PushStatusModel()
                            {
                                Id = reader.IsDBNull(id) ? default(Int64?) : reader.GetInt64(id),
                                Description = reader.IsDBNull(description) ? string.Empty : reader.GetString(description),
                                Code = reader.IsDBNull(code) ? string.Empty : reader.GetString(code)
                            });
                        }
                    }
                    transaction.Commit();
                    return pushStatusList;
                }
                catch (Exception ex)
                {
                    transaction.Rollback();
                    DBManager.LogCommandError(nameof(GetPushStatusList), ex, dbCommand, m_Log);
                    throw;
                }
                finally
                {
                    dbCommand?.Dispose();
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Same reader pattern again, this time for CustomerAPI_PushNotificationStatus_S and
        /// PushNotificationStatusModel rows.
        /// </summary>
        public async Task<List<PushNotificationStatusModel>> GetPushNotificationStatusList()
        {
            return await Task.Run(() =>
            {
                ITDCommand dbCommand = null;
                var transaction = DB.BeginTransaction(true);
                try
                {
                    dbCommand = DB.CreateCommand("CustomerAPI_PushNotificationStatus_S", "Id, Description, Code", transaction);
                    var pushNotificationStatusList = new List<PushNotificationStatusModel>();
                    using (var reader = dbCommand.ExecuteReader())
                    {
                        var id = reader.GetOrdinal("Id");
                        var description = reader.GetOrdinal("Description");
                        var code = reader.GetOrdinal("Code");
                        while (reader.Read())
                        {
                            pushNotificationStatusList.Add(new PushNotificationStatusModel()
                            {
                                Id = reader.IsDBNull(id) ? default(Int64?) : reader.GetInt64(id),
                                Description = reader.IsDBNull(description) ? string.Empty : reader.GetString(description),
                                Code = reader.IsDBNull(code) ? string.Empty : reader.GetString(code)
                            });
                        }
                    }
                    transaction.Commit();
                    return pushNotificationStatusList;
                }
                catch (Exception ex)
                {
                    transaction.Rollback();
                    DBManager.LogCommandError(nameof(GetPushNotificationStatusList), ex, dbCommand, m_Log);
                    throw;
                }
                finally
                {
                    dbCommand?.Dispose();
                }
            }).ConfigureAwait(false);
        }
        /// <summary>
        /// Finds a booking by proxy number and booking API key, then fills its client, discount,
        /// points, passengers and requests with five further queries in the same transaction.
        /// </summary>
        public async Task<BookingModel> GetBookingByProxyNumber(ProxyNumberBodyModel proxyNumberBody)
        {
            return await Task.Run(() =>
            {
                var transaction = DB.BeginTransaction(true);
                try
                {
                    var bookingModel = new BookingModel();
                    DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_BookingByProxyNumber_S", string.Empty, transaction), (cmd) =>
                    {
                        DB.AddParameter(cmd, "P_ProxyNumber", DBType.String).Value = proxyNumberBody.ProxyNumber;
                        DB.AddParameter(cmd, "P_BookingApiKey", DBType.String).Value = proxyNumberBody.BookingApiKey;

                        bookingModel = DB.DbGetObject<BookingModel>(cmd);
                    });
                    // The five follow-up queries run only when a booking was found; otherwise the
                    // method commits and returns null without touching them.
                    if (bookingModel != null)
                    {
                        // The client is loaded by the booking's RefClient, not by its Id, so this
                        // step depends on DbGetObject having mapped that column.
                        DB.ExecuteTDCommand(DB.CreateCommand("BookingAPI_Client_S", string.Empty, transaction), (cmd) =>
                        {
                            DB.AddParameter(cmd, "P_Id", DBType.Int64).Value = bookingModel.RefClient;

                            bookingModel.Client = DB.DbGetObject<ClientModel>(cmd);
                        });
                        // This and the three queries below are keyed by the booking's Id, each
                        // assigning one navigation property of the model.
                        DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_BookingDiscount_S", string.Empty, transaction), (cmd) =>
                        {
                            DB.AddParameter(cmd, "P_BookingId", DBType.Int64).Value = bookingModel.Id;

                            bookingModel.Discount = DB.DbGetObject<DiscountModel>(cmd);
                        });

                        DB.ExecuteTDCommand(DB.CreateCommand("BookingAPI_BookingPoint_S", string.Empty, transaction), (cmd) =>
                        {
                            DB.AddParameter(cmd, "P_BookingId", DBType.Int64).Value = bookingModel.Id;

                            // Points, passengers and requests are loaded as lists; the passenger
                            // and request procedures take P_RefBooking where the point procedure
                            // takes P_BookingId.
                            bookingModel.BookingPointList = DB.DbGetList<BookingPointModel>(cmd);
                        });

                        DB.ExecuteTDCommand(DB.CreateCommand("BookingAPI_BookingPassenger_S", string.Empty, transaction), (cmd) =>
                        {
                            DB.AddParameter(cmd, "P_RefBooking", DBType.Int64).Value = bookingModel.Id;

                            bookingModel.BookingPassengerList = DB.DbGetList<BookingPassengerModel>(cmd);
                        });

                        DB.ExecuteTDCommand(DB.CreateCommand("BookingAPI_BookingRequest_S", string.Empty, transaction), (cmd) =>
                        {
                            DB.AddParameter(cmd, "P_RefBooking", DBType.Int64).Value = bookingModel.Id;

                            bookingModel.BookingRequestList = DB.DbGetList<BookingRequestModel>(cmd);
                        });
                    }                        

                    // Commits only after every child query has run, so a partially filled booking
                    // is never returned.
                    transaction.Commit();
                    return bookingModel;
                }
                catch (Exception)
                {
                    // A failure in any of the six queries rolls back the whole transaction and
                    // rethrows, discarding the half-built model.
                    transaction.Rollback();
                    throw;
                }
            }).ConfigureAwait(false);
        }
        #endregion
    }
}
