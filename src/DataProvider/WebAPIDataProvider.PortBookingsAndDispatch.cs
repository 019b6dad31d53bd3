/*
 * Reads bookings and chauffeurs for a port and cancels users, each by calling named stored
 * procedures through the shared DB helper. Each method runs its work inside Task.Run and opens one
 * transaction that every command in that call shares. The booking methods first fetch a list of
 * bookings, then, per booking, run six more queries that attach client, discount, points,
 * passengers, requests and sundries to it. Any exception rolls the transaction back and is
 * rethrown to the awaiting caller; otherwise the transaction is committed just before the list or
 * response is returned.
 */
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
        #region Implementation

        #region BookingsByPort
        /// <summary>
        /// Returns the bookings for one port between FromDate and ToDate, each filled in with its
        /// client and its booking detail lists.
        /// </summary>
        public async Task<List<BookingModel>> BookingsByPort(BookingsByPortBodyModel bookingsByPortInput)
        {
            // The DB helper calls are synchronous, so the whole unit of work runs on a thread-pool
            // thread; ConfigureAwait(false) lets the await below resume without the caller's
            // synchronization context.
            var data = Task.Run(() =>
            {
                // The same txn is passed to every CreateCommand below, so the list query and all
                // detail reads share one transaction and end together at Commit or Rollback.
                ITDTransaction txn = DB.BeginTransaction(true);
                try
                {
                    // The lambda below overwrites this variable, so the empty list is returned
                    // only if the callback never assigns it.
                    List<BookingModel> results = new List<BookingModel>();

                    DB.ExecuteTDCommand(
                        DB.CreateCommand("CustomerAPI_BookingsByPort_S", string.Empty, txn),
                        cmd =>
                        {
                            DB.AddParameter(cmd, "P_PortId", DBType.Int64).Value = bookingsByPortInput.PortId;
                            DB.AddParameter(cmd, "P_FromDate", DBType.Date).Value = bookingsByPortInput.FromDate;
                            DB.AddParameter(cmd, "P_ToDate", DBType.Date).Value = bookingsByPortInput.ToDate;
                            cmd.ExecuteNonQuery();

                            // The list of bookings is read from the same command that was just
                            // executed with the port and date range parameters.
                            results = DB.DbGetList<BookingModel>(cmd);
                        }
                    );


                    // The guard skips detail loading when the list query assigned null; an empty
                    // list just runs no iterations and is returned as is.
                    if (results != null)
                    {
                        // Each booking costs six more procedure calls, one after another in the
                        // same transaction, so 10 bookings means 1 + 6 × 10 = 61 calls in total.
                        foreach (var result in results)
                        {
                            DB.ExecuteTDCommand(
                                DB.CreateCommand("CustomerAPI_Client_S", string.Empty, txn),
                                cmd =>
                                {
                                    // The client is looked up by the booking's RefClient, while
                                    // every later lookup uses the booking's own Id.
                                    DB.AddParameter(cmd, "P_Id", DBType.Int64).Value = result.RefClient;

                                    result.Client = DB.DbGetObject<ClientModel>(cmd);
                                });

                            DB.ExecuteTDCommand(
                                DB.CreateCommand("CustomerAPI_BookingDiscount_S", string.Empty, txn),
                                cmd =>
                                {
                                    DB.AddParameter(cmd, "P_BookingId", DBType.Int64).Value = result.Id;

                                    // DbGetObject fills a single DiscountModel, whereas the
                                    // remaining lookups fill lists.
                                    result.Discount = DB.DbGetObject<DiscountModel>(cmd);
                                });

                            DB.ExecuteTDCommand(
                                DB.CreateCommand("CustomerAPI_BookingPoint_S", string.Empty, txn),
                                cmd =>
                                {
                                    DB.AddParameter(cmd, "P_BookingId", DBType.Int64).Value = result.Id;

                                    result.BookingPointList = DB.DbGetList<BookingPointModel>(cmd);
                                });

                            DB.ExecuteTDCommand(
                                DB.CreateCommand("CustomerAPI_BookingPassenger_S", string.Empty, txn),
                                cmd =>
                                {
                                    // This procedure and the request and sundry ones take the
                                    // booking id as P_RefBooking; the discount and point ones take
                                    // it as P_BookingId, so the parameter name must match each
                                    // procedure.
                                    DB.AddParameter(cmd, "P_RefBooking", DBType.Int64).Value = result.Id;

                                    result.BookingPassengerList = DB.DbGetList<BookingPassengerModel>(cmd);
                                });

                            DB.ExecuteTDCommand(
                               DB.CreateCommand("CustomerAPI_BookingRequest_S", string.Empty, txn),
                               cmd =>
                               {
                                   DB.AddParameter(cmd, "P_RefBooking", DBType.Int64).Value = result.Id;

                                   result.BookingRequestList = DB.DbGetList<BookingRequestModel>(cmd);
                               });

                            DB.ExecuteTDCommand(
                               DB.CreateCommand("CustomerAPI_BookingSundry_S", string.Empty, txn),
                               cmd =>
                               {
                                   DB.AddParameter(cmd, "P_RefBooking", DBType.Int64).Value = result.Id;

                                   result.BookingSundryList = DB.DbGetList<BookingSundryListModel>(cmd);
                               });
                        }
                    }

                    // Commit is reached only after the list query and every detail read for every
                    // booking completed without throwing.
                    txn.Commit();
                    return results;
                }
                catch (Exception)
                {
                    // Any failure in the list or detail reads rolls back the whole transaction;
                    // the bare throw rethrows the original exception with its stack trace.
                    txn.Rollback();
                    throw;
                }
            }).ConfigureAwait(false);

            // The caller gets the enriched list, or the exception rethrown inside the task.
            return await data;
        }
        #endregion

        #region CancelUser
        /// <summary>
        /// Cancels a user through an update procedure and reports the procedure's output value back
        /// in the response.
        /// </summary>
        public async Task<CancelUserResponseModel> CancelUser(CancelUserRequestModel request)
        {
            var response = Task.Run(() =>
            {
                ITDTransaction txn = DB.BeginTransaction(true);
                try
                {
                    CancelUserResponseModel data = new CancelUserResponseModel();
                    DB.ExecuteTDCommand(
                        DB.CreateCommand("CustomerAPI_CancelUser_U", string.Empty, txn),
                        cmd =>
                        {
                            DB.AddParameterWithValue(cmd, "P_UserId", DBType.Int64, request.UserId);

                            // P_Result is an output parameter, so its value can only be read after
                            // ExecuteNonQuery has run.
                            var output = DB.AddParameter(cmd, "P_Result", DBType.Int64, ParameterDirection.Output);

                            cmd.ExecuteNonQuery();

                            // The output value, not the request's UserId, becomes the response's
                            // UserId; a null Value converts to 0.
                            data.UserId = Convert.ToInt64(output.Value);
                        }
                    );

                    // Result is set to "Success" only when the procedure returned a positive
                    // value; for 0 or a negative value it keeps whatever CancelUserResponseModel
                    // gives it by default.
                    if (data != null && data.UserId > 0)
                    {
                        data.Result = "Success";
                    }

                    // The update is committed before the response is returned, so a caller seeing
                    // the response sees a committed cancellation.
                    txn.Commit();
                    return data;
                }
                catch
                {
                    // A failure rolls back the update and is rethrown to the caller.
                    txn.Rollback();
                    throw;
                }
            }).ConfigureAwait(false);

            return await response;
        }
        #endregion

        #region GetChauffeursByPort
        /// <summary>
        /// Returns the chauffeurs for a port, optionally narrowed by a chauffeur id, each with its
        /// assigned vehicle attached.
        /// </summary>
        public async Task<List<ChauffeursByPortResponse>> GetChauffeursByPort(ChauffeursByPortRequest chauffeursByPortRequest)
        {
            var response = Task.Run(() =>
            {
                ITDTransaction txn = DB.BeginTransaction(true);
                try
                {
                    List<ChauffeursByPortResponse> results = new List<ChauffeursByPortResponse>();

                    DB.ExecuteTDCommand(
                        DB.CreateCommand("CustomerAPI_ChauffeursByPort_S", string.Empty, txn),
                        cmd =>
                        {
                            DB.AddParameter(cmd, "P_PortId", DBType.Int64).Value = chauffeursByPortRequest.PortId;
                            // A ChauffeurId of 0 or below is sent as null instead of the number,
                            // so a request with ChauffeurId = 0 passes null for P_ChauffeurId and
                            // 5 passes 5.
                            DB.AddParameter(cmd, "P_ChauffeurId", DBType.Int64).Value = chauffeursByPortRequest.ChauffeurId <= 0 ? null : chauffeursByPortRequest.ChauffeurId;
                            cmd.ExecuteNonQuery();

                            results = DB.DbGetList<ChauffeursByPortResponse>(cmd);
                        }
                    );

                    if (results != null)
                    {
                        foreach (ChauffeursByPortResponse item in results)
                        {
                            // One extra procedure call per chauffeur returned by the list query,
                            // all within the same transaction.
                            DB.ExecuteTDCommand(
                                DB.CreateCommand("CustomerAPI_AssignedVehicle_S", string.Empty, txn),
                                cmd =>
                                {
                                    // The vehicle is keyed by the ChauffeurId taken from the
                                    // returned row, not the one from the request.
                                    DB.AddParameter(cmd, "P_ChauffeurId", DBType.Int64).Value = item.ChauffeurId;
                                    item.Vehicle = DB.DbGetObject<AssignedVehicleModel>(cmd);
                                }
                            );
                        }
                    }
                    // The commit sits after the null check, so the transaction ends whether or
                    // not the chauffeur list query returned a list.
                    txn.Commit();
                    return results;
                }
                catch (Exception)
                {
                    // Rolls back the list and vehicle reads together before the exception is
                    // rethrown.
                    txn.Rollback();
                    throw;
                }
            }).ConfigureAwait(false);

            return await response;
        }
        #endregion GetChauffeursByPort

        #region DispatchedBookingsByVehicleCode
        /// <summary>
        /// Returns the dispatched bookings for a port and vehicle code, enriched with the same six
        /// detail lookups as BookingsByPort.
        /// </summary>
        public async Task<List<BookingModel>> DispatchedBookingsByVehicleCode(BookingsByVehicleCodeBodyModel bookingsByVehicleCode)
        {
            var data = Task.Run(() =>
            {
                ITDTransaction txn = DB.BeginTransaction(true);
                try
                {
                    List<BookingModel> results = new List<BookingModel>();

                    DB.ExecuteTDCommand(
                        DB.CreateCommand("CustomerAPI_DispatchedBookingsByVehicleCode_S", string.Empty, txn),
                        cmd =>
                        {
                            DB.AddParameter(cmd, "P_PortId", DBType.Int64).Value = bookingsByVehicleCode.PortId;
                            // The vehicle code and booking API key are passed as strings alongside
                            // the port id; only the list query sees them, and the detail reads
                            // depend on the booking ids it returns.
                            DB.AddParameter(cmd, "P_VehicleCode", DBType.String).Value = bookingsByVehicleCode.VehicleCode;
                            DB.AddParameter(cmd, "P_BookingApiKey", DBType.String).Value = bookingsByVehicleCode.BookingApiKey;
                            cmd.ExecuteNonQuery();

                            results = DB.DbGetList<BookingModel>(cmd);
                        }
                    );


                    // The null guard and per-booking enrichment below match BookingsByPort step
                    // for step, so a change to one loop usually needs the same change here.
                    if (results != null)
                    {
                        foreach (var result in results)
                        {
                            // Each booking again costs six more calls, so the total is 1 + 6 ×
                            // (number of dispatched bookings).
                            DB.ExecuteTDCommand(
                                DB.CreateCommand("CustomerAPI_Client_S", string.Empty, txn),
                                cmd =>
                                {
                                    DB.AddParameter(cmd, "P_Id", DBType.Int64).Value = result.RefClient;

                                    result.Client = DB.DbGetObject<ClientModel>(cmd);
                                });

                            DB.ExecuteTDCommand(
                                DB.CreateCommand("CustomerAPI_BookingDiscount_S", string.Empty, txn),
                                cmd =>
                                {
                                    DB.AddParameter(cmd, "P_BookingId", DBType.Int64).Value = result.Id;

                                    result.Discount = DB.DbGetObject<DiscountModel>(cmd);
                                });

                            DB.ExecuteTDCommand(
                                DB.CreateCommand("CustomerAPI_BookingPoint_S", string.Empty, txn),
                                cmd =>
                                {
                                    DB.AddParameter(cmd, "P_BookingId", DBType.Int64).Value = result.Id;

                                    result.BookingPointList = DB.DbGetList<BookingPointModel>(cmd);
                                });

                            DB.ExecuteTDCommand(
                                DB.CreateCommand("CustomerAPI_BookingPassenger_S", string.Empty, txn),
                                cmd =>
                                {
                                    DB.AddParameter(cmd, "P_RefBooking", DBType.Int64).Value = result.Id;

                                    result.BookingPassengerList = DB.DbGetList<BookingPassengerModel>(cmd);
                                });

                            DB.ExecuteTDCommand(
                               DB.CreateCommand("CustomerAPI_BookingRequest_S", string.Empty, txn),
                               cmd =>
                               {
                                   DB.AddParameter(cmd, "P_RefBooking", DBType.Int64).Value = result.Id;

                                   result.BookingRequestList = DB.DbGetList<BookingRequestModel>(cmd);
                               });

                            DB.ExecuteTDCommand(
                               DB.CreateCommand("CustomerAPI_BookingSundry_S", string.Empty, txn),
                               cmd =>
                               {
                                   DB.AddParameter(cmd, "P_RefBooking", DBType.Int64).Value = result.Id;

                                   result.BookingSundryList = DB.DbGetList<BookingSundryListModel>(cmd);
                               });
                        }
                    }

                    // Committed only after every dispatched booking has all of its details loaded.
                    txn.Commit();
                    return results;
                }
                catch (Exception)
                {
                    // A failing detail read for any booking rolls back the whole call, and no
                    // partial list is returned.
                    txn.Rollback();
                    throw;
                }
            }).ConfigureAwait(false);

            // The awaited result is the enriched dispatched list or the rethrown exception.
            return await data;
        }
        #endregion

        #endregion Implementation
    }
}
