/*
 * Implements the data provider's passenger, passenger-address, client-booking and booking-status
 * operations as stored-procedure calls through the DB helper. Each public method runs its database
 * work inside Task.Run and wraps it in a transaction from DB.BeginTransaction, rolling back and
 * rethrowing when a step throws. The save methods copy the id returned through an output parameter
 * back onto the model they were given. ClientBookingByDate loads the matching bookings first and
 * then fills each one with its client, discount, points, passengers, requests and sundries inside
 * the same transaction. Two string helpers build and subtract tilde-delimited id lists.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using SLib.Logger;
using SLib.TDData.Core;
using JalneNia.CommonClasses;
using JalneNia.CustomerBookingAPI.Models;
using JalneNia.CustomerBookingAPI.Models.BodyModels;
using JalneNia.MessageClasses;

namespace JalneNia.CustomerBookingAPI.DataProvider
{
    public partial class WebAPIDataProvider : IJalneNiaAPIDataProvider, IJalneNiaAPIAuthRepository
    {

        // Passenger

        #region Save Client Passenger
        public async Task SaveClientPassenger(SaveClientPassengerBodyModel passenger)
        {
            // The blocking database work runs on a pool thread, and ConfigureAwait(false) lets the
            // continuation resume without the caller's context.
            await Task.Run(() =>
            {
                // doNotCommit: true is passed here, while UpdateBookingStatus passes false, and
                // this method calls Commit itself once the command has run.
                var tdTran = DB.BeginTransaction(doNotCommit: true);

                try
                {
                    // The lambda replaces the command it is handed with one created with the
                    // @Result name, and every parameter and the execution go to that replacement.
                    DB.ExecuteTDCommand(DB.CreateCommand("BookingAPI_Passenger_IU", string.Empty, tdTran), cmd =>
                    {
                        // Setup command
                        cmd = DB.CreateCommand("BookingAPI_Passenger_IU", "@Result", tdTran);


                        DB.AddParameter(cmd, "P_Id", DBType.Decimal).Value = passenger.Id;
                        DB.AddParameter(cmd, "@P_RefClient", DBType.Decimal).Value = passenger.RefClient;
                        DB.AddParameter(cmd, "@P_RefVehicleType", DBType.Decimal).Value = passenger.RefVehicleType;
                        DB.AddParameter(cmd, "@P_RefChauffeur", DBType.Decimal).Value = passenger.RefChauffer;
                        DB.AddParameter(cmd, "@P_RefContactTitle", DBType.Decimal).Value = passenger.RefContactTitle;
                        DB.AddParameter(cmd, "@P_Code", DBType.String).Value = passenger.Code;
                        DB.AddParameter(cmd, "@P_StartDate", DBType.DateTime).Value = passenger.StartDate;
                        DB.AddParameter(cmd, "@P_IsActive", DBType.Boolean).Value = passenger.IsActive;
                        DB.AddParameter(cmd, "@P_FirstName", DBType.String).Value = passenger.FirstName;
                        DB.AddParameter(cmd, "@P_LastName", DBType.String).Value = passenger.LastName;
                        DB.AddParameter(cmd, "@P_IsPermanent", DBType.Boolean).Value = passenger.IsPermanent;
                        DB.AddParameter(cmd, "@P_PhoneNo", DBType.String).Value = passenger.PhoneNo;
                        DB.AddParameter(cmd, "@P_Email", DBType.String).Value = passenger.Email;
                        // The acting user comes from the provider's UserId and not from the
                        // request body.
                        DB.AddParameter(cmd, "@P_RefUser", DBType.Decimal).Value = UserId;
                        // The procedure returns an id through this output parameter, and after
                        // execution that id is copied onto passenger.Id so the caller sees it on
                        // the same object.
                        var result = DB.AddParameter(cmd, "@P_Result", DBType.Decimal, ParameterDirection.Output);
                        cmd.ExecuteNonQuery();

                        // Convert.ToInt64 throws on a DBNull output value; a decimal output such
                        // as 42 becomes the long 42.
                        passenger.Id = Convert.ToInt64(result.Value);
                    });
                    tdTran.Commit();
                    return;
                }
                catch (Exception)
                {
                    // The rollback comes before the bare throw, which keeps the original exception
                    // and its stack trace for the caller.
                    tdTran.Rollback();
                    throw;
                }
                finally
                {
                    tdTran?.Commit();
                }
            }).ConfigureAwait(false);
        }
        #endregion

        /// <summary>
        /// Gets Client Passeneger address
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        #region Get Passenger Addresses
        public async Task<List<PassengerAddressModel>> GetPassengerAddress(PassengerAddressBodyModel req)
        {
            return await Task.Run(() =>
            {
                var tdTran = DB.BeginTransaction(doNotCommit: true);
                try
                {
                    // Starting from an empty list means the method returns an empty list, not
                    // null, if the lambda never reaches its assignment.
                    List<PassengerAddressModel> result = new List<PassengerAddressModel>();

                    DB.ExecuteTDCommand(DB.CreateCommand("BookingApi_PassengerAddress_S", string.Empty, tdTran), cmd =>
                    {
                        // @P_Id is always sent as null, so only the passenger id and the booking
                        // API key carry values.
                        DB.AddParameter(cmd, "@P_Id", DBType.Decimal).Value = null;
                        DB.AddParameter(cmd, "@P_PassengerId", DBType.Decimal).Value = req.PassengerId;
                        DB.AddParameter(cmd, "@P_BookingAPIKey", DBType.String).Value = req.BookingApiKey;

                        result = DB.DbGetList<PassengerAddressModel>(cmd);
                    });
                    tdTran.Commit();
                    return result;
                }
                catch (Exception)
                {
                    tdTran.Rollback();
                    throw;
                }
                finally
                {
                    tdTran?.Commit();
                }
            }).ConfigureAwait(false);
        }
        #endregion

        /// <summary>
        /// Saves/Edits Passenger Address
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        #region Save Passenger Addresses
        public async Task SavePassengerAddress(SavePassengerAddressBodyModel address)
        {
            await Task.Run(() =>
            {
                var tdTran = DB.BeginTransaction(doNotCommit: true);

                try
                {
                    DB.ExecuteTDCommand(DB.CreateCommand("BookingApi_PassengerAddress_IU", string.Empty, tdTran), cmd =>
                    {
                        // Setup command
                        cmd = DB.CreateCommand("BookingApi_PassengerAddress_IU", "@Result", tdTran);
                        // Follows the same pattern as SaveClientPassenger: address fields go in as
                        // inputs, the acting user comes from UserId, and the output id is written
                        // back to address.Id.
                        DB.AddParameter(cmd, "P_Id", DBType.Decimal).Value = address.Id;
                        DB.AddParameter(cmd, "@P_RefPassenger", DBType.Decimal).Value = address.RefPassenger;
                        DB.AddParameter(cmd, "@P_RefSuburb", DBType.Decimal).Value = address.RefSuburb;
                        DB.AddParameter(cmd, "@P_AddressDescription", DBType.String).Value = address.AddressDescription;
                        DB.AddParameter(cmd, "@P_AddressLine", DBType.String).Value = address.AddressLine;
                        DB.AddParameter(cmd, "@P_IsActive", DBType.Boolean).Value = address.IsActive;
                        DB.AddParameter(cmd, "@P_RefUser", DBType.Decimal).Value = UserId;
                        var result = DB.AddParameter(cmd, "@P_Result", DBType.Decimal, ParameterDirection.Output);
                        cmd.ExecuteNonQuery();

                        address.Id = Convert.ToInt64(result.Value);
                    });
                    tdTran.Commit();
                    return;
                }
                catch (Exception)
                {
                    tdTran.Rollback();
                    throw;
                }
                finally
                {
                    tdTran?.Commit();
                }
            }).ConfigureAwait(false);
        }
        #endregion

        // Client

        #region ClientBookingByDate
        public async Task<List<BookingModel>> ClientBookingByDate(ClientBookingBodyModel req)
        {
            return await Task.Run(() =>
            {
                var tdTran = DB.BeginTransaction(doNotCommit: true);

                try
                {
                    // results stays non-null unless DbGetList returns null, and the check below
                    // guards that case before the per-booking loads.
                    List<BookingModel> results = new List<BookingModel>();

                    DB.ExecuteTDCommand(DB.CreateCommand("BookingApi_ClientBookingByDate_S", string.Empty, tdTran), cmd =>
                    {
                        // The dates, key, client id, booking number and reference number all go to
                        // the search procedure, which decides how empty values narrow the search.
                        DB.AddParameter(cmd, "P_FromDate", DBType.DateTime).Value = req.FromDate;
                        DB.AddParameter(cmd, "P_ToDate", DBType.DateTime).Value = req.ToDate;
                        DB.AddParameter(cmd, "P_BookingApiKey", DBType.String).Value = req.BookingApiKey;
                        DB.AddParameter(cmd, "P_RefClient", DBType.Decimal).Value = req.ClientId;
                        DB.AddParameter(cmd, "P_BookingNumber", DBType.String).Value = req.BookingNumber;
                        DB.AddParameter(cmd, "P_ReferenceNumber", DBType.String).Value = req.RefenceBookingNumber;

                        cmd.ExecuteNonQuery();
                        results = DB.DbGetList<BookingModel>(cmd);
                    });

                    // Each booking triggers six more procedure calls, so n bookings cost 1 + 6n
                    // commands; for 10 bookings that is 61 commands, all in this transaction.
                    if (results != null)
                        foreach (var result in results)
                        {
                            // The client is loaded by the booking's RefClient, while the five
                            // lookups after it use the booking's own Id.
                            DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_Client_S", string.Empty, tdTran), cmd =>
                            {
                                DB.AddParameter(cmd, "P_Id", DBType.Decimal).Value = result.RefClient;
                                result.Client = DB.DbGetObject<ClientModel>(cmd);
                            });

                            DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_BookingDiscount_S", string.Empty, tdTran), cmd =>
                            {
                                DB.AddParameter(cmd, "P_BookingId", DBType.Decimal).Value = result.Id;
                                result.Discount = DB.DbGetObject<DiscountModel>(cmd);
                            });

                            DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_BookingPoint_S", string.Empty, tdTran), cmd =>
                            {
                                DB.AddParameter(cmd, "P_BookingId", DBType.Decimal).Value = result.Id;
                                result.BookingPointList = DB.DbGetList<BookingPointModel>(cmd);
                            });

                            DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_BookingPassenger_S", string.Empty, tdTran), cmd =>
                            {
                                DB.AddParameter(cmd, "P_RefBooking", DBType.Decimal).Value = result.Id;
                                result.BookingPassengerList = DB.DbGetList<BookingPassengerModel>(cmd);
                            });

                            DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_BookingRequest_S", string.Empty, tdTran), cmd =>
                            {
                                DB.AddParameter(cmd, "P_RefBooking", DBType.Decimal).Value = result.Id;
                                result.BookingRequestList = DB.DbGetList<BookingRequestModel>(cmd);
                            });

                            DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_BookingSundry_S", string.Empty, tdTran), cmd =>
                            {
                                DB.AddParameter(cmd, "P_RefBooking", DBType.Decimal).Value = result.Id;
                                result.BookingSundryList = DB.DbGetList<BookingSundryListModel>(cmd);
                            });
                        }
                    // There is no finally block here, so Commit runs only on the success path and
                    // Rollback only on failure.
                    tdTran.Commit();
                    return results;
                }
                catch (Exception)
                {
                    tdTran.Rollback();
                    throw;
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Puts the separator at both ends so each id can be matched as ~id~. For [3, 17] with the
        /// default separator the result is ~3~17~, and a null or empty list gives an empty string.
        /// </summary>
        protected string GetIdDelimitedList(List<long> idList, string separator = "~")
        {
            if (idList == null || idList.Count <= 0) return string.Empty;

            return $"{separator}{string.Join(separator, idList)}{separator}";
        }

        // Subtract the contents of substractList from originalList (generally ~ separated lists)
        protected string SubstractLists(string originalList, string substractList)
        {
            // Delegates with the tilde as the only split character.
            return SubstractLists(originalList, substractList, new[] { '~' });
        }

        /// <summary>
        /// Returns the items of originalList that are absent from substractList, in their original
        /// order and framed by tildes, with duplicates kept. For ~1~2~3~ minus 2~3, items 2 and 3
        /// are found and the result is ~1~.
        /// </summary>
        protected string SubstractLists(string originalList, string substractList, char[] separators)
        {
            if (string.IsNullOrEmpty(originalList))
            {
                return string.Empty;
            }

            if (string.IsNullOrEmpty(substractList))
            {
                return originalList;
            }

            // The builder always starts with a tilde, whatever separators are passed in, so the
            // output always uses tildes.
            var result = new System.Text.StringBuilder("~");

            var originalListArr = originalList.Split(separators, StringSplitOptions.RemoveEmptyEntries);
            // Wrapping the subtraction list in tildes lets membership be tested by substring, and
            // the tildes stop 2 from matching inside 12. This matching assumes substractList is
            // tilde-separated.
            var substractListStr = $"~{substractList}~";

            foreach (var itemId in originalListArr)
            {
                if (!substractListStr.Contains($"~{itemId}~"))
                {
                    result.Append(itemId);
                    result.Append('~');
                }
            }

            // A length of 1 means only the starting tilde is present, so every item was
            // subtracted, and an empty string is returned instead of a lone tilde.
            if (result.Length <= 1)
            {
                return string.Empty;
            }

            return result.ToString();
        }
        #endregion

        // bookings
        public async Task<bool> UpdateBookingStatus(UpdateBookingStatusModel updateBookingModel)
        {
            return await Task.Run(() =>
            {

                // The null check runs inside Task.Run, so the ArgumentNullException surfaces when
                // the returned task is awaited.
                if (updateBookingModel == null)
                {
                    throw new ArgumentNullException("updateBookingModel", "UpdateBookingStatusModel is Empty");
                }

                ITDCommand cmd = null;
                // This transaction is opened with doNotCommit: false, and the result is decided by
                // the procedure's return value below.
                var tdTran = DB.BeginTransaction(doNotCommit: false);

                try
                {
                    cmd = DB.CreateCommand("CustomerAPI_BookingStatus_U", null, tdTran);

                    DB.AddParameter(cmd, "P_BookingId", DBType.Decimal).Value = updateBookingModel.BookingId;
                    DB.AddParameter(cmd, "P_BookingStatusId", DBType.Decimal).Value = updateBookingModel.BookingStatusId;
                    DB.AddParameter(cmd, "P_BookingStatusDate", DBType.DateTime).Value = updateBookingModel.BookingStatusDate;
                    DB.AddParameter(cmd, "P_UserId", DBType.Decimal).Value = UserId;
                    DB.AddParameter(cmd, "P_BookingApiKey", DBType.String).Value = updateBookingModel.BookingApiKey;
                    // A null vehicle or chauffeur reference is sent as DBNull. The cast to object
                    // gives both branches of the conditional the same type.
                    DB.AddParameter(cmd, "P_BookingRefVehicle", DBType.Decimal).Value = updateBookingModel.BookingRefVehicle == null ? DBNull.Value : (object)updateBookingModel.BookingRefVehicle;
                    DB.AddParameter(cmd, "P_BookingRefChauffeur", DBType.Decimal).Value = updateBookingModel.BookingRefChauffeur == null ? DBNull.Value : (object)updateBookingModel.BookingRefChauffeur;
                    var message = DB.AddParameter(cmd, "P_Message", DBType.String, ParameterDirection.Output);

                    // An output string parameter needs a size before execution, and 1024 limits
                    // how much message text comes back.
                    message.Size = 1024;

                    var returnvalue = DB.AddParameter(cmd, "ReturnValue", DBType.Int32, ParameterDirection.ReturnValue); //Return is success or fail
                    cmd.ExecuteNonQuery();

                    updateBookingModel.Message = Convert.ToString(message.Value);

                    var returnResult = Convert.ToInt32(returnvalue.Value); //Return is success or fail
                    // Only a return value of 0 counts as success. Any other value rolls back and
                    // returns false, with the procedure's message left on the model.
                    updateBookingModel.IsSuccess = returnResult == 0;

                    if (updateBookingModel.IsSuccess)
                    {
                        tdTran.Commit();
                        return true;
                    }
                    else
                    {
                        tdTran.Rollback();
                        return false;
                    }

                }
                catch (Exception ex)
                {
                    // On an exception the model is marked as failed with the exception text and
                    // the command error is logged. The error is then rethrown, so the caller gets
                    // both the model state and the exception.
                    tdTran.Rollback();
                    updateBookingModel.IsSuccess = false;
                    updateBookingModel.Message = "Failed: " + ex.Message;
                    DBManager.LogCommandError("UpdateBookingStatus", ex, cmd, m_Log);
                    throw;
                }
                finally
                {
                    // cmd is still null when CreateCommand itself threw, so disposal is skipped in
                    // that case.
                    if (cmd != null)
                    {
                        cmd.Dispose();
                    }
                }
            }).ConfigureAwait(false);
        }


    }
}
