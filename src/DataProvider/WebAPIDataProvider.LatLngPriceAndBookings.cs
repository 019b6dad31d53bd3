/*
 * Reads quote and booking data through stored procedures, each public method running its calls in
 * one database transaction on a background task. The quote method reverse-geocodes each stop's
 * coordinates with the service set in the parameter settings, maps the address to a suburb id,
 * then sends a tilde-delimited list of suburb ids (start, stops, end) with the booking fields to
 * the quote procedure. The booking readers fetch a parent record or list, then fill child lists
 * with further calls keyed by booking id. An exception rolls back and is rethrown; a normal finish
 * commits.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using JalneNia.CommonClasses;
using JalneNia.CustomerBookingAPI.Models;
using JalneNia.CustomerBookingAPI.Models.BodyModels;
using JalneNia.DatabaseProvider;
using SLib.TDData.Core;

namespace JalneNia.CustomerBookingAPI.DataProvider
{
    public partial class WebAPIDataProvider : IJalneNiaAPIDataProvider, IJalneNiaAPIAuthRepository
    {
        /// <summary>
        /// Gets quotes from procedure CustomerAPI_GetQuote_S; the suburb of each stop is looked up from its latitude and longitude.
        /// </summary>
        public async Task<List<QuoteModel>> GetBookingPriceByLatLngStop(GetQuoteByLatLngRequestModel booking)
        {
            // The async lambda makes Task.Run return the inner task's result, so callers await the
            // quote list directly; ConfigureAwait(false) lets the continuation run without the
            // caller's synchronization context.
            return await Task.Run(async () =>
            {
                // Both settings are read before the transaction opens. Find returns null when no
                // parameter has the name, so a missing setting throws on .Value here, outside the
                // try block, before any transaction exists.
                var uiSettings = await GetParameters();
                var hereMapApiUrl = uiSettings.Find(o => o.Name.ToUpper() == "HEREMAP.REVERSEGEOCODE").Value;
                var apiKey = uiSettings.Find(o => o.Name.ToUpper() == "HEREMAP.APIKEY").Value;
                // Every query below, including the per-stop suburb lookups, runs in this one
                // transaction, which is committed only after the quote procedure returns.
                var tdTran = DB.BeginTransaction(true);
                try
                {
                    int value;
                    // A bare numeric vehicle type id is wrapped in tildes to match the delimited
                    // list the procedure takes, so "5" becomes "~5~"; a value that does not parse,
                    // such as "~3~5~", is passed unchanged.
                    if (int.TryParse(booking.RefVehicleTypeRequest, out value))
                        booking.RefVehicleTypeRequest = $"~{booking.RefVehicleTypeRequest}~";
                    // Seeded with a leading tilde so that each appended id closes with its own
                    // tilde, giving the form ~a~b~c~.
                    var bookingPoints = "~";
                    // Every point is geocoded and matched, whatever its type, before start and end
                    // are checked, so one unresolved coordinate aborts the whole quote with an
                    // exception and rollback even if that point would not be used in the route.
                    booking.LocationBookingPointList.ForEach(bpl =>
                    {
                        // Only the first address returned is used; an empty result throws with the
                        // coordinates in the message.
                        var location = Utils.GetAddressFromGPS(hereMapApiUrl, apiKey, bpl.Latitude, bpl.Longitude, 100, 5).FirstOrDefault()
                            ?? throw new Exception($"Location could not be fetched from the provided coordinates: {bpl.Latitude},{bpl.Longitude}");
                        // The suburb is matched by the geocoded suburb name and state, and only
                        // the first matching row's id is kept; it is written back onto the request
                        // point, so the caller's model is changed.
                        DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_Suburb_S", string.Empty, tdTran), cmd =>
                        {
                            DB.AddParameterWithValue(cmd, "P_DescriptionFilter", location.Suburb);
                            DB.AddParameterWithValue(cmd, "P_StateFilter", location.State);
                            var suburb = DB.DbGetList<Suburb>(cmd).FirstOrDefault() ?? throw new Exception($"No Matching suburbs found {location.Suburb}");
                            bpl.RefSuburb = suburb.Id;
                        });
                    });
                    // Point type 1 is the start and type 2 the end; if several points share a
                    // type, only the first in the list is used.
                    var startPoint = booking.LocationBookingPointList.FirstOrDefault(bp => bp.RefBookingPointType == 1L);
                    var endPoint = booking.LocationBookingPointList.FirstOrDefault(bp => bp.RefBookingPointType == 2L);
                    // A request without both a start and an end returns null rather than throwing,
                    // after rolling back the suburb lookups.
                    if (startPoint == null || endPoint == null)
                    {
                        tdTran.Rollback();
                        return null;
                    }
                    // Type 3 points are the intermediate stops, sorted by LegNo; points of any
                    // other type are left out of the route string.
                    List<LocationBookingPointModel> list = new List<LocationBookingPointModel>(booking.LocationBookingPointList.Where(bp => bp.RefBookingPointType == 3L).OrderBy(bp => bp.LegNo).ToList());
                    List<LocationBookingPointModel> pointList = new List<LocationBookingPointModel>()
                    {
                        startPoint
                    };
                    pointList.AddRange(list);
                    pointList.Add(endPoint);
                    // Worked example: start suburb 10, stops 20 then 30, end 40 give
                    // "~10~20~30~40~".
                    pointList.ForEach(bp => bookingPoints += $"{bp.RefSuburb}~");
                    var data = new List<QuoteModel>();
                    // The logged statement mirrors the procedure call below; the booking API key
                    // appears only as *** and the start facility is written as NULL, matching the
                    // null parameter passed.
                    if (m_Log.IsDebugEnabled)
                        m_Log.Debug(string.Format(" getquotee by latlngg  EXEC CustomerAPI_GetQuote_S @P_BookingId = {0}, @P_ClientId = {1}, @P_PortId = {2}, @P_VehicleTypeDelimitedIds = '{3}', @P_BookingDate = '{4}', @P_BookingPointInfo = '{5}', @P_RefFacilityOfStartPoint = {6}, @P_NoOfStops = {7}, @P_BookingStartTime = '{8}', @P_BookingEndTime = '{9}', @P_TotalDistance = {10}, @P_NoOfPax = {11}, @P_UserId = {12}, @P_BookingApiKey = '{13}', @P_AsDirected = {14}, @P_EstimatedEndTime = '{15}'", booking.Id.HasValue ? booking.Id.Value.ToString() : "NULL", booking.RefClient.HasValue ? booking.RefClient.Value.ToString() : "NULL", booking.RefPort.HasValue ? booking.RefPort.Value.ToString() : "NULL", booking.RefVehicleTypeRequest ?? string.Empty, booking.BookingDate.ToString("yyyy-MM-ddTHH:mm:ss") ?? "NULL", bookingPoints ?? "NULL", "NULL", booking.NoOfStops.HasValue ? booking.NoOfStops.Value.ToString() : "NULL", startPoint.ETA.HasValue ? startPoint.ETA.Value.ToString("yyyy-MM-ddTHH:mm:ss") : "NULL", endPoint.ETA.HasValue ? endPoint.ETA.Value.ToString("yyyy-MM-ddTHH:mm:ss") : "NULL", booking.TotalDistance.HasValue ? booking.TotalDistance.Value.ToString() : "NULL", booking.NoOfPax.ToString() ?? "NULL", UserId, booking.BookingApiKey != null ? "***" : "NULL", booking.BookByHour.ToString() ?? "NULL", booking.EstimatedEndTime.HasValue ? booking.EstimatedEndTime.Value.ToString("yyyy-MM-ddTHH:mm:ss") : "NULL"));
                    DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_GetQuote_S", string.Empty, tdTran), cmd =>
                    {
                        DB.AddParameterWithValue(cmd, "P_BookingId", booking.Id);
                        DB.AddParameterWithValue(cmd, "P_ClientId", booking.RefClient);
                        DB.AddParameterWithValue(cmd, "P_PortId", booking.RefPort);
                        DB.AddParameterWithValue(cmd, "P_VehicleTypeDelimitedIds", booking.RefVehicleTypeRequest ?? string.Empty);
                        DB.AddParameterWithValue(cmd, "P_BookingDate", booking.BookingDate);
                        DB.AddParameterWithValue(cmd, "P_BookingPointInfo", bookingPoints);
                        // No start facility is supplied for coordinate-based quotes.
                        DB.AddParameterWithValue(cmd, "P_RefFacilityOfStartPoint", null);
                        DB.AddParameterWithValue(cmd, "P_NoOfStops", booking.NoOfStops);
                        // Start and end times come from the ETA of the chosen start and end
                        // points, not from a booking-level field.
                        DB.AddParameterWithValue(cmd, "P_BookingStartTime", startPoint.ETA);
                        DB.AddParameterWithValue(cmd, "P_BookingEndTime", endPoint.ETA);
                        DB.AddParameterWithValue(cmd, "P_TotalDistance", booking.TotalDistance);
                        DB.AddParameterWithValue(cmd, "P_NoOfPax", booking.NoOfPax);
                        DB.AddParameterWithValue(cmd, "P_UserId", UserId);
                        DB.AddParameterWithValue(cmd, "P_BookingApiKey", booking.BookingApiKey);
                        DB.AddParameterWithValue(cmd, "P_AsDirected", booking.BookByHour);
                        DB.AddParameterWithValue(cmd, "P_EstimatedEndTime", booking.EstimatedEndTime);
                        data = DB.DbGetList<QuoteModel>(cmd);
                    });
                    // Commits the transaction that the suburb lookups and the quote call shared.
                    tdTran.Commit();
                    return data;
                }
                catch (Exception)
                {
                    // Any failure, including geocoding or suburb-matching exceptions thrown inside
                    // the ForEach, is rolled back and rethrown with its original stack.
                    tdTran.Rollback();
                    throw;
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets a booking from procedure CustomerAPI_Booking_S together with its client, discount, points, passengers, requests and sundries.
        /// </summary>
        public async Task<BookingModel> GetBooking(long? bookingId, string bookingNumber, string bookingApiKey)
        {
            // Runs synchronously on a pool thread; all seven procedure calls share one
            // transaction, so the booking and its child lists are read together.
            return await Task.Run(() =>
            {
                var tdTran = DB.BeginTransaction(true);
                try
                {
                    // The empty model is replaced by the procedure's result, and the null check
                    // below allows for that result being null when no booking matches.
                    BookingModel data = new BookingModel();
                    DB.ExecuteTDCommand(
                        DB.CreateCommand("CustomerAPI_Booking_S", string.Empty, tdTran),
                        cmd =>
                        {
                            DB.AddParameter(cmd, "P_Id", DBType.Int64).Value = bookingId;
                            DB.AddParameter(cmd, "P_BookingNumber", DBType.String).Value = bookingNumber;
                            DB.AddParameter(cmd, "P_BookingApiKey", DBType.String).Value = bookingApiKey;
                            data = DB.DbGetObject<BookingModel>(cmd);
                        });
                    // Child records are loaded only for a found booking; otherwise the transaction
                    // is still committed and null is returned.
                    if (data != null)
                    {
                        DB.ExecuteTDCommand(
                            DB.CreateCommand("BookingAPI_Client_S", string.Empty, tdTran),
                            cmd =>
                            {
                                // The client is looked up by the booking's RefClient, while every
                                // later query is keyed by the booking's own Id.
                                DB.AddParameter(cmd, "P_Id", DBType.Int64).Value = data.RefClient;
                                data.Client = DB.DbGetObject<ClientModel>(cmd);
                            });
                        DB.ExecuteTDCommand(
                            DB.CreateCommand("CustomerAPI_BookingDiscount_S", string.Empty, tdTran),
                            cmd =>
                            {
                                DB.AddParameter(cmd, "P_BookingId", DBType.Int64).Value = data.Id;
                                data.Discount = DB.DbGetObject<DiscountModel>(cmd);
                            });
                        DB.ExecuteTDCommand(
                            DB.CreateCommand("BookingAPI_BookingPoint_S", string.Empty, tdTran),
                            cmd =>
                            {
                                DB.AddParameter(cmd, "P_BookingId", DBType.Int64).Value = data.Id;
                                data.BookingPointList = DB.DbGetList<BookingPointModel>(cmd);
                            });
                        DB.ExecuteTDCommand(
                            DB.CreateCommand("BookingAPI_BookingPassenger_S", string.Empty, tdTran),
                            cmd =>
                            {
                                // The discount and point procedures take the id as P_BookingId,
                                // while the passenger, request and sundry procedures take it as
                                // P_RefBooking.
                                DB.AddParameter(cmd, "P_RefBooking", DBType.Int64).Value = data.Id;
                                data.BookingPassengerList = DB.DbGetList<BookingPassengerModel>(cmd);
                            });
                        DB.ExecuteTDCommand(
                            DB.CreateCommand("BookingAPI_BookingRequest_S", string.Empty, tdTran),
                            cmd =>
                            {
                                DB.AddParameter(cmd, "P_RefBooking", DBType.Int64).Value = data.Id;
                                data.BookingRequestList = DB.DbGetList<BookingRequestModel>(cmd);
                            });
                        DB.ExecuteTDCommand(
                            DB.CreateCommand("CustomerAPI_BookingSundry_S", string.Empty, tdTran),
                            cmd =>
                            {
                                DB.AddParameter(cmd, "P_RefBooking", DBType.Int64).Value = data.Id;
                                data.BookingSundryList = DB.DbGetList<BookingSundryListModel>(cmd);
                            });
                    }
                    // Commits only after every child list has been filled, so a failure in any
                    // child query discards the whole read.
                    tdTran.Commit();
                    return data;
                }
                catch (Exception)
                {
                    tdTran.Rollback();
                    throw;
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets a supplier's bookings from procedure BookingApiNew_SupplierBooking_S together with their points, passengers and requests.
        /// </summary>
        public async Task<List<SupplierBookingModel>> GetBookingsBySupplier(BookingsBySupplierBodyModel bookingsBySupplierBodyModel)
        {
            // Same transaction pattern as GetBooking, but with a parent list whose bookings each
            // get their own child queries.
            return await Task.Run(() =>
            {
                var tdTran = DB.BeginTransaction(true);
                try
                {
                    List<SupplierBookingModel> data = new List<SupplierBookingModel>();
                    DB.ExecuteTDCommand(
                        DB.CreateCommand("BookingApiNew_SupplierBooking_S", string.Empty, tdTran),
                        cmd =>
                        {
                            DB.AddParameter(cmd, "P_Code", DBType.String).Value = bookingsBySupplierBodyModel.SupplierCode;
                            DB.AddParameter(cmd, "P_SupplierPort", DBType.Int64).Value = bookingsBySupplierBodyModel.SupplierPort;
                            DB.AddParameter(cmd, "P_BookingApiKey", DBType.String).Value = bookingsBySupplierBodyModel.BookingApiKey;
                            // The current user id is sent as P_RefUser alongside the supplier
                            // code, port and API key from the request body.
                            DB.AddParameter(cmd, "P_RefUser", DBType.Int64).Value = UserId;
                            data = DB.DbGetList<SupplierBookingModel>(cmd);
                        });
                    // A null or empty list skips the child queries and is returned as is. Each
                    // booking adds three procedure calls, so four bookings make thirteen calls in
                    // total within the transaction.
                    if (data != null && data.Count > 0)
                    {
                        foreach (SupplierBookingModel booking in data)
                        {
                            DB.ExecuteTDCommand(
                                DB.CreateCommand("BookingAPI_SupplierBookingPoint_S", string.Empty, tdTran),
                                cmd =>
                                {
                                    // Children are keyed by the supplier model's BookingId and
                                    // fill that booking's lists in place inside the returned list.
                                    DB.AddParameter(cmd, "P_BookingId", DBType.Int64).Value = booking.BookingId;
                                    booking.BookingPointList = DB.DbGetList<SupplierBookingPointModel>(cmd);
                                });
                            DB.ExecuteTDCommand(
                                DB.CreateCommand("BookingAPI_SupplierBookingPassenger_S", string.Empty, tdTran),
                                cmd =>
                                {
                                    DB.AddParameter(cmd, "P_RefBooking", DBType.Int64).Value = booking.BookingId;
                                    booking.BookingPassengerList = DB.DbGetList<SupplierBookingPassengerModel>(cmd);
                                });
                            DB.ExecuteTDCommand(
                                DB.CreateCommand("BookingAPI_SupplierBookingRequest_S", string.Empty, tdTran),
                                cmd =>
                                {
                                    DB.AddParameter(cmd, "P_RefBooking", DBType.Int64).Value = booking.BookingId;
                                    booking.BookingRequestList = DB.DbGetList<SupplierBookingRequestModel>(cmd);
                                });
                        }
                    }
                    tdTran.Commit();
                    return data;
                }
                catch (Exception)
                {
                    // A failure in any booking's child query rolls back all reads and rethrows, so
                    // no partly filled list is returned.
                    tdTran.Rollback();
                    throw;
                }
            }).ConfigureAwait(false);
        }
    }
}
