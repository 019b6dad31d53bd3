/*
 * Reads bookings through stored procedures and fills in each booking's related records, and saves
 * Apple Pay and PayPal gateway responses. Bookings can be loaded by client and status list, by a
 * list of booking ids, or by client and optional date. Each read makes one main query and then six
 * lookups per booking, all inside one transaction that runs on a worker thread through Task.Run.
 * Each save makes a single insert call and reads the new row id back through an output parameter.
 * Every method opens its own transaction, commits once all its calls succeed, and rolls back and
 * rethrows on any exception.
 */
using SLib;
using SLib.TDData.Core;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using JalneNia.CustomerBookingAPI.Models;
using JalneNia.DatabaseProvider;
using JalneNia.MessageClasses;

namespace JalneNia.CustomerBookingAPI.DataProvider
{
    public partial class WebAPIDataProvider : IJalneNiaAPIDataProvider, IJalneNiaAPIAuthRepository
    {
        /// <summary>
        /// Returns the client's bookings whose status is in BookingStatusIds, filtered by the api
        /// key inside the procedure, with the related data of each booking filled in. The database
        /// work runs inside Task.Run, so the caller's thread is not blocked on the synchronous
        /// database calls.
        /// </summary>
        public async Task<List<BookingModel>> BookingsByClient(long ClientId, int[] BookingStatusIds, string BookingApiKey)
        {
            return await Task.Run<List<BookingModel>>(() =>
            {
                // One transaction covers the main query and every per-booking lookup, so all the
                // reads are committed or rolled back together.
                ITDTransaction transaction = DB.BeginTransaction(true);
                try
                {
                    // Builds a list in which every id ends with '~', so [1, 4] becomes "1~4~" and
                    // an empty array becomes an empty string. The capacity of 126 is only a
                    // starting size, and the builder grows for longer lists. A null array throws
                    // inside the try, which rolls back the transaction.
                    System.Text.StringBuilder temp = new System.Text.StringBuilder(126);
                    foreach (var BookingStatus in BookingStatusIds)
                    {
                        temp.AppendFormat("{0}~", BookingStatus);
                    }
                    string BookingsStatusDelimitedList = temp.ToString();

                    // Starts as an empty list, but the lambda below replaces it with whatever
                    // DbGetList returns, which is why the null check further down is needed.
                    List<BookingModel> results = new List<BookingModel>();
                    DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_BookingsByClient_S", string.Empty, transaction),
                        cmd =>
                        {
                            DB.AddParameter(cmd, "P_ClientId", DBType.Int64).Value = ClientId;
                            DB.AddParameter(cmd, "P_BookingStatusIds", DBType.String).Value = BookingsStatusDelimitedList;
                            DB.AddParameter(cmd, "P_bookingApiKey", DBType.String).Value = BookingApiKey;
                            // The procedure is run with ExecuteNonQuery, and the booking list is
                            // then read from the same command.
                            cmd.ExecuteNonQuery();
                            results = DB.DbGetList<BookingModel>(cmd);
                        });

                    // If the main query yields null, no lookups run and the method returns null,
                    // not an empty list.
                    if (results != null)
                    {
                        // Each booking costs six more procedure calls on the same transaction. For
                        // example, three bookings take 1 + 6 × 3 = 19 calls in total.
                        foreach (var result in results)
                        {
                            // The client is looked up by the booking's own RefClient, not by the
                            // ClientId argument.
                            DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_Client_S", string.Empty, transaction),
                            cmd =>
                            {
                                DB.AddParameter(cmd, "P_Id", DBType.Int64).Value = result.RefClient;
                                result.Client = DB.DbGetObject<ClientModel>(cmd);
                            });

                            // The discount is read as a single object, while the four lookups
                            // below read lists.
                            DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_BookingDiscount_S", string.Empty, transaction),
                            cmd =>
                            {
                                DB.AddParameter(cmd, "P_BookingId", DBType.Int64).Value = result.Id;
                                result.Discount = DB.DbGetObject<DiscountModel>(cmd);
                            });

                            DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_BookingPoint_S", string.Empty, transaction),
                            cmd =>
                            {
                                DB.AddParameter(cmd, "P_BookingId", DBType.Int64).Value = result.Id;
                                result.BookingPointList = DB.DbGetList<BookingPointModel>(cmd);
                            });

                            // This lookup and the two after it name their key P_RefBooking, while
                            // the discount and point lookups use P_BookingId. Each name must match
                            // the parameter of its own procedure.
                            DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_BookingPassenger_S", string.Empty, transaction),
                            cmd =>
                            {
                                DB.AddParameter(cmd, "P_RefBooking", DBType.Int64).Value = result.Id;
                                result.BookingPassengerList = DB.DbGetList<BookingPassengerModel>(cmd);
                            });

                            DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_BookingRequest_S", string.Empty, transaction),
                            cmd =>
                            {
                                DB.AddParameter(cmd, "P_RefBooking", DBType.Int64).Value = result.Id;
                                result.BookingRequestList = DB.DbGetList<BookingRequestModel>(cmd);
                            });

                            DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_BookingSundry_S", string.Empty, transaction),
                            cmd =>
                            {
                                DB.AddParameter(cmd, "P_RefBooking", DBType.Int64).Value = result.Id;
                                result.BookingSundryList = DB.DbGetList<BookingSundryListModel>(cmd);
                            });
                        }
                    }

                    // The commit happens only after every booking has been filled in, so a failure
                    // in any lookup rolls back the whole read.
                    transaction.Commit();
                    return results;
                }
                catch (Exception)
                {
                    // The bare throw rethrows after the rollback and keeps the original stack
                    // trace for the caller of the awaited task.
                    transaction.Rollback();
                    throw;
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Loads bookings by id instead of by client and status. The per-booking lookups and the
        /// transaction handling are the same as in BookingsByClient.
        /// </summary>
        public async Task<List<BookingModel>> BookingsByBookingIds(int[] BookingIds, string BookingApiKey)
        {
            return await Task.Run<List<BookingModel>>(() =>
            {
                ITDTransaction transaction = DB.BeginTransaction(true);
                try
                {
                    // Same '~'-terminated format as the status list, so ids [12, 15] become
                    // "12~15~".
                    System.Text.StringBuilder temp = new System.Text.StringBuilder(126);
                    foreach (var BookingId in BookingIds)
                    {
                        temp.AppendFormat("{0}~", BookingId);
                    }
                    string BookingsIdDelimitedList = temp.ToString();

                    List<BookingModel> results = new List<BookingModel>();
                    DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_BookingsByBookingIds_S", string.Empty, transaction),
                        cmd =>
                        {
                            // Only the id list and the api key are passed, so no client filter
                            // limits which of the listed bookings come back.
                            DB.AddParameter(cmd, "P_BookingIds", DBType.String).Value = BookingsIdDelimitedList;
                            DB.AddParameter(cmd, "P_bookingApiKey", DBType.String).Value = BookingApiKey;
                            cmd.ExecuteNonQuery();
                            results = DB.DbGetList<BookingModel>(cmd);
                        });

                    // A null result skips the lookups and is returned as null.
                    if (results != null)
                    {
                        foreach (var result in results)
                        {
                            // The lookups below fill each returned booking in place, in the same
                            // order and with the same parameter names as in BookingsByClient.
                            DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_Client_S", string.Empty, transaction),
                            cmd =>
                            {
                                DB.AddParameter(cmd, "P_Id", DBType.Int64).Value = result.RefClient;
                                result.Client = DB.DbGetObject<ClientModel>(cmd);
                            });

                            DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_BookingDiscount_S", string.Empty, transaction),
                            cmd =>
                            {
                                DB.AddParameter(cmd, "P_BookingId", DBType.Int64).Value = result.Id;
                                result.Discount = DB.DbGetObject<DiscountModel>(cmd);
                            });

                            DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_BookingPoint_S", string.Empty, transaction),
                            cmd =>
                            {
                                DB.AddParameter(cmd, "P_BookingId", DBType.Int64).Value = result.Id;
                                result.BookingPointList = DB.DbGetList<BookingPointModel>(cmd);
                            });

                            DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_BookingPassenger_S", string.Empty, transaction),
                            cmd =>
                            {
                                DB.AddParameter(cmd, "P_RefBooking", DBType.Int64).Value = result.Id;
                                result.BookingPassengerList = DB.DbGetList<BookingPassengerModel>(cmd);
                            });

                            DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_BookingRequest_S", string.Empty, transaction),
                            cmd =>
                            {
                                DB.AddParameter(cmd, "P_RefBooking", DBType.Int64).Value = result.Id;
                                result.BookingRequestList = DB.DbGetList<BookingRequestModel>(cmd);
                            });

                            DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_BookingSundry_S", string.Empty, transaction),
                            cmd =>
                            {
                                DB.AddParameter(cmd, "P_RefBooking", DBType.Int64).Value = result.Id;
                                result.BookingSundryList = DB.DbGetList<BookingSundryListModel>(cmd);
                            });
                        }
                    }

                    // The commit comes after all per-booking lookups, so any failure above leaves
                    // nothing committed.
                    transaction.Commit();
                    return results;
                }
                catch (Exception)
                {
                    // The rollback comes before the rethrow, so the transaction is closed before
                    // the exception reaches the caller.
                    transaction.Rollback();
                    throw;
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Loads a client's bookings, optionally narrowed by date, and fills each booking with the
        /// same six lookups used by the other two read methods.
        /// </summary>
        public async Task<List<BookingModel>> GetBookingsByClientId(long ClientId, DateTime? BookingDate, string BookingApiKey)
        {
            return await Task.Run<List<BookingModel>>(() =>
            {
                ITDTransaction transaction = DB.BeginTransaction(true);
                try
                {
                    List<BookingModel> results = new List<BookingModel>();
                    DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_BookingsByClientId_S", string.Empty, transaction),
                        cmd =>
                        {
                            DB.AddParameter(cmd, "P_ClientId", DBType.Int64).Value = ClientId;
                            // The nullable date is assigned as it is, so when no date is given the
                            // parameter receives null rather than a default date.
                            DB.AddParameter(cmd, "P_BookingDate", DBType.DateTime).Value = BookingDate;
                            DB.AddParameter(cmd, "P_bookingApiKey", DBType.String).Value = BookingApiKey;
                            cmd.ExecuteNonQuery();
                            results = DB.DbGetList<BookingModel>(cmd);
                        });


                    // Guards against DbGetList returning null. In that case the method returns
                    // null.
                    if (results != null)
                    {
                        foreach (var result in results)
                        {
                            // Runs the same per-booking lookups as the other reads, so a change to
                            // one of them has to be repeated in all three methods.
                            DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_Client_S", string.Empty, transaction),
                            cmd =>
                            {
                                DB.AddParameter(cmd, "P_Id", DBType.Int64).Value = result.RefClient;
                                result.Client = DB.DbGetObject<ClientModel>(cmd);
                            });

                            DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_BookingDiscount_S", string.Empty, transaction),
                            cmd =>
                            {
                                DB.AddParameter(cmd, "P_BookingId", DBType.Int64).Value = result.Id;
                                result.Discount = DB.DbGetObject<DiscountModel>(cmd);
                            });

                            DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_BookingPoint_S", string.Empty, transaction),
                            cmd =>
                            {
                                DB.AddParameter(cmd, "P_BookingId", DBType.Int64).Value = result.Id;
                                result.BookingPointList = DB.DbGetList<BookingPointModel>(cmd);
                            });

                            DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_BookingPassenger_S", string.Empty, transaction),
                            cmd =>
                            {
                                DB.AddParameter(cmd, "P_RefBooking", DBType.Int64).Value = result.Id;
                                result.BookingPassengerList = DB.DbGetList<BookingPassengerModel>(cmd);
                            });

                            DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_BookingRequest_S", string.Empty, transaction),
                            cmd =>
                            {
                                DB.AddParameter(cmd, "P_RefBooking", DBType.Int64).Value = result.Id;
                                result.BookingRequestList = DB.DbGetList<BookingRequestModel>(cmd);
                            });

                            DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_BookingSundry_S", string.Empty, transaction),
                            cmd =>
                            {
                                DB.AddParameter(cmd, "P_RefBooking", DBType.Int64).Value = result.Id;
                                result.BookingSundryList = DB.DbGetList<BookingSundryListModel>(cmd);
                            });
                        }
                    }

                    // All reads commit together once every booking has been filled in.
                    transaction.Commit();
                    return results;
                }
                catch (Exception)
                {
                    // Any failure in the main query or a lookup rolls back everything and
                    // rethrows.
                    transaction.Rollback();
                    throw;
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Stores an Apple Pay gateway response and returns the same model with its Id replaced by
        /// the id of the new row.
        /// </summary>
        public async Task<ApplePayResponseModel> SaveApplePayResponse(ApplePayResponseModel applePayResponseModel)
        {
            return await Task.Run(() =>
            {
                // The null check runs inside Task.Run, so the ArgumentNullException reaches the
                // caller when the returned task is awaited, not when the method is called.
                if (applePayResponseModel == null)
                {
                    throw new ArgumentNullException("applePayResponseModel is Empty");
                }

                // Declared outside the try so the catch block can pass it to the error log and the
                // finally block can dispose it. It is still null if CreateCommand throws.
                ITDCommand command = null;
                ITDTransaction transaction = DB.BeginTransaction(false);

                try
                {
                    #region Command Texts
                    command = DB.CreateCommand("CustomerAPI_ApplePayResponse_I", "@P_Result", transaction);
                    DB.AddParameter(command, "P_Id", DBType.Int64).Value = applePayResponseModel.Id;
                    DB.AddParameter(command, "P_txnID", DBType.String).Value = applePayResponseModel.BankTransactionId;
                    // Convert.ToInt64 turns a null BookingId into 0, and throws on text that is
                    // not a number. That exception goes through the catch, which rolls back and
                    // logs.
                    DB.AddParameter(command, "P_TransactionObjectID", DBType.Int64).Value = Convert.ToInt64(applePayResponseModel.BookingId);
                    DB.AddParameter(command, "P_OrderId", DBType.String).Value = applePayResponseModel.OrderId;
                    DB.AddParameter(command, "P_ResponseCode", DBType.String).Value = applePayResponseModel.GatewayResponseCode;
                    DB.AddParameter(command, "P_ResponseText", DBType.String).Value = applePayResponseModel.GatewayResponseMessage;
                    DB.AddParameter(command, "P_StatusCode", DBType.String).Value = applePayResponseModel.StatusCode;
                    DB.AddParameter(command, "P_StatusDescription", DBType.String).Value = applePayResponseModel.StatusDescription;
                    DB.AddParameter(command, "P_Successful", DBType.Boolean).Value = applePayResponseModel.Successful;
                    DB.AddParameter(command, "P_MerchantCode", DBType.String).Value = applePayResponseModel.MerchantCode;
                    DB.AddParameter(command, "P_Ip", DBType.String).Value = applePayResponseModel.Ip;
                    // Convert.ToDateTime turns a null CreatedAt into DateTime.MinValue, and throws
                    // on text it cannot parse.
                    DB.AddParameter(command, "P_TransactionDate", DBType.DateTime).Value = Convert.ToDateTime(applePayResponseModel.CreatedAt);
                    DB.AddParameter(command, "P_ErrorCode", DBType.String).Value = applePayResponseModel.ErrorCode;
                    // A null amount is saved as 0.00, and any other value goes through
                    // Convert.ToDecimal. For example, null becomes 0.00m and "12.50" becomes
                    // 12.50m.
                    DB.AddParameter(command, "P_TransactionAmount", DBType.Decimal).Value = (applePayResponseModel.Amount == null ? 0.00m : Convert.ToDecimal(applePayResponseModel.Amount));
                    // This value and the next are fixed at 3 for every Apple Pay save, whatever
                    // the model contains.
                    DB.AddParameter(command, "P_RefCreditCardTransactionObject", DBType.Int64).Value = 3L;
                    DB.AddParameter(command, "P_RefCreditCardTransactionType", DBType.Int64).Value = 3L;
                    // The payment type comes from the PaymentType enum, which separates these rows
                    // from those saved by SavePayPalResponse.
                    DB.AddParameter(command, "P_RefPaymentType", DBType.Int64).Value = (long)PaymentType.ApplePay;
                    // UserId is read from the provider instance, not from the model, so the row is
                    // tied to the current user of this provider.
                    DB.AddParameter(command, "P_RefUser", DBType.Int64).Value = UserId;
                    #endregion Command Texts

                    // The output parameter is added after all the inputs. The procedure writes the
                    // new row id into it.
                    IDbDataParameter idResult = DB.AddParameter(command, "P_Result", DBType.Int64, ParameterDirection.Output);

                    command.ExecuteNonQuery();

                    // The id is read only after ExecuteNonQuery has run. It overwrites any Id the
                    // caller supplied, so the returned model carries the database id.
                    applePayResponseModel.Id = Convert.ToInt64(idResult.Value);

                    // The commit comes after the id is read, so a failed conversion still rolls
                    // back the insert.
                    transaction.Commit();
                    return applePayResponseModel;
                }
                catch (Exception ex)
                {
                    transaction.Rollback();
                    // Logs the failure together with the command, which may be null if creating it
                    // failed, and then rethrows the original exception.
                    DBManager.LogCommandError("SaveApplePayResponse", ex, command, m_Log);
                    throw;
                }
                finally
                {
                    // The command is disposed on both the success path and the failure path. It is
                    // skipped when the command was never created.
                    if (command != null)
                    {
                        command.Dispose();
                    }
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Stores a PayPal response the same way SaveApplePayResponse stores an Apple Pay one. The
        /// difference is that it saves payer name and email, and has no merchant, IP or error code
        /// fields.
        /// </summary>
        public async Task<PayPalResponseModel> SavePayPalResponse(PayPalResponseModel payPalResponseModel)
        {
            return await Task.Run(() =>
            {
                if (payPalResponseModel == null)
                {
                    // Raised inside the task, so it surfaces on await like every other failure of
                    // this method.
                    throw new ArgumentNullException("payPalResponseModel is Empty");
                }

                // Kept outside the try so the logging and disposal below can still reach it, or
                // see null if creation failed.
                ITDCommand command = null;
                ITDTransaction transaction = DB.BeginTransaction(false);

                try
                {
                    #region Command Texts
                    command = DB.CreateCommand("CustomerAPI_PayPalResponse_I", "@P_Result", transaction);
                    DB.AddParameter(command, "P_Id", DBType.Int64).Value = payPalResponseModel.Id;
                    DB.AddParameter(command, "P_txnID", DBType.String).Value = payPalResponseModel.TransactionId;
                    // A null BookingId becomes 0, and text that is not a number throws and
                    // triggers the rollback.
                    DB.AddParameter(command, "P_TransactionObjectID", DBType.Int64).Value = Convert.ToInt64(payPalResponseModel.BookingId);
                    DB.AddParameter(command, "P_OrderId", DBType.String).Value = payPalResponseModel.OrderId;
                    DB.AddParameter(command, "P_PayerName", DBType.String).Value = payPalResponseModel.PayerName;
                    DB.AddParameter(command, "P_PayerEmail", DBType.String).Value = payPalResponseModel.PayerEmail;
                    // A null TransactionAmount is stored as 0.00m, and any other value is
                    // converted with Convert.ToDecimal.
                    DB.AddParameter(command, "P_TransactionAmount", DBType.Decimal).Value = (payPalResponseModel.TransactionAmount == null ? 0.00m : Convert.ToDecimal(payPalResponseModel.TransactionAmount));
                    // A null TransactionDate converts to DateTime.MinValue rather than to a null
                    // parameter.
                    DB.AddParameter(command, "P_TransactionDate", DBType.DateTime).Value = Convert.ToDateTime(payPalResponseModel.TransactionDate);
                    DB.AddParameter(command, "P_Successful", DBType.Boolean).Value = payPalResponseModel.IsPaymentSuccessful;
                    DB.AddParameter(command, "P_StatusCode", DBType.String).Value = payPalResponseModel.StatusCode;
                    DB.AddParameter(command, "P_StatusDescription", DBType.String).Value = payPalResponseModel.StatusDescription;
                    DB.AddParameter(command, "P_ResponseCode", DBType.String).Value = payPalResponseModel.PayPalResponseCode;
                    DB.AddParameter(command, "P_ResponseText", DBType.String).Value = payPalResponseModel.PayPalResponseMessage;
                    // These two values are fixed at 3 here as well, the same as in the Apple Pay
                    // save.
                    DB.AddParameter(command, "P_RefCreditCardTransactionObject", DBType.Int64).Value = 3L;
                    DB.AddParameter(command, "P_RefCreditCardTransactionType", DBType.Int64).Value = 3L;
                    // The enum cast sets the PayPal payment type for this row.
                    DB.AddParameter(command, "P_RefPaymentType", DBType.Int64).Value = (long)PaymentType.PayPal;
                    DB.AddParameter(command, "P_RefUser", DBType.Int64).Value = UserId;
                    #endregion Command Texts

                    // Receives the id of the inserted row once the procedure has run.
                    IDbDataParameter idResult = DB.AddParameter(command, "P_Result", DBType.Int64, ParameterDirection.Output);

                    command.ExecuteNonQuery();

                    // Replaces the caller's Id with the database id before the commit.
                    payPalResponseModel.Id = Convert.ToInt64(idResult.Value);

                    transaction.Commit();
                    return payPalResponseModel;
                }
                catch (Exception ex)
                {
                    // Rolls back the insert, then logs the command and the exception under this
                    // method's name before rethrowing.
                    transaction.Rollback();
                    DBManager.LogCommandError("SavePayPalResponse", ex, command, m_Log);
                    throw;
                }
                finally
                {
                    // Disposal runs whether the insert succeeded or failed.
                    if (command != null)
                    {
                        command.Dispose();
                    }
                }
            }).ConfigureAwait(false);
        }
    }
}
