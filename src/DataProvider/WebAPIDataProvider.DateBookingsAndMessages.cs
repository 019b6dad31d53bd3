/*
 * Reads push-notification messages, bookings, trip feedback and notification lists, and writes a
 * credit-card record, all through named stored procedures on DB. Every method wraps synchronous
 * database work in Task.Run, opens a transaction, runs its commands against that transaction, then
 * commits; any exception rolls the transaction back and is rethrown unchanged. The three booking
 * lookups share one pattern: a first procedure returns the booking rows, then six more procedures
 * run for each booking to fill its client, discount, points, passengers, requests and sundries.
 * The read methods pass true to BeginTransaction, while UpdateCard passes false, reads an output
 * parameter, logs a failed command and disposes it.
 */
using SLib.Logger;
using SLib.TDData.Core;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using JalneNia.CustomerBookingAPI.Models;

namespace JalneNia.CustomerBookingAPI.DataProvider
{
    public partial class WebAPIDataProvider : IJalneNiaAPIDataProvider, IJalneNiaAPIAuthRepository
    {
        #region Message

        /// <summary>
        /// GetMessage
        /// </summary>
        /// <param name="messageBodyModel"></param>
        /// <returns></returns>
        public async Task<List<MessageListModel>> GetMessage(PushNotificationMessageBodyModel messageBodyModel)
        {
            // Task.Run moves the blocking database calls onto a thread-pool thread, so the caller
            // is not blocked. ConfigureAwait(false) resumes without capturing the caller's
            // context, and an exception thrown inside surfaces at the caller's await.
            return await Task.Run(() =>
            {
                // The transaction is opened before the try block, so if BeginTransaction itself
                // throws there is nothing to roll back and the exception leaves directly.
                ITDTransaction tran = DB.BeginTransaction(true);
                try
                {
                    List<MessageListModel> result = new List<MessageListModel>();

                    // All three filter values go to the procedure as given, with no null or range
                    // checks here. FromDate is typed as Date, unlike the DateTime parameters used
                    // by the booking methods.
                    DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_PushNotificationMessage_S", string.Empty, tran), (ITDCommand cmd) =>
                    {
                        DB.AddParameter(cmd, "P_FromDate", DBType.Date).Value = messageBodyModel.FromDate;
                        DB.AddParameter(cmd, "P_UserId", DBType.Int64).Value = messageBodyModel.UserId;
                        DB.AddParameter(cmd, "P_BookingApiKey", DBType.String).Value = messageBodyModel.BookingApiKey;
                        cmd.ExecuteNonQuery();
                        // This replaces the empty list made above, so the method returns whatever
                        // DbGetList yields for this command.
                        result = DB.DbGetList<MessageListModel>(cmd);
                    });

                    // Committing only after the list is read keeps the read inside one
                    // transaction. Reaching this line means no command threw.
                    tran.Commit();
                    return result;
                }
                catch (Exception)
                {
                    // Rollback runs before the bare throw, and the bare throw keeps the original
                    // stack trace for the caller.
                    tran.Rollback();
                    throw;
                }
            }).ConfigureAwait(false);
        }
        #endregion // Message

        /// <summary>
        /// BookingByDate
        /// </summary>
        /// <param name="fromDate"></param>
        /// <param name="toDate"></param>
        /// <returns></returns>
        public async Task<List<BookingModel>> BookingByDate(DateTime fromDate, DateTime toDate, long? ContactId, string bookingApiKey)
        {
            // Returns bookings in a date range for one contact and API key, each booking filled
            // with its related records by the loop below. The whole read, header rows and child
            // rows, runs in one transaction.
            return await Task.Run(() =>
            {
                // The same transaction object is handed to every command below, so the seven or
                // more procedure calls share it and commit or roll back together.
                ITDTransaction tran = DB.BeginTransaction(true);
                try
                {
                    // Starts as an empty list, but it is overwritten by DbGetList inside the
                    // command, so what is returned depends entirely on that call.
                    List<BookingModel> results = new List<BookingModel>();

                    DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_BookingByDate_S", string.Empty, tran), (ITDCommand cmd) =>
                    {
                        // .Date drops the time part: a value of 14:30 on some day is sent as 00:00
                        // of that day, so the range is passed as whole days.
                        DB.AddParameter(cmd, "P_FromDate", DBType.DateTime).Value = fromDate.Date;
                        DB.AddParameter(cmd, "P_ToDate", DBType.DateTime).Value = toDate.Date;
                        // ContactId is nullable; a null is assigned straight to the parameter
                        // value and the procedure decides what a missing contact means.
                        DB.AddParameter(cmd, "P_ContactId", DBType.Int64).Value = ContactId;
                        DB.AddParameter(cmd, "P_BookingApiKey", DBType.String).Value = bookingApiKey;
                        cmd.ExecuteNonQuery();
                        results = DB.DbGetList<BookingModel>(cmd);
                    });

                    // If DbGetList gave null, the enrichment loop is skipped and null is committed
                    // and returned rather than an empty list.
                    if (results != null)
                    {
                        // Per booking the loop runs six further procedures, so N bookings cost 1 +
                        // 6N calls; for example, 10 bookings mean 61 procedure calls in one
                        // transaction.
                        foreach (var result in results)
                        {
                            // The client is looked up by the booking's RefClient, not its Id, and
                            // is stored as a single object rather than a list.
                            DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_Client_S", string.Empty, tran), (ITDCommand cmd) =>
                            {
                                DB.AddParameter(cmd, "P_Id", DBType.Int64).Value = result.RefClient;
                                result.Client = DB.DbGetObject<ClientModel>(cmd);
                            });

                            // Discount is read as a single object keyed by the booking Id, so it
                            // holds at most one discount per booking.
                            DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_BookingDiscount_S", string.Empty, tran), (ITDCommand cmd) =>
                            {
                                DB.AddParameter(cmd, "P_BookingId", DBType.Int64).Value = result.Id;
                                result.Discount = DB.DbGetObject<DiscountModel>(cmd);
                            });

                            // The booking-point, passenger, request and sundry reads below all key
                            // on result.Id. Points use the P_BookingId parameter name, while the
                            // last three use P_RefBooking.
                            DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_BookingPoint_S", string.Empty, tran), (ITDCommand cmd) =>
                            {
                                DB.AddParameter(cmd, "P_BookingId", DBType.Int64).Value = result.Id;
                                result.BookingPointList = DB.DbGetList<BookingPointModel>(cmd);
                            });

                            // Each lambda captures the current loop variable, and since C# 5 every
                            // foreach iteration has its own variable, so each lambda writes into
                            // its own booking.
                            DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_BookingPassenger_S", string.Empty, tran), (ITDCommand cmd) =>
                            {
                                DB.AddParameter(cmd, "P_RefBooking", DBType.Int64).Value = result.Id;
                                result.BookingPassengerList = DB.DbGetList<BookingPassengerModel>(cmd);
                            });

                            DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_BookingRequest_S", string.Empty, tran), (ITDCommand cmd) =>
                            {
                                DB.AddParameter(cmd, "P_RefBooking", DBType.Int64).Value = result.Id;
                                result.BookingRequestList = DB.DbGetList<BookingRequestModel>(cmd);
                            });

                            DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_BookingSundry_S", string.Empty, tran), (ITDCommand cmd) =>
                            {
                                DB.AddParameter(cmd, "P_RefBooking", DBType.Int64).Value = result.Id;
                                result.BookingSundryList = DB.DbGetList<BookingSundryListModel>(cmd);
                            });
                        }
                    }

                    // Commit happens only after every booking has been enriched; a failure on any
                    // child read rolls back the whole call and returns nothing.
                    tran.Commit();
                    return results;
                }
                catch (Exception)
                {
                    // Any failure, in the main query or in any child read, lands here, so partial
                    // enrichment is never returned.
                    tran.Rollback();
                    throw;
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// GetFuturePastBookings
        /// </summary>
        /// <param name="BookingDates"></param>
        /// <param name="ContactId"></param>
        /// <param name="NoOfBookings"></param>
        /// <param name="Page"></param>
        /// <returns></returns>
        public async Task<List<BookingModel>> GetFuturePastBooking(string BookingDates, long? ContactId, int NoOfBookings, int Page, string BookingApiKey)
        {
            // Returns a page of bookings chosen by the BookingDates string, contact, page size and
            // page number, then enriches them exactly as BookingByDate does. How the string is
            // read and how paging is applied are left to the stored procedure.
            return await Task.Run(() =>
            {
                ITDTransaction tran = DB.BeginTransaction(true);
                try
                {
                    List<BookingModel> results = new List<BookingModel>();

                    // All five filter values go through unchanged; the string BookingDates is not
                    // parsed or checked here.
                    DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_GetFuturePastBookings_S", string.Empty, tran), (ITDCommand cmd) =>
                    {
                        DB.AddParameter(cmd, "P_BookingDates", DBType.String).Value = BookingDates;
                        DB.AddParameter(cmd, "P_ContactId", DBType.Int64).Value = ContactId;
                        // NoOfBookings and Page are plain ints forwarded as given, so zero or
                        // negative values reach the procedure untouched.
                        DB.AddParameter(cmd, "P_NoOfBookings", DBType.Int32).Value = NoOfBookings;
                        DB.AddParameter(cmd, "P_Page", DBType.Int32).Value = Page;
                        DB.AddParameter(cmd, "P_bookingApiKey", DBType.String).Value = BookingApiKey;
                        cmd.ExecuteNonQuery();
                        results = DB.DbGetList<BookingModel>(cmd);
                    });

                    // As in BookingByDate, a null list from DbGetList skips enrichment and is
                    // returned as null.
                    if (results != null)
                    {
                        // The six child reads per booking match BookingByDate in procedure,
                        // parameter and target property, so a change to one of them likely belongs
                        // in all three booking methods.
                        foreach (var result in results)
                        {
                            DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_Client_S", string.Empty, tran), (ITDCommand cmd) =>
                            {
                                DB.AddParameter(cmd, "P_Id", DBType.Int64).Value = result.RefClient;
                                result.Client = DB.DbGetObject<ClientModel>(cmd);
                            });

                            DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_BookingDiscount_S", string.Empty, tran), (ITDCommand cmd) =>
                            {
                                DB.AddParameter(cmd, "P_BookingId", DBType.Int64).Value = result.Id;
                                result.Discount = DB.DbGetObject<DiscountModel>(cmd);
                            });

                            DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_BookingPoint_S", string.Empty, tran), (ITDCommand cmd) =>
                            {
                                DB.AddParameter(cmd, "P_BookingId", DBType.Int64).Value = result.Id;
                                result.BookingPointList = DB.DbGetList<BookingPointModel>(cmd);
                            });

                            DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_BookingPassenger_S", string.Empty, tran), (ITDCommand cmd) =>
                            {
                                DB.AddParameter(cmd, "P_RefBooking", DBType.Int64).Value = result.Id;
                                result.BookingPassengerList = DB.DbGetList<BookingPassengerModel>(cmd);
                            });

                            DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_BookingRequest_S", string.Empty, tran), (ITDCommand cmd) =>
                            {
                                DB.AddParameter(cmd, "P_RefBooking", DBType.Int64).Value = result.Id;
                                result.BookingRequestList = DB.DbGetList<BookingRequestModel>(cmd);
                            });

                            DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_BookingSundry_S", string.Empty, tran), (ITDCommand cmd) =>
                            {
                                DB.AddParameter(cmd, "P_RefBooking", DBType.Int64).Value = result.Id;
                                result.BookingSundryList = DB.DbGetList<BookingSundryListModel>(cmd);
                            });
                        }
                    }

                    // One commit covers the page query and every child read for the page.
                    tran.Commit();
                    return results;
                }
                catch (Exception)
                {
                    tran.Rollback();
                    throw;
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// GetAirlineBookings
        /// </summary>
        /// <param name="Date"></param>
        /// <param name="AddressType"></param>
        /// <param name="FlightNumber"></param>
        /// <param name="Surname"></param>
        /// <param name="CrewId"></param>
        /// <returns></returns>
        public async Task<List<BookingModel>> GetAirlineBookings(DateTime Date, string AddressType, string FlightNumber, string Surname, string CrewId, string bookingApiKey)
        {
            // Looks up bookings for one day, filtered by address type, flight number, surname and
            // crew id, then enriches each result with the same six child reads.
            return await Task.Run(() =>
            {
                ITDTransaction tran = DB.BeginTransaction(true);
                try
                {
                    List<BookingModel> results = new List<BookingModel>();

                    // The four text filters and the API key are passed as given, so null or empty
                    // strings reach the procedure unchanged.
                    DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_AirlineBookings_S", string.Empty, tran), (ITDCommand cmd) =>
                    {
                        // Only the calendar day of Date is sent; the time part is discarded by
                        // .Date.
                        DB.AddParameter(cmd, "P_Date", DBType.DateTime).Value = Date.Date;
                        DB.AddParameter(cmd, "P_AddressType", DBType.String).Value = AddressType;
                        DB.AddParameter(cmd, "P_FlightNumber", DBType.String).Value = FlightNumber;
                        DB.AddParameter(cmd, "P_Surname", DBType.String).Value = Surname;
                        DB.AddParameter(cmd, "P_CrewId", DBType.String).Value = CrewId;
                        DB.AddParameter(cmd, "P_BookingApiKey", DBType.String).Value = bookingApiKey;

                        cmd.ExecuteNonQuery();
                        results = DB.DbGetList<BookingModel>(cmd);
                    });

                    // A null result skips the loop and is returned as null.
                    if (results != null)
                    {
                        // Each booking gets the same client, discount, point, passenger, request
                        // and sundry lookups, all inside the transaction opened above.
                        foreach (var result in results)
                        {
                            DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_Client_S", string.Empty, tran), (ITDCommand cmd) =>
                            {
                                DB.AddParameter(cmd, "P_Id", DBType.Int64).Value = result.RefClient;
                                result.Client = DB.DbGetObject<ClientModel>(cmd);
                            });

                            DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_BookingDiscount_S", string.Empty, tran), (ITDCommand cmd) =>
                            {
                                DB.AddParameter(cmd, "P_BookingId", DBType.Int64).Value = result.Id;
                                result.Discount = DB.DbGetObject<DiscountModel>(cmd);
                            });

                            DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_BookingPoint_S", string.Empty, tran), (ITDCommand cmd) =>
                            {
                                DB.AddParameter(cmd, "P_BookingId", DBType.Int64).Value = result.Id;
                                result.BookingPointList = DB.DbGetList<BookingPointModel>(cmd);
                            });

                            DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_BookingPassenger_S", string.Empty, tran), (ITDCommand cmd) =>
                            {
                                DB.AddParameter(cmd, "P_RefBooking", DBType.Int64).Value = result.Id;
                                result.BookingPassengerList = DB.DbGetList<BookingPassengerModel>(cmd);
                            });

                            DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_BookingRequest_S", string.Empty, tran), (ITDCommand cmd) =>
                            {
                                DB.AddParameter(cmd, "P_RefBooking", DBType.Int64).Value = result.Id;
                                result.BookingRequestList = DB.DbGetList<BookingRequestModel>(cmd);
                            });

                            DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_BookingSundry_S", string.Empty, tran), (ITDCommand cmd) =>
                            {
                                DB.AddParameter(cmd, "P_RefBooking", DBType.Int64).Value = result.Id;
                                result.BookingSundryList = DB.DbGetList<BookingSundryListModel>(cmd);
                            });
                        }
                    }

                    // The commit is reached only when the airline query and every child read
                    // succeeded.
                    tran.Commit();
                    return results;
                }
                catch (Exception)
                {
                    tran.Rollback();
                    throw;
                }
            }).ConfigureAwait(false);
        }

        #region TripFeedback

        /// <summary>
        /// GetTripFeedback
        /// </summary>
        /// <param name="bookingId"></param>
        /// <returns></returns>
        public async Task<TripFeedbackModel> GetTripFeedback(long bookingId)
        {
            // Reads the feedback for one booking through a single procedure; the work still runs
            // in a transaction that is committed or rolled back like the list methods.
            return await Task.Run(() =>
            {
                ITDTransaction tran = DB.BeginTransaction(true);
                try
                {
                    // This placeholder is replaced by DbGetObject's result, so what comes back
                    // when no feedback row exists is decided by DbGetObject.
                    TripFeedbackModel result = new TripFeedbackModel();

                    DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_TripFeedback_S", string.Empty, tran), (ITDCommand cmd) =>
                    {
                        DB.AddParameter(cmd, "P_BookingId", DBType.Int64).Value = bookingId;
                        // Unlike the list methods, no ExecuteNonQuery is run before reading;
                        // DbGetObject is the only call that touches the command.
                        result = DB.DbGetObject<TripFeedbackModel>(cmd);
                    });

                    // Commit follows the single read; any exception skips it and goes to the
                    // rollback.
                    tran.Commit();
                    return result;
                }
                catch (Exception)
                {
                    tran.Rollback();
                    throw;
                }
            }).ConfigureAwait(false);
        }
        #endregion // TripFeedback

        /// <summary>
        /// GetAllNotificationMessage
        /// </summary>
        /// <param name="fromDate"></param>
        /// <returns></returns>
        public async Task<List<PushNotificationMessageModel>> GetAllNotificationMessage(DateTime fromDate)
        {
            // Returns notification messages from fromDate onward, with no user or API-key filter,
            // so it covers all users.
            return await Task.Run(() =>
            {
                ITDTransaction tran = DB.BeginTransaction(true);
                try
                {
                    List<PushNotificationMessageModel> result = new List<PushNotificationMessageModel>();
                    DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_GetAllNotificationMessage_S", string.Empty, tran), (ITDCommand cmd) =>
                    {
                        // The full DateTime, including its time part, is sent here, unlike the
                        // booking methods, which strip it with .Date.
                        DB.AddParameter(cmd, "P_FromDate", DBType.DateTime).Value = fromDate;
                        cmd.ExecuteNonQuery();
                        result = DB.DbGetList<PushNotificationMessageModel>(cmd);
                    });

                    // As elsewhere, a null list from DbGetList is returned unchanged after the
                    // commit.
                    tran.Commit();
                    return result;
                }
                catch (Exception)
                {
                    tran.Rollback();
                    throw;
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// UpdateCard
        /// </summary>
        /// <param name="updateCardModel"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        public async Task<GetCardsModel> UpdateCard(UpdateCardBodyModel updateCardModel)
        {
            // Inserts or updates one stored card through CustomerAPI_CreditCard_IU and returns a
            // model holding only the resulting card id.
            return await Task.Run(() =>
            {
                // The null check runs before any transaction is opened, so a null body throws
                // without touching the database.
                if (updateCardModel == null)
                {
                    throw new ArgumentNullException("updateCard is Empty");
                }
                // cmd is declared outside the try so both the catch, for logging, and the finally,
                // for disposal, can reach it. It stays null if CreateCommand throws.
                ITDCommand cmd = null;
                // This write method passes false to BeginTransaction, whereas every read in this
                // class passes true.
                ITDTransaction tran = DB.BeginTransaction(false);
                try
                {
                    GetCardsModel card = new GetCardsModel();
                    cmd = DB.CreateCommand("CustomerAPI_CreditCard_IU", string.Empty, tran);

                    DB.AddParameter(cmd, "P_Id", DBType.Int64).Value = updateCardModel.CardId;
                    DB.AddParameter(cmd, "P_ContactId", DBType.Int64).Value = updateCardModel.UserId;
                    DB.AddParameter(cmd, "P_PassengerId", DBType.Int64).Value = updateCardModel.PassengerId;
                    DB.AddParameter(cmd, "P_PAN", DBType.String).Value = updateCardModel.PAN;
                    DB.AddParameter(cmd, "P_ExpiryMonth", DBType.String).Value = updateCardModel.ExpiryMonth;
                    DB.AddParameter(cmd, "P_ExpiryYear", DBType.String).Value = updateCardModel.ExpiryYear;
                    DB.AddParameter(cmd, "P_UniqueId", DBType.String).Value = updateCardModel.UniqueId;
                    DB.AddParameter(cmd, "P_Action", DBType.String).Value = updateCardModel.Action;
                    DB.AddParameter(cmd, "P_BookingApiKey", DBType.String).Value = updateCardModel.BookingApiKey;
                    // P_RefUser takes this class's own UserId, while the body's UserId goes to
                    // P_ContactId, so the two ids can differ.
                    DB.AddParameter(cmd, "P_RefUser", DBType.Int64).Value = UserId;
                    // The currency code is upper-cased before sending, for example "gbp" becomes
                    // "GBP". A null code stays null through the ?. operator.
                    DB.AddParameter(cmd, "P_ISOCurrencyCode", DBType.String).Value = updateCardModel.ISOCurrencyCode?.ToUpper();

                    // The procedure writes its result id into this output parameter, which is read
                    // back after execution.
                    var paramResult = DB.AddParameter(cmd, "P_Result", DBType.Int64, ParameterDirection.Output);

                    cmd.ExecuteNonQuery();
                    // Convert.ToInt64 turns a null value into 0, so a missing output yields CardId
                    // 0. No other field of the returned model is set.
                    card.CardId = Convert.ToInt64(paramResult.Value);
                    tran.Commit();
                    return card;

                }
                catch (Exception ex)
                {
                    // The rollback happens before logging, so the log call cannot leave the
                    // transaction open.
                    tran.Rollback();
                    // The failing command is logged with its parameters for diagnosis; cmd may be
                    // null here if CreateCommand itself threw.
                    DBManager.LogCommandError("UpdateCard", ex, cmd, m_Log);
                    throw;
                }
                finally
                {
                    // Disposal runs on success and on failure, after the commit or rollback. The
                    // null-conditional call covers the case where the command was never created.
                    cmd?.Dispose();
                }
            }).ConfigureAwait(false);
        }

    }
}
