/*
 * Persists and reads customer data (cards, subscription levels, push notification registrations,
 * profiles, messages, trip feedback, passengers) through stored procedures on the shared DB
 * provider. Every method runs synchronous database work inside Task.Run and opens a transaction
 * just before its try block. It binds model fields, plus the instance's UserId for writes, as
 * command parameters, executes, then commits. On any exception it rolls back and rethrows; the
 * methods that keep the command in a local also log it with DBManager.LogCommandError and m_Log.
 * Read methods pass true to BeginTransaction, write methods pass false.
 */
using SLib.Logger;
using SLib.TDData.Core;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using JalneNia.CommonClasses;
using JalneNia.CustomerBookingAPI.Models;
using JalneNia.DatabaseProvider;

namespace JalneNia.CustomerBookingAPI.DataProvider
{
    public partial class WebAPIDataProvider : IJalneNiaAPIDataProvider , IJalneNiaAPIAuthRepository
    {
        /// <summary>
        /// Save the Credit Card 
        /// </summary>
        /// <param name="creditCard"></param>
        /// <returns></returns>
        public async Task SaveCreditCard(CreditCardModel creditCard)
        {
            // The blocking database calls run on a thread-pool thread, and ConfigureAwait(false)
            // lets the continuation resume without the captured context. Because the method is
            // async, even the null-argument exception below reaches the caller only when the task
            // is awaited.
            await Task.Run(() =>
            {
                // A null model is rejected before any transaction is opened, so nothing needs
                // rolling back on this path.
                if (creditCard == null)
                {
                    throw new ArgumentNullException("CreateCreditCardModel is Empty");
                }

                ITDCommand cmd = null;

                // The transaction is begun outside the try, so a failure to begin it is neither
                // rolled back nor logged here. It just propagates to the awaiting caller.
                ITDTransaction trans = DB.BeginTransaction(false);
                try
                {
                    //save in ApiCreditCard_I
                    cmd = DB.CreateCommand("ApiCreditCard_I", "@P_Result", trans);
                    // The model's current Id is sent in, and the procedure's P_Result output
                    // replaces it after execution.
                    DB.AddParameter(cmd, "P_Id", DBType.Int64).Value = creditCard.Id;
                    DB.AddParameter(cmd, "P_RefClient", DBType.Int64).Value = creditCard.RefClient;
                    DB.AddParameter(cmd, "P_RefCreditCardType", DBType.Int64).Value = creditCard.RefCardType;
                    DB.AddParameter(cmd, "P_CreditCardNumber", DBType.String).Value = creditCard.CreditCardNumberEncrypt;
                    DB.AddParameter(cmd, "P_CreditCardName", DBType.String).Value = creditCard.NameOnCard;
                    DB.AddParameter(cmd, "P_CreditCardExpiryMonth", DBType.String).Value = creditCard.ExpiryMonthEncrypt;
                    DB.AddParameter(cmd, "P_CreditCardExpiryYear", DBType.String).Value = creditCard.ExpiryYearEncrypt;
                    DB.AddParameter(cmd, "P_IsActive", DBType.Boolean).Value = creditCard.IsActive;
                    DB.AddParameter(cmd, "P_IsRegisterd", DBType.Boolean).Value = creditCard.IsRegistered;
                    DB.AddParameter(cmd, "P_RefPassanger", DBType.Int64).Value = creditCard.RefPassenger;
                    // The same encrypted token is written to the card row here and again to the
                    // response row below, so both rows carry an identical CRN value.
                    DB.AddParameter(cmd, "P_CRNNumber", DBType.String).Value = creditCard.TokenEncrypt;
                    DB.AddParameter(cmd, "P_Email", DBType.String).Value = creditCard.Email;
                    // The acting user comes from this provider instance, not from the card model.
                    DB.AddParameter(cmd, "P_RefUser", DBType.Int64).Value = this.UserId;
                    // The currency code is upper-cased before saving, so "aud" is stored as "AUD";
                    // a null code stays null because of the null-conditional call.
                    DB.AddParameter(cmd, "P_ISOCurrencyCode", DBType.String).Value = creditCard.ISOCurrencyCode?.ToUpper();
                    // The output parameter is kept in a local so its value can be read once
                    // ExecuteNonQuery has run.
                    IDbDataParameter lcID = DB.AddParameter(cmd, "P_Result", DBType.Int64, ParameterDirection.Output);
                    cmd.ExecuteNonQuery();

                    // The generated id is written back into the caller's model, which is visible
                    // after the await. For example, if the procedure returns 42, creditCard.Id
                    // becomes 42 and that 42 is bound as P_RefCreditCard for the response row.
                    creditCard.Id = Convert.ToInt64(lcID.Value);

                    //save in ApiCreditCardResponse_I 
                    cmd.Dispose();
                    cmd = DB.CreateCommand("ApiCreditCardResponse_I", "@P_Result", trans);
                    // CreditCardResponse must be non-null. Reading its Id here happens after the
                    // card insert but inside the try, so a null response rolls back the card row
                    // too.
                    DB.AddParameter(cmd, "P_Id", DBType.Int64).Value = creditCard.CreditCardResponse.Id;
                    DB.AddParameter(cmd, "P_txnID", DBType.String).Value = creditCard.CreditCardResponse.txnID;
                    // The response's BookingId is stored in the TransactionObjectID column.
                    DB.AddParameter(cmd, "P_TransactionObjectID", DBType.Int64).Value = creditCard.CreditCardResponse.BookingId;
                    DB.AddParameter(cmd, "P_OrderId", DBType.String).Value = creditCard.CreditCardResponse.OrderId;
                    DB.AddParameter(cmd, "P_responseCode", DBType.String).Value = creditCard.CreditCardResponse.responseCode;
                    DB.AddParameter(cmd, "P_responseText", DBType.String).Value = creditCard.CreditCardResponse.responseText;
                    DB.AddParameter(cmd, "P_statusCode", DBType.String).Value = creditCard.CreditCardResponse.statusCode;
                    DB.AddParameter(cmd, "P_statusDescription", DBType.String).Value = creditCard.CreditCardResponse.statusDescription;
                    DB.AddParameter(cmd, "P_successful", DBType.Boolean).Value = creditCard.CreditCardResponse.successful;
                    DB.AddParameter(cmd, "P_settlementDate", DBType.DateTime).Value = creditCard.CreditCardResponse.settlementDate;
                    DB.AddParameter(cmd, "P_messageID", DBType.String).Value = creditCard.CreditCardResponse.messageID;
                    DB.AddParameter(cmd, "P_messageTimestamp", DBType.String).Value = creditCard.CreditCardResponse.messageTimestamp;
                    DB.AddParameter(cmd, "P_CRNNumber", DBType.String).Value = creditCard.TokenEncrypt;
                    DB.AddParameter(cmd, "P_PAN", DBType.String).Value = creditCard.CreditCardResponse.PANEncrypt;
                    DB.AddParameter(cmd, "P_TransactionDate", DBType.DateTime).Value = creditCard.CreditCardResponse.TransactionDate;
                    DB.AddParameter(cmd, "P_TransactionAmount", DBType.Decimal).Value = creditCard.CreditCardResponse.TransactionAmount;
                    DB.AddParameter(cmd, "P_BatchId", DBType.Int64).Value = creditCard.CreditCardResponse.BatchId;
                    // These three reference values are the same constants on every call and do not
                    // come from the model.
                    DB.AddParameter(cmd, "P_RefCreditCardTransactionObject", DBType.Int64).Value = 3L;
                    DB.AddParameter(cmd, "P_RefCreditCardTransactionStatus", DBType.Int64).Value = 1;
                    DB.AddParameter(cmd, "P_RefCreditCardTransactionType", DBType.Int64).Value = 3L;
                    // This links the response row to the card row, using the id just returned by
                    // the first insert in the same transaction.
                    DB.AddParameter(cmd, "P_RefCreditCard", DBType.Int64).Value = (Int64)creditCard.Id;
                    DB.AddParameter(cmd, "P_RefUser", DBType.String).Value = this.UserId;

                    IDbDataParameter lcResponseID = DB.AddParameter(cmd, "P_Result", DBType.Int64, ParameterDirection.Output);
                    cmd.ExecuteNonQuery();

                    // As with the card, the response row's generated id is copied back into the
                    // caller's nested response object.
                    creditCard.CreditCardResponse.Id = Convert.ToInt64(lcResponseID.Value);

                    // One commit covers both inserts, so the card and its response are saved
                    // together or not at all.
                    trans.Commit();
                }
                catch (Exception ex)
                {
                    // The rollback runs before logging, and cmd is whichever command was current
                    // when the failure occurred. The log therefore shows which of the two inserts
                    // failed, or nothing if the first command was never created.
                    trans.Rollback();
                    DBManager.LogCommandError("SaveCreditCard", ex, cmd, m_Log);
                    throw;
                }
                finally
                {
                    // Only the last command created is disposed here. The card insert command is
                    // disposed before the response command is assigned to cmd.
                    cmd?.Dispose();
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Get Subscription Level List.
        /// </summary>
        /// <returns></returns>
        public async Task<List<SubscriptionLevelModel>> GetSubscriptionLevelList()
        {
            // The list is built entirely on the worker thread, and the awaited task yields the
            // filled list.
            return await Task.Run(() =>
            {
                ITDCommand cmd = null;
                // The read runs inside a transaction that is committed after the reader has been
                // consumed.
                ITDTransaction trans = DB.BeginTransaction(true);
                try
                {
                    // nameof produces the text "Id, Description", the same names later passed to
                    // GetOrdinal. Renaming either model property therefore changes both the column
                    // list and the columns the reader expects.
                    cmd = DB.CreateCommand("CustomerAPI_SubscriptionLevelFull_S", $"{nameof(SubscriptionLevelModel.Id)}, {nameof(SubscriptionLevelModel.Description)}", trans);

                    List<SubscriptionLevelModel> subscriptionLevelModels = new List<SubscriptionLevelModel>();

                    using (IDataReader dr = cmd.ExecuteReader())
                    {
                        // Ordinals are looked up once before the loop rather than per row. A
                        // result set lacking either column fails here, inside the try.
                        int lcId = dr.GetOrdinal(nameof(SubscriptionLevelModel.Id));
                        int lcDescription = dr.GetOrdinal(nameof(SubscriptionLevelModel.Description));
                        
                        while (dr.Read())
                        {
                            // A database null Id becomes a null Int64?, and a null Description
                            // becomes an empty string, so each row yields exactly one model.
                            subscriptionLevelModels.Add(new SubscriptionLevelModel
                            {
                                Id = (!dr.IsDBNull(lcId)) ? dr.GetInt64(lcId) : new Int64?(),
                                Description = (dr.IsDBNull(lcDescription)) ? string.Empty : dr.GetString(lcDescription),
                            });
                        }
                    }

                    // The using block has already closed the reader before the commit. An empty
                    // result set commits and returns an empty list, not null.
                    trans.Commit();
                    return subscriptionLevelModels;
                }
                catch (Exception ex)
                {
                    trans.Rollback();
                    DBManager.LogCommandError("GetSubscriptionLevelList", ex, cmd, m_Log);
                    throw;
                }
                finally
                {
                    cmd?.Dispose();
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Update Push Notification.
        /// </summary>
        /// <param name="pushNotificationBodyModel"></param>
        /// <returns></returns>
        public async Task<PushNotificationModel> UpdatePushNotification(PushNotificationBodyModel pushNotificationBodyModel)
        {
            // The null argument check runs inside the task, so the exception is observed on await.
            return await Task.Run<PushNotificationModel>(() =>
            {
                if (pushNotificationBodyModel == null)
                {
                    throw new ArgumentNullException("pushNotificationBodyModel is Empty");
                }

                // The returned model is freshly constructed and never filled from the procedure. A
                // caller learns of success only because no exception was thrown.
                PushNotificationModel model = new PushNotificationModel();
                ITDCommand cmd = null;

                ITDTransaction trans = DB.BeginTransaction(false);
                try
                {
                    // An empty string is passed where the column list goes, since this command
                    // returns no rows.
                    cmd = DB.CreateCommand("CustomerAPI_PushNotification_IU", string.Empty, trans);
                    DB.AddParameter(cmd, "P_RefContact", DBType.Int64).Value = pushNotificationBodyModel.UserId;
                    DB.AddParameter(cmd, "P_DeviceInformation", DBType.String).Value = pushNotificationBodyModel.DeviceInformation;
                    // The delimited subscription level ids are passed unparsed as one string.
                    DB.AddParameter(cmd, "P_DelimitedSubscriptionLevelIds", DBType.String).Value = pushNotificationBodyModel.DelimitedSubscriptionLevelIds;
                    DB.AddParameter(cmd, "P_SubscriptionStatus", DBType.String).Value = pushNotificationBodyModel.SubscriptionStatus;
                    DB.AddParameter(cmd, "P_BookingApiKey", DBType.String).Value = pushNotificationBodyModel.BookingApiKey;
                    DB.AddParameter(cmd, "P_RefUser", DBType.Int64).Value = this.UserId;
                    // The output parameter is declared so the procedure's signature is satisfied.
                    // Its value is not read afterwards.
                    DB.AddParameter(cmd, "P_Result", DBType.Int64, ParameterDirection.Output);
                    cmd.ExecuteNonQuery();
                    trans.Commit();
                    // The return inside try still runs the finally below, so the command is
                    // disposed after the commit.
                    return model;
                }
                catch (Exception ex)
                {
                    trans.Rollback();
                    DBManager.LogCommandError("UpdateNotification", ex, cmd, m_Log);
                    throw;
                }
                finally
                {
                    cmd?.Dispose();
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Get Profile.
        /// </summary>
        /// <param name="UserId"></param>
        /// <returns></returns>
        public async Task<UserProfileModel> GetProfile(string UserId)
        {
            // Two selects share one transaction: the profile is read first, and the notification
            // subscriptions only if a profile came back.
            return await Task.Run<UserProfileModel>(() =>
            {
                // There is no LogCommandError call in this method; a failure is only rolled back
                // and rethrown.
                ITDTransaction trans = DB.BeginTransaction(true);
                try
                {
                    UserProfileModel response = new UserProfileModel();
                    // ExecuteTDCommand receives the created command and a callback that binds the
                    // user id and maps the result. The callback assigns the captured response
                    // local, replacing the placeholder created just above.
                    DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_GetUserProfile_S", string.Empty, trans), (ITDCommand cmd) =>
                    {
                        DB.AddParameter(cmd, "P_UserId", DBType.String).Value = UserId;
                        response = DB.DbGetObject<UserProfileModel>(cmd);
                    });

                    // If DbGetObject yields null, the subscription query is skipped and the method
                    // returns null, so the second callback never dereferences a null response.
                    if (response != null)
                    {
                        DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_GetPuNotification_S", string.Empty, trans), (ITDCommand cmd) =>
                        {
                            DB.AddParameter(cmd, "P_UserId", DBType.String).Value = UserId;
                            // The subscriptions list is attached to the profile object returned by
                            // the first query.
                            response.PushNotificationSubscriptions = DB.DbGetList<PuNotificationsModel>(cmd);
                        });
                    }

                    // The commit happens only after both reads have succeeded.
                    trans.Commit();
                    return response;
                }
                catch (Exception)
                {
                    // Any failure from either query or the commit rolls back the whole read before
                    // rethrowing.
                    trans.Rollback();
                    throw;
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Create Message.
        /// </summary>
        /// <param name="messageBodyModel"></param>
        /// <returns></returns>
        public async Task<PushNotificationMessageModel> CreateMessage(PushNotificationMessageBodyModel messageBodyModel)
        {
            // The task's result type is inferred from the lambda's return of
            // PushNotificationMessageModel.
            return await Task.Run(() =>
            {
                if (messageBodyModel == null)
                {
                    throw new ArgumentNullException("messageBodyModel is Empty");
                }

                ITDCommand cmd = null;

                ITDTransaction trans = DB.BeginTransaction(false);
                try
                {
                    // Only Id is set on the returned model; the other message fields stay at their
                    // defaults.
                    PushNotificationMessageModel model = new PushNotificationMessageModel();
                    cmd = DB.CreateCommand("CustomerAPI_PushNotificationMessage_I", string.Empty, trans);
                    DB.AddParameter(cmd, "P_Id", DBType.Int64).Value = messageBodyModel.Id;
                    DB.AddParameter(cmd, "P_RefMessageGroup", DBType.Int64).Value = messageBodyModel.RefMessageGroup;
                    DB.AddParameter(cmd, "P_Content", DBType.String).Value = messageBodyModel.Content;
                    DB.AddParameter(cmd, "P_RefPushNotificationStatus", DBType.Int64).Value = messageBodyModel.RefPushNotificationStatus;
                    DB.AddParameter(cmd, "P_Title", DBType.String).Value = messageBodyModel.Title;
                    DB.AddParameter(cmd, "P_RefContact", DBType.Int64).Value = messageBodyModel.UserId;
                    DB.AddParameter(cmd, "P_PublishDateTime", DBType.DateTime).Value = messageBodyModel.PublishDateTime;
                    DB.AddParameter(cmd, "P_RefBooking", DBType.Int64).Value = messageBodyModel.BookingId;
                    DB.AddParameter(cmd, "P_PushNotification", DBType.Boolean).Value = messageBodyModel.PushNotification;
                    DB.AddParameter(cmd, "P_DeviceInformation", DBType.String).Value = messageBodyModel.DeviceInformation;
                    DB.AddParameter(cmd, "P_RefPushStatus", DBType.Int64).Value = messageBodyModel.RefPushStatus;
                    DB.AddParameter(cmd, "P_RefUser", DBType.Int64).Value = this.UserId;
                    DB.AddParameter(cmd, "P_BookingApiKey", DBType.String).Value = messageBodyModel.BookingApiKey;
                    // P_Result receives the new message id from the insert.
                    IDbDataParameter lcMessageID = DB.AddParameter(cmd, "P_Result", DBType.Int64, ParameterDirection.Output);
                    cmd.ExecuteNonQuery();
                    // The 64-bit output is narrowed with Convert.ToInt32, so an id above
                    // 2,147,483,647 throws OverflowException. That happens before the commit, so
                    // the insert is rolled back.
                    model.Id = Convert.ToInt32(lcMessageID.Value);
                    trans.Commit();
                    return model;
                }
                catch (Exception ex)
                {
                    trans.Rollback();
                    DBManager.LogCommandError("CreateMessage", ex, cmd, m_Log);
                    throw;
                }
                finally
                {
                    cmd?.Dispose();
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Update Message.
        /// </summary>
        /// <param name="messageBodyModel"></param>
        /// <returns></returns>
        public async Task<PushNotificationMessageModel> UpdateMessage(PushNotificationMessageBodyModel messageBodyModel)
        {
            // Same shape as CreateMessage, but it updates an existing message and returns its
            // state as read back from the procedure.
            return await Task.Run(() =>
            {
                if (messageBodyModel == null)
                {
                    throw new ArgumentNullException("messageBodyModel is Empty");
                }

                ITDCommand cmd = null;

                ITDTransaction trans = DB.BeginTransaction(false);
                try
                {
                    PushNotificationMessageModel model = new PushNotificationMessageModel();
                    // Only the id, the two status references and the acting user are inputs; the
                    // rest of the message body is not sent.
                    cmd = DB.CreateCommand("CustomerAPI_PushNotificationMessage_U", string.Empty, trans);
                    DB.AddParameter(cmd, "P_Id", DBType.Int64).Value = messageBodyModel.Id;
                    DB.AddParameter(cmd, "P_RefPushNotificationStatus", DBType.Int64).Value = messageBodyModel.RefPushNotificationStatus;
                    DB.AddParameter(cmd, "P_RefPushStatus", DBType.Int64).Value = messageBodyModel.RefPushStatus;
                    DB.AddParameter(cmd, "P_RefUser", DBType.Int64).Value = this.UserId;
                    // Five output parameters return the row after the update. The returned model
                    // is built from them, not from the request body.
                    IDbDataParameter lcMessageID = DB.AddParameter(cmd, "P_ResultMessageId", DBType.Int64, ParameterDirection.Output);
                    IDbDataParameter lsRefMessageGroup = DB.AddParameter(cmd, "P_ResultRefMessageGroup", DBType.Int64, ParameterDirection.Output);
                    IDbDataParameter lsResultContent = DB.AddParameter(cmd, "P_ResultContent", DBType.String, ParameterDirection.Output);
                    IDbDataParameter lsResultRefPNstatus = DB.AddParameter(cmd, "@P_ResultRefPNStatus", DBType.Int64, ParameterDirection.Output);
                    IDbDataParameter lsResultRefPushStatus = DB.AddParameter(cmd, "@P_ResultRefPushStatus", DBType.Int64, ParameterDirection.Output);
                    cmd.ExecuteNonQuery();
                    model.Id = Convert.ToInt32(lcMessageID.Value);
                    model.RefMessageGroup = Convert.ToInt32(lsRefMessageGroup.Value);
                    // Convert.ToString turns a DBNull content value into an empty string rather
                    // than null.
                    model.Content = Convert.ToString(lsResultContent.Value);
                    model.RefPushNotificationStatus = Convert.ToInt32(lsResultRefPNstatus.Value);
                    // Each numeric output is narrowed to Int32 before the commit. A DBNull or
                    // out-of-range value throws here, so the update is rolled back.
                    model.RefPushStatus = Convert.ToInt32(lsResultRefPushStatus.Value);
                    trans.Commit();
                    return model;
                }
                catch (Exception ex)
                {
                    trans.Rollback();
                    DBManager.LogCommandError("UpdateMessage", ex, cmd, m_Log);
                    throw;
                }
                finally
                {
                    cmd?.Dispose();
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Update TripFeedback.
        /// </summary>
        /// <param name="tripFeedbackBodyModel"></param>
        /// <returns></returns>
        public async Task<TripFeedbackModel> UpdateTripFeedback(TripFeedbackBodyModel tripFeedbackBodyModel)
        {
            // The returned TripFeedbackModel is created before the try and is not populated from
            // the database.
            return await Task.Run(() =>
            {
                if (tripFeedbackBodyModel == null)
                {
                    throw new ArgumentNullException("tripFeedbackBodyModel is Empty");
                }

                ITDCommand cmd = null;

                ITDTransaction trans = DB.BeginTransaction(false);
                // Creating the model outside the try leaves it unaffected by the rollback path,
                // which rethrows instead of returning it.
                TripFeedbackModel model = new TripFeedbackModel();
                try
                {
                    cmd = DB.CreateCommand("CustomerAPI_TripFeedback_IU", string.Empty, trans);
                    DB.AddParameter(cmd, "P_BookingId", DBType.Int64).Value = tripFeedbackBodyModel.BookingId;
                    DB.AddParameter(cmd, "P_Feedback", DBType.String).Value = tripFeedbackBodyModel.Feedback;
                    DB.AddParameter(cmd, "P_Rating", DBType.Int64).Value = tripFeedbackBodyModel.Rating;
                    DB.AddParameter(cmd, "P_RefUser", DBType.String).Value = this.UserId;
                    // The output parameter is bound for the procedure but its value is not read.
                    DB.AddParameter(cmd, "P_Result", DBType.Int64, ParameterDirection.Output);
                    cmd.ExecuteNonQuery();

                    trans.Commit();
                    // Only the absence of an exception tells the caller the feedback was saved;
                    // the model is returned as constructed.
                    return model;
                }
                catch (Exception ex)
                {
                    trans.Rollback();
                    DBManager.LogCommandError("UpdateTripFeedback", ex, cmd, m_Log);
                    throw;
                }
                finally
                {
                    cmd?.Dispose();
                }
            }).ConfigureAwait(false);
        }
        
        /// <summary>
        /// Get Passenger.
        /// </summary>
        /// <param name="passengerBodyModel"></param>
        /// <returns></returns>
        public async Task<List<PassengerModel>> GetPassenger(PassengerBodyModel passengerBodyModel)
        {
            // Passengers for a contact are looked up through the same ExecuteTDCommand callback
            // pattern as GetProfile, inside a read transaction.
            return await Task.Run<List<PassengerModel>>(() =>
            {
                ITDTransaction trans = DB.BeginTransaction(true);
                try
                {
                    List<PassengerModel> passengers = new List<PassengerModel>();
                    // The callback binds the contact id and booking API key from the body model,
                    // then replaces the empty list with the mapped rows.
                    DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_GetPassenger_S", string.Empty, trans), (ITDCommand cmd) =>
                    {
                        DB.AddParameter(cmd, "P_ContactId", DBType.Int64).Value = passengerBodyModel.UserId;
                        DB.AddParameter(cmd, "P_BookingApiKey", DBType.String).Value = passengerBodyModel.BookingApiKey;
                        // DbGetList supplies the list that is returned. The empty list created
                        // above is returned only if the callback does not assign one.
                        passengers = DB.DbGetList<PassengerModel>(cmd);
                    });

                    // The commit runs after the list has been materialized, so callers receive
                    // rows already read from the database.
                    trans.Commit();
                    return passengers;
                }
                catch (Exception)
                {
                    // As in GetProfile, failures here are rolled back and rethrown without a
                    // LogCommandError entry.
                    trans.Rollback();
                    throw;
                }
            }).ConfigureAwait(false);
        }
    }
}
