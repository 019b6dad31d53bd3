/*
 * Reads booking reference data and price quotes from the database on behalf of the customer
 * booking API. Each method runs its blocking database work inside Task.Run, opens a transaction,
 * runs one stored procedure, maps the result rows into model objects, and commits. On any failure
 * the transaction is rolled back and the exception is rethrown. GetBookingPrice first checks the
 * request's booking points and flattens them into a tilde-delimited route string before it calls
 * the quote procedure. The lookups depend on the shared DB helper and the m_Log logger.
 */
using Microsoft.Owin.Security.OAuth;
using Newtonsoft.Json;
using SLib.Logger;
using SLib.TDData.Core;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Principal;
using System.Threading.Tasks;
using JalneNia.CommonClasses;
using JalneNia.CustomerBookingAPI.Models;
using JalneNia.CustomerBookingAPI.Models.BodyModels;
using JalneNia.DatabaseProvider;

namespace JalneNia.CustomerBookingAPI.DataProvider
{
    public partial class WebAPIDataProvider : IJalneNiaAPIDataProvider, IJalneNiaAPIAuthRepository
    {
        /// <summary>
        /// Returns one SupplierModel per row of BookingAPI_Supplier_S, filtered by port
        /// description.
        /// </summary>
        public async Task<List<SupplierModel>> GetSupplierList(string port = null)
        {
            return await Task.Run(() =>
            {
                ITDCommand command = null;
                // The transaction is begun outside the try, so if BeginTransaction itself throws
                // there is no rollback, no error logging, and no command to dispose.
                var tran = DB.BeginTransaction(true);
                try
                {
                    command = DB.CreateCommand("BookingAPI_Supplier_S", "Id, Code, Description, VehicleTypeDelimitedIDs", tran);

                    // A null port is sent as an empty string, so the procedure always receives a
                    // value; what an empty filter matches is decided inside the procedure.
                    DB.AddParameterWithValue(command, "P_PortDescriptionFilter", port ?? string.Empty);

                    var returnList = new List<SupplierModel>();

                    using (var reader = command.ExecuteReader())
                    {
                        // Ordinals are looked up once before the loop so each row is read by
                        // index. A missing column makes GetOrdinal throw, which reaches the catch
                        // block.
                        var Id = reader.GetOrdinal("Id");
                        var Code = reader.GetOrdinal("Code");
                        var Description = reader.GetOrdinal("Description");
                        var VehicleTypeDelimitedIDs = reader.GetOrdinal("VehicleTypeDelimitedIDs");

                        while (reader.Read())
                        {
                            // A NULL Id stays null, but NULL text columns become empty strings, so
                            // callers never get null Code, Description or VehicleTypeDelimitedIDs;
                            // a row with NULL Description yields Description "".
                            returnList.Add(new SupplierModel
                            {
                                Id = reader.IsDBNull(Id) ? (long?)null : reader.GetInt64(Id),
                                Code = reader.IsDBNull(Code) ? string.Empty : reader.GetString(Code),
                                Description = reader.IsDBNull(Description) ? string.Empty : reader.GetString(Description),
                                VehicleTypeDelimitedIDs = reader.IsDBNull(VehicleTypeDelimitedIDs) ? string.Empty : reader.GetString(VehicleTypeDelimitedIDs),
                            });
                        }
                    } 


                    // Commit runs only after the using block has closed the reader.
                    tran.Commit();

                    return returnList;
                }
                catch (Exception ex)
                {
                    // The command may still be null here if CreateCommand failed, and that null is
                    // what is passed to the error log.
                    tran.Rollback();
                    DBManager.LogCommandError("GetSupplierList", ex, command, m_Log);
                    // A bare throw keeps the original stack trace for the caller awaiting the
                    // task.
                    throw;
                }
                finally
                {
                    // Disposal is null-conditional because the command may never have been
                    // created.
                    command?.Dispose();
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Same read pattern as GetSupplierList, but with no parameters; returns every state row
        /// the procedure yields.
        /// </summary>
        public async Task<List<StateModel>> GetStateList()
        {
            return await Task.Run(() =>
            {
                ITDCommand command = null;
                var tran = DB.BeginTransaction(true);
                try
                {
                    command = DB.CreateCommand("BookingAPI_State_S", "Id, Code, Description", tran);

                    var returnList = new List<StateModel>();
                    using (var reader = command.ExecuteReader())
                    {
                        var Id = reader.GetOrdinal("Id");
                        var Code = reader.GetOrdinal("Code");
                        var Description = reader.GetOrdinal("Description");

                        while (reader.Read())
                        {
                            returnList.Add(new StateModel
                            {
                                Id = reader.IsDBNull(Id) ? (long?)null : reader.GetInt64(Id),
                                Code = reader.IsDBNull(Code) ? string.Empty : reader.GetString(Code),
                                Description = reader.IsDBNull(Description) ? string.Empty : reader.GetString(Description),
                            });
                        }
                    }


                    tran.Commit();

                    return returnList;
                }
                catch (Exception ex)
                {
                    tran.Rollback();
                    DBManager.LogCommandError("GetStateList", ex, command, m_Log);
                    throw;
                }
                finally
                {
                    command?.Dispose();
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Lists booking point types. GetBookingPrice relies on type values 1, 2 and 3 for start,
        /// end and via points.
        /// </summary>
        public async Task<List<BookingPointTypeModel>> GetBookingPointTypeList()
        {
            return await Task.Run(() =>
            {
                ITDCommand command = null;
                var tran = DB.BeginTransaction(true);
                try
                {
                    command = DB.CreateCommand("BookingAPI_BookingPointType_S", "Id, Description, Code", tran);

                    var returnList = new List<BookingPointTypeModel>();

                    using (var reader = command.ExecuteReader())
                    {
                        var Id = reader.GetOrdinal("Id");
                        var Description = reader.GetOrdinal("Description");
                        var Code = reader.GetOrdinal("Code");

                        while (reader.Read())
                        {
                            returnList.Add(new BookingPointTypeModel
                            {
                                Id = reader.IsDBNull(Id) ? (long?)null : reader.GetInt64(Id),
                                Description = reader.IsDBNull(Description) ? string.Empty : reader.GetString(Description),
                                Code = reader.IsDBNull(Code) ? string.Empty : reader.GetString(Code),
                            });
                        }
                    }

                    tran.Commit();

                    return returnList;
                }
                catch (Exception ex)
                {
                    tran.Rollback();
                    DBManager.LogCommandError("GetBookingPointTypeList", ex, command, m_Log);
                    throw;
                }
                finally
                {
                    command?.Dispose();
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Builds the route string and runs CustomerAPI_GetQuote_S, returning the rows as
        /// QuoteModel. The task result is null, not an empty list, when the start or end point is
        /// missing.
        /// </summary>
        public async Task<List<QuoteModel>> GetBookingPrice(GetQuoteRequestModel booking)
        {
            return await Task.Run(() =>
            {
                // A plain numeric vehicle type is wrapped in tildes, so "5" becomes "~5~".
                // Anything that does not parse as an int, such as "~5~7~" or null, is passed
                // through unchanged. This writes back into the caller's request object; a second
                // call with the same object sees "~5~", which does not parse, so it is not wrapped
                // twice.
                if (int.TryParse(booking.RefVehicleTypeRequest, out int intVehicleTypeRequest))
                {
                    booking.RefVehicleTypeRequest = "~" + booking.RefVehicleTypeRequest + "~";
                }

                // The string starts with one tilde, and each point then appends its suburb
                // followed by a tilde.
                var bookingPoints = "~";
                // Only the first point of each type is used, so extra start or end points are
                // ignored. A null BookingPointList makes this Enumerable call throw before the
                // transaction opens.
                var startPoint = booking.BookingPointList.FirstOrDefault(bp => bp.RefBookingPointType == 1);
                var endPoint = booking.BookingPointList.FirstOrDefault(bp => bp.RefBookingPointType == 2);

                if (startPoint == null || endPoint == null)
                {
                    return null;
                }

                // Via points are placed in LegNo order, and several of them are allowed.
                var viaPoints = booking.BookingPointList.Where(bp => bp.RefBookingPointType == 3).OrderBy(bp => bp.LegNo).ToList();
                List<BookingPointModel> listOfRefSuburb = new List<BookingPointModel>();
                listOfRefSuburb.Add(startPoint);
                listOfRefSuburb.AddRange(viaPoints);
                listOfRefSuburb.Add(endPoint);
                // The order is start, vias, end. For example, start suburb 10, one via 20 and end
                // 30 give "~10~20~30~". A null RefSuburb adds an empty slot, as in "~~".
                listOfRefSuburb.ForEach(bp => bookingPoints = $"{bookingPoints}{bp.RefSuburb}~");

                // The transaction opens after validation, so the early null return above holds
                // no connection.
                var tran = DB.BeginTransaction(true);
                try
                {
                    var result = new List<QuoteModel>();
                    // The EXEC text below is only built when debug logging is on; it is written to
                    // the log and never executed. The API key is shown only as NULL or "***".
                    if (m_Log.IsDebugEnabled)
                    {
                        m_Log.Debug(string.Format(" getquotee  EXEC CustomerAPI_GetQuote_S @P_BookingId = {0}, @P_ClientId = {1}, @P_PortId = {2}, @P_VehicleTypeDelimitedIds = '{3}', @P_BookingDate = '{4}', @P_BookingPointInfo = '{5}', @P_RefFacilityOfStartPoint = {6}, @P_NoOfStops = {7}, @P_BookingStartTime = '{8}', @P_BookingEndTime = '{9}', @P_TotalDistance = {10}, @P_NoOfPax = {11}, @P_UserId = {12}, @P_BookingApiKey = '{13}', @P_AsDirected = {14}, @P_EstimatedEndTime = '{15}'"
                                         , booking.Id?.ToString() ?? "NULL"
                                         , booking.RefClient?.ToString() ?? "NULL"
                                         , booking.RefPort?.ToString() ?? "NULL"
                                         , booking.RefVehicleTypeRequest ?? string.Empty
                                         , booking.BookingDate.ToString("yyyy-MM-ddTHH:mm:ss") ?? "NULL"
                                         , bookingPoints ?? "NULL"
                                         , "NULL"
                                         , booking.NoOfStops?.ToString() ?? "NULL"
                                         , startPoint.ETA?.ToString("yyyy-MM-ddTHH:mm:ss") ?? "NULL"
                                         , endPoint.ETA?.ToString("yyyy-MM-ddTHH:mm:ss") ?? "NULL"
                                         , booking.TotalDistance?.ToString() ?? "NULL"
                                         , booking.NoOfPax.ToString() ?? "NULL"
                                         , UserId
                                         , booking.BookingApiKey == null ? "NULL" : "***"
                                         , booking.BookByHour.ToString() ?? "NULL"
                                         , booking.EstimatedEndTime?.ToString("yyyy-MM-ddTHH:mm:ss") ?? "NULL"
                                         )); 
                    }
                    // ExecuteTDCommand is given the new command and a callback; the callback adds
                    // every parameter and then fills result from the same command.
                    DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_GetQuote_S", string.Empty, tran), (cmd) =>
                    {
                        DB.AddParameterWithValue(cmd, "P_BookingId", booking.Id ?? ((long?)null));
                        DB.AddParameterWithValue(cmd, "P_ClientId", booking.RefClient ?? ((long?)null));
                        DB.AddParameterWithValue(cmd, "P_PortId", booking.RefPort ?? ((long?)null));
                        // This sends the possibly tilde-wrapped value from the start of the
                        // method.
                        DB.AddParameterWithValue(cmd, "P_VehicleTypeDelimitedIds", booking.RefVehicleTypeRequest);
                        DB.AddParameterWithValue(cmd, "P_BookingDate", booking.BookingDate);
                        // Carries the delimited route built above; it is not a per-point table.
                        DB.AddParameterWithValue(cmd, "P_BookingPointInfo", bookingPoints);
                        // Only the start point's facility is sent, and it may be null.
                        DB.AddParameterWithValue(cmd, "P_RefFacilityOfStartPoint", startPoint.RefFacility ?? ((long?)null));
                        DB.AddParameterWithValue(cmd, "P_NoOfStops", booking.NoOfStops);
                        // The booking window is taken from the ETAs of the start and end points;
                        // either may be null.
                        DB.AddParameterWithValue(cmd, "P_BookingStartTime", startPoint.ETA ?? ((DateTime?)null));
                        DB.AddParameterWithValue(cmd, "P_BookingEndTime", endPoint.ETA ?? ((DateTime?)null));
                        DB.AddParameterWithValue(cmd, "P_TotalDistance", booking.TotalDistance ?? ((int?)null));
                        DB.AddParameterWithValue(cmd, "P_NoOfPax", booking.NoOfPax);
                        DB.AddParameterWithValue(cmd, "P_UserId", this.UserId);
                        DB.AddParameterWithValue(cmd, "P_BookingApiKey", booking.BookingApiKey);
                        DB.AddParameterWithValue(cmd, "P_AsDirected", booking.BookByHour);
                        DB.AddParameterWithValue(cmd, "P_EstimatedEndTime", booking.EstimatedEndTime);
                        // This replaces the empty list created before the call, so an exception
                        // before this line leaves nothing to return.
                        result = DB.DbGetList<QuoteModel>(cmd);
                    });
                    // Commit happens only once the callback has finished reading the quote rows.
                    tran.Commit();
                    return result;
                }
                catch (Exception)
                {
                    // Unlike the lookup methods, this path rolls back and rethrows without logging
                    // the command error.
                    tran.Rollback();
                    throw;
                }

            }).ConfigureAwait(false);
        }
    }
}
