/*
 * Saves a customer booking and its related rows in one database transaction, running the
 * synchronous command work on a thread-pool thread. The booking row is written first, and its
 * returned id is stored back on the model so every later command can reference it. Booking points,
 * passengers and the passenger-to-booking link follow, along with extension, request, discount,
 * miscellaneous and reject-reason updates. One command variable is disposed and rebuilt for each
 * stored procedure. Any exception rolls back the whole set of writes, is logged with the failing
 * command, and is rethrown to the caller.
 */
using System;
using System.Data.SqlTypes;
using System.Net.Http.Headers;
using System.Net.Mail;
using System.Threading.Tasks;
using SLib.TDData.Core;
using JalneNia.CommonClasses;
using JalneNia.CustomerBookingAPI.Models;
using JalneNia.DatabaseProvider;
using IO = System.IO;
using NET = System.Net.Http;

namespace JalneNia.CustomerBookingAPI.DataProvider
{
    /// <summary>
    /// Web API Data provider wrapper class
    /// </summary>
    public partial class WebAPIDataProvider : IJalneNiaAPIDataProvider, IJalneNiaAPIAuthRepository
    {
        #region Save Booking

        /// <summary>
        /// Awaiting this method completes once every write has committed. Any failure, including a
        /// null booking, surfaces as an exception from the awaited task. The model is changed in
        /// place: booking.Id, each booking point's Id and each passenger's Id receive the ids
        /// returned by the database.
        /// </summary>
        public async Task SaveBooking(BookingModel booking)
        {
            // Task.Run moves the blocking database calls off the caller's thread, and
            // ConfigureAwait(false) stops the continuation from resuming on a captured
            // synchronization context.
            await Task.Run(() =>
            {
                // This check runs before the transaction is opened, so a null booking needs no
                // rollback. The thrown exception faults the task and reaches the caller at the
                // await.
                if (booking == null) { throw new ArgumentNullException("CreateBookingModel is Empty"); }
                // cmd starts as null so that the finally block can tell whether any command was
                // ever created.
                ITDCommand cmd = null;
                // Every command below is created against this transaction, so either all of the
                // booking's rows are committed together or none are.
                ITDTransaction tran = DB.BeginTransaction(false);
                try
                {
                    // The first point whose type is 1 supplies the booking-level suburb at
                    // P_RefSuburb. If the point list is null or has no such point, bookingOrigin
                    // is null and that parameter is sent as null.
                    var bookingOrigin = booking.BookingPointList?.Find(o => o.RefBookingPointType == 1L);
                    cmd = DB.CreateCommand("CustomerAPI_Booking_IU", "@P_Result", tran);
                    DB.AddParameter(cmd, "P_Id", DBType.Int64).Value = booking.Id;
                    // Columns that this API does not fill are passed explicitly as null.
                    DB.AddParameter(cmd, "P_RefBookingEvent", DBType.Int64).Value = null;
                    // The booking type, initial status, charge status and driver pay status are
                    // fixed literals here rather than values taken from the model.
                    DB.AddParameter(cmd, "P_RefBookingType", DBType.Int64).Value = 1L;
                    DB.AddParameter(cmd, "P_RefClient", DBType.Int64).Value = booking.RefClient;
                    DB.AddParameter(cmd, "P_RefPort", DBType.Int64).Value = booking.RefPort;
                    DB.AddParameter(cmd, "P_RefVehicleTypeRequest", DBType.Int64).Value = booking.RefVehicleTypeRequest;
                    DB.AddParameter(cmd, "P_RefVehicleRequest", DBType.Int64).Value = null;
                    DB.AddParameter(cmd, "P_RefChauffeurRequest", DBType.Int64).Value = null;
                    DB.AddParameter(cmd, "P_RefChauffeur", DBType.Int64).Value = null;
                    DB.AddParameter(cmd, "P_RefBookingStatus", DBType.Int64).Value = 1L;
                    DB.AddParameter(cmd, "P_RefContact", DBType.Int64).Value = booking.UserId;
                    DB.AddParameter(cmd, "P_BookingNumber", DBType.String).Value = booking.BookingNumber;
                    DB.AddParameter(cmd, "P_RefSupplier", DBType.Int64).Value = null;
                    DB.AddParameter(cmd, "P_NoOfPax", DBType.Int64).Value = booking.NoOfPax;
                    // .Date drops the time of day, so only the calendar date of BookingDate is
                    // stored.
                    DB.AddParameter(cmd, "P_BookingDate", DBType.Date).Value = booking.BookingDate.Date;
                    DB.AddParameter(cmd, "P_NoOfBags", DBType.Int32).Value = booking.NoOfBags;
                    DB.AddParameter(cmd, "P_CostOffload", DBType.Decimal).Value = null;
                    DB.AddParameter(cmd, "P_QuoteToClient", DBType.Double).Value = booking.QuoteToClient;
                    DB.AddParameter(cmd, "P_ChauffeurInstructions", DBType.String).Value = booking.ChauffeurInstructions;
                    DB.AddParameter(cmd, "P_DispatchInstructions", DBType.String).Value = null;
                    DB.AddParameter(cmd, "P_AdminInstructions", DBType.String).Value = null;
                    DB.AddParameter(cmd, "P_NoOFStops", DBType.Int32).Value = booking.NoOfStops;
                    DB.AddParameter(cmd, "P_ClientInstructions", DBType.String).Value = null;
                    DB.AddParameter(cmd, "P_CheckedBaggage", DBType.Boolean).Value = booking.CheckedBaggage;
                    DB.AddParameter(cmd, "P_RefBookingSource", DBType.Int64).Value = booking.BookingSourceId;
                    DB.AddParameter(cmd, "P_EmailToClient", DBType.Boolean).Value = 0;
                    DB.AddParameter(cmd, "P_EmailToPassenger", DBType.Boolean).Value = 0;
                    DB.AddParameter(cmd, "P_EmailToSupplier", DBType.Boolean).Value = 0;
                    DB.AddParameter(cmd, "P_EmailToOther", DBType.Boolean).Value = 0;
                    DB.AddParameter(cmd, "P_EmailExtra", DBType.String).Value = null;
                    DB.AddParameter(cmd, "P_ClientReferenceNo", DBType.String).Value = booking.ClientReferenceNo;
                    DB.AddParameter(cmd, "P_ContactRequester", DBType.String).Value = booking.ContactRequester;
                    DB.AddParameter(cmd, "P_ContactRequesterPhone", DBType.String).Value = booking.ContactRequesterPhone;
                    DB.AddParameter(cmd, "P_ContactRequesterEmail", DBType.String).Value = booking.ContactRequesterEmail;
                    DB.AddParameter(cmd, "P_RefUser", DBType.Int64).Value = UserId;
                    DB.AddParameter(cmd, "P_NoOfLegs", DBType.Int64).Value = booking.NoOfLegs;
                    DB.AddParameter(cmd, "P_IsQuote", DBType.Boolean).Value = booking.QuoteJob;
                    DB.AddParameter(cmd, "P_RefChargeStatus", DBType.Int64).Value = 3L;
                    DB.AddParameter(cmd, "P_BookingPaxEmail", DBType.String).Value = booking.BookingPaxEmail;
                    DB.AddParameter(cmd, "P_BookingPaxContact", DBType.String).Value = booking.BookingPaxContact;
                    DB.AddParameter(cmd, "P_RefModifiedUser", DBType.Int64).Value = null;
                    DB.AddParameter(cmd, "P_RefCreditCard", DBType.Int64).Value = booking.RefCreditCard;
                    DB.AddParameter(cmd, "P_BaseContractorCost", DBType.Decimal).Value = null;
                    DB.AddParameter(cmd, "P_DriverPayStatus", DBType.String).Value = "NC";
                    DB.AddParameter(cmd, "P_AppointmentDate", DBType.DateTime).Value = null;
                    DB.AddParameter(cmd, "P_RefCreditCardTransactionStatus", DBType.Int64).Value = null;
                    DB.AddParameter(cmd, "P_ClientReferenceNo1", DBType.String).Value = booking.ClientReferenceNo2 != null ? booking.ClientReferenceNo2 : null;
                    DB.AddParameter(cmd, "P_IsImported", DBType.Boolean).Value = 0;
                    DB.AddParameter(cmd, "P_PaxNameSign", DBType.String).Value = booking.PaxNameSign;
                    // The cast to long? is needed so that both branches of the conditional have
                    // one type. When no origin point exists, the result is null.
                    DB.AddParameter(cmd, "P_RefSuburb", DBType.Int64).Value = bookingOrigin != null ? bookingOrigin.RefSuburb : (long?)null;
                    DB.AddParameter(cmd, "P_RefRegionPort", DBType.Int64).Value = booking.RefRegionPort;
                    DB.AddParameter(cmd, "P_NoOfSuitcase", DBType.Int16).Value = 0;
                    // A booking that does not specify IsActive is saved as active.
                    DB.AddParameter(cmd, "P_IsActive", DBType.Boolean).Value = booking.IsActive ?? true;
                    DB.AddParameter(cmd, "P_OffloadRegoNumber", DBType.String).Value = null;
                    DB.AddParameter(cmd, "P_OffloadChaufferName", DBType.String).Value = null;
                    DB.AddParameter(cmd, "P_OffloadMobileNumber", DBType.String).Value = null;
                    DB.AddParameter(cmd, "P_RefFocVehicleType", DBType.Int64).Value = null;
                    DB.AddParameter(cmd, "P_TotalDistance", DBType.Int32).Value = booking.TotalDistance;
                    DB.AddParameter(cmd, "P_RefCopyBooking", DBType.Int64).Value = null;
                    DB.AddParameter(cmd, "P_IsLevyApplied", DBType.Boolean).Value = booking.IsLevyApplied;
                    DB.AddParameter(cmd, "P_LevyAmount", DBType.Decimal).Value = booking.LevyAmount;
                    DB.AddParameter(cmd, "P_IsReturnBooking", DBType.Boolean).Value = booking.IsReturnBooking;
                    DB.AddParameter(cmd, "P_ReferenceBookingNumber", DBType.String).Value = booking.ReferenceBookingNumber;
                    DB.AddParameter(cmd, "P_NoOfCarryOn", DBType.Int32).Value = booking.NoOfCarryOn;
                    // The returned parameter object is kept so that its output value can be read
                    // after execution.
                    var bookingId = DB.AddParameter(cmd, "P_Result", DBType.Int64, System.Data.ParameterDirection.Output);
                    cmd.ExecuteNonQuery();

                    // booking.Id is overwritten with the procedure's output. For example, a new
                    // booking sent with Id 0 that comes back with 5012 makes every later command
                    // link to 5012.
                    booking.Id = Convert.ToInt64(bookingId.Value);

                    // Points are written only when the list has entries. A null or empty list
                    // skips straight to passengers.
                    if (booking.BookingPointList != null && booking.BookingPointList.Count > 0)
                    {
                        // The booking command is disposed before cmd is reassigned, so that only
                        // the command currently in use is left for the finally block.
                        cmd.Dispose();
                        cmd = DB.CreateCommand("CustomerAPI_BookingPoint_IU", "P_Result", tran);
                        // The parameters are declared once, without values, and are then refilled
                        // for each point by SetParameter inside the loop. This means the same
                        // command object is executed once per point.
                        DB.AddParameter(cmd, "P_Id", DBType.Int64);
                        DB.AddParameter(cmd, "P_RefBooking", DBType.Int64);
                        DB.AddParameter(cmd, "P_RefBookingPointType", DBType.Int64);
                        DB.AddParameter(cmd, "P_RefSuburb", DBType.Int64);
                        DB.AddParameter(cmd, "P_RefFacility", DBType.Int64);
                        DB.AddParameter(cmd, "P_IsActive", DBType.Boolean);
                        DB.AddParameter(cmd, "P_FlightNo", DBType.String);
                        DB.AddParameter(cmd, "P_AddressLine", DBType.String);
                        DB.AddParameter(cmd, "P_AddressDescription", DBType.String);
                        DB.AddParameter(cmd, "P_PhoneNo", DBType.String);
                        DB.AddParameter(cmd, "P_ETA", DBType.DateTime);
                        DB.AddParameter(cmd, "P_SpecialInstructions", DBType.String);
                        DB.AddParameter(cmd, "P_Latitude", DBType.Double);
                        DB.AddParameter(cmd, "P_Longitude", DBType.Double);
                        DB.AddParameter(cmd, "P_LegNo", DBType.Int32);
                        DB.AddParameter(cmd, "P_RefUser", DBType.Int64);
                        DB.AddParameter(cmd, "P_SuburbName", DBType.String);
                        DB.AddParameter(cmd, "P_RefFacilityMeetingPoint", DBType.Int64); // facility meeting point
                        DB.AddParameter(cmd, "P_RefVehicleType", DBType.Int64);
                        DB.AddParameter(cmd, "P_RefPort", DBType.Int64);
                        DB.AddParameter(cmd, "P_RefContact", DBType.Int64);
                        DB.AddParameter(cmd, "P_AsDirected", DBType.Boolean);
                        DB.AddParameter(cmd, "P_EstimatedEndTime", DBType.DateTime);
                        DB.AddParameter(cmd, "P_RefTravelClass", DBType.Int64);
                        // The single output parameter is read again after each execution to pick
                        // up that point's id.
                        var bookingPointId = DB.AddParameter(cmd, "P_Result", DBType.Int64, System.Data.ParameterDirection.Output);

                        foreach (var bookingPoint in booking.BookingPointList)
                        {
                            // A negative point id is sent as null. For example, a point with Id -1
                            // is passed with no id, and the id returned in P_Result then replaces
                            // the -1.
                            DB.SetParameter(cmd, "P_Id", bookingPoint.Id < 0 ? null : bookingPoint.Id);
                            DB.SetParameter(cmd, "P_RefBooking", booking.Id);
                            DB.SetParameter(cmd, "P_RefBookingPointType", bookingPoint.RefBookingPointType);
                            DB.SetParameter(cmd, "P_RefSuburb", bookingPoint.RefSuburb);
                            DB.SetParameter(cmd, "P_RefFacility", bookingPoint.RefFacility);
                            DB.SetParameter(cmd, "P_IsActive", bookingPoint.IsActive);
                            DB.SetParameter(cmd, "P_FlightNo", bookingPoint.FlightNo);
                            DB.SetParameter(cmd, "P_AddressLine", bookingPoint.AddressLine);
                            DB.SetParameter(cmd, "P_AddressDescription", bookingPoint.AddressDescription);
                            DB.SetParameter(cmd, "P_PhoneNo", bookingPoint.PhoneNo);
                            DB.SetParameter(cmd, "P_ETA", bookingPoint.ETA);
                            DB.SetParameter(cmd, "P_SpecialInstructions", bookingPoint.SpecialInstructions);
                            DB.SetParameter(cmd, "P_Latitude", bookingPoint.Latitude);
                            DB.SetParameter(cmd, "P_Longitude", bookingPoint.Longitude);
                            DB.SetParameter(cmd, "P_LegNo", bookingPoint.LegNo);
                            DB.SetParameter(cmd, "P_RefUser", UserId);
                            DB.SetParameter(cmd, "P_SuburbName", bookingPoint.Suburb);
                            DB.SetParameter(cmd, "P_RefFacilityMeetingPoint", null);
                            // The vehicle type, port, contact, as-directed flag and estimated end
                            // time come from the booking, so every point receives the same values
                            // for these.
                            DB.SetParameter(cmd, "P_RefVehicleType", booking.RefVehicleTypeRequest);
                            DB.SetParameter(cmd, "P_RefPort", booking.RefPort);
                            DB.SetParameter(cmd, "P_RefContact", booking.UserId);
                            DB.SetParameter(cmd, "P_AsDirected", booking.BookByHour);
                            DB.SetParameter(cmd, "P_EstimatedEndTime", booking.EstimatedEndTime);
                            DB.SetParameter(cmd, "P_RefTravelClass", bookingPoint.RefTravelClass);
                            cmd.ExecuteNonQuery();
                            // The returned id is written back to the point model so that callers
                            // see the stored id.
                            bookingPoint.Id = Convert.ToInt64(bookingPointId.Value);

                            // The region update runs only for points of type 1 and only when
                            // EtgFlag is set. It runs once for each such point in the list.
                            if (bookingPoint.RefBookingPointType == 1L && booking.EtgFlag)
                            {
                                // This command is created on the same transaction, so it rolls
                                // back with the rest if a later step fails.
                                DB.ExecuteTDCommand(DB.CreateCommand("BookingRegion_U", string.Empty, tran), (cmdBR) =>
                                {
                                    DB.AddParameter(cmdBR, "P_BookingId", DBType.Int64).Value = booking.Id;
                                    DB.AddParameter(cmdBR, "P_PortId", DBType.Int64).Value = booking.RefPort;
                                    DB.AddParameter(cmdBR, "P_SuburbId", DBType.Int64).Value = bookingPoint.RefSuburb;
                                    DB.AddParameter(cmdBR, "P_RefUser", DBType.Int64).Value = UserId;
                                    cmdBR.ExecuteNonQuery();
                                });
                            }
                        }

                    }

                    var delimitedpassengerId = string.Empty;
                    if (booking.BookingPassengerList != null && booking.BookingPassengerList.Count > 0)
                    {
                        cmd.Dispose();
                        cmd = DB.CreateCommand("Passenger_IU", string.Empty, tran);
                        // These parameter names carry an @ prefix, unlike the point and booking
                        // commands. The names are passed exactly as written to AddParameter and
                        // SetParameter.
                        DB.AddParameter(cmd, "@P_ID", DBType.Int64);
                        DB.AddParameter(cmd, "@P_RefClient", DBType.Int64);
                        DB.AddParameter(cmd, "@P_RefVehicleType", DBType.Int64);
                        DB.AddParameter(cmd, "@P_RefChauffeur", DBType.Int64);
                        DB.AddParameter(cmd, "@P_RefPassengerPriority", DBType.Int64);
                        DB.AddParameter(cmd, "@P_RefPassengerSensitivityLevel", DBType.Int64);
                        DB.AddParameter(cmd, "@P_RefContactTitle", DBType.Int64);
                        DB.AddParameter(cmd, "@P_Code", DBType.String);
                        DB.AddParameter(cmd, "@P_StartDate", DBType.DateTime);
                        DB.AddParameter(cmd, "@P_IsActive", DBType.Boolean);
                        DB.AddParameter(cmd, "@P_FirstName", DBType.String);
                        DB.AddParameter(cmd, "@P_LastName", DBType.String);
                        DB.AddParameter(cmd, "@P_IsPermanent", DBType.Boolean);
                        DB.AddParameter(cmd, "@P_PhoneNo", DBType.String);
                        DB.AddParameter(cmd, "@P_Email", DBType.String);
                        DB.AddParameter(cmd, "@P_SpecialInstructions", DBType.String);
                        DB.AddParameter(cmd, "@P_RefUser", DBType.Int64);
                        DB.AddParameter(cmd, "@P_IsFrequentFlyer", DBType.Boolean);
                        DB.AddParameter(cmd, "@P_RefContact", DBType.Int64);
                        DB.AddParameter(cmd, "@P_RefSensitivityLevel", DBType.Int64);
                        DB.AddParameter(cmd, "@P_IsUnder18", DBType.Boolean);
                        var passengerId = DB.AddParameter(cmd, "@P_Result", DBType.Int64, System.Data.ParameterDirection.Output);

                        // Each passenger row is saved separately. Its returned id is collected
                        // into a tilde-delimited list that is used afterwards to link the
                        // passengers to the booking in one call.
                        foreach (var bookingPassenger in booking.BookingPassengerList)
                        {
                            // The passenger's RefPassenger is sent as the row id, and the id
                            // returned in P_Result becomes bookingPassenger.Id.
                            DB.SetParameter(cmd, "@P_ID", bookingPassenger.RefPassenger);
                            DB.SetParameter(cmd, "@P_RefClient", bookingPassenger.RefClient);
                            DB.SetParameter(cmd, "@P_RefVehicleType", null);
                            DB.SetParameter(cmd, "@P_RefChauffeur", null);
                            DB.SetParameter(cmd, "@P_RefPassengerPriority", null);
                            DB.SetParameter(cmd, "@P_RefPassengerSensitivityLevel", null);
                            DB.SetParameter(cmd, "@P_RefContactTitle", bookingPassenger.RefContactTitle);
                            DB.SetParameter(cmd, "@P_Code", bookingPassenger.MemberId);
                            // DateTime.Now is local server time and is read again for each
                            // passenger, so start dates can differ slightly within one booking.
                            DB.SetParameter(cmd, "@P_StartDate", DateTime.Now);
                            DB.SetParameter(cmd, "@P_IsActive", 1);
                            // FirstName and LastName must be non-null, because ToUpper on null
                            // throws. That exception rolls back the booking and any points already
                            // written. ToUpper uses the current culture.
                            DB.SetParameter(cmd, "@P_FirstName", bookingPassenger.FirstName.ToUpper());
                            DB.SetParameter(cmd, "@P_LastName", bookingPassenger.LastName.ToUpper());
                            DB.SetParameter(cmd, "@P_IsPermanent", 0);
                            DB.SetParameter(cmd, "@P_PhoneNo", bookingPassenger.PhoneNo);
                            DB.SetParameter(cmd, "@P_Email", bookingPassenger.Email);
                            DB.SetParameter(cmd, "@P_SpecialInstructions", null);
                            DB.SetParameter(cmd, "@P_RefUser", UserId);
                            DB.SetParameter(cmd, "@P_IsFrequentFlyer", 0);
                            DB.SetParameter(cmd, "@P_RefContact", booking.UserId);
                            DB.SetParameter(cmd, "@P_RefSensitivityLevel", null);
                            DB.SetParameter(cmd, "@P_IsUnder18", 0);
                            cmd.ExecuteNonQuery();
                            bookingPassenger.Id = Convert.ToInt64(passengerId.Value);
                            // A separator is added before each id. For example, passengers saved
                            // as 12 and then 15 build the string "~12~15".
                            delimitedpassengerId += "~" + bookingPassenger.Id;
                        }

                        cmd.Dispose();
                        // This call links the collected passenger ids to the booking once all
                        // passengers are saved.
                        cmd = DB.CreateCommand("BookingPassenger_IU", string.Empty, tran);
                        DB.AddParameter(cmd, "P_RefBooking", DBType.Int64).Value = booking.Id;
                        // A closing tilde is appended when at least one id was collected, which
                        // turns "~12~15" into "~12~15~" so that every id is enclosed by
                        // separators.
                        if (!string.IsNullOrEmpty(delimitedpassengerId)) { delimitedpassengerId += "~"; }
                        DB.AddParameter(cmd, "P_PassengerIdList", DBType.String).Value = delimitedpassengerId;
                        DB.AddParameter(cmd, "P_RefUser", DBType.Int64).Value = UserId;
                        cmd.ExecuteNonQuery();
                    }

                    if (booking.Id > 0)
                    {
                        cmd.Dispose();
                        cmd = DB.CreateCommand("CustomerAPI_BookingExtension_IU", string.Empty, tran);
                        DB.AddParameter(cmd, "P_RefBooking", DBType.Int64).Value = booking.Id;
                        DB.AddParameter(cmd, "P_RefCostCenter", DBType.Int64).Value = booking.CostCenterId;
                        DB.AddParameter(cmd, "P_AsDirected", DBType.Boolean).Value = booking.BookByHour;
                        DB.AddParameter(cmd, "P_RefUser", DBType.Int64).Value = UserId;
                        cmd.ExecuteNonQuery();
                    }

                    // Unlike the steps around it, the request update runs whatever booking.Id is.
                    // delimitedRequestId is passed through from the model unchanged.
                    cmd.Dispose();
                    cmd = DB.CreateCommand("CustomerAPI_BookingRequest_IU", string.Empty, tran);
                    DB.AddParameter(cmd, "P_RefBooking", DBType.Int64).Value = booking.Id;
                    DB.AddParameter(cmd, "P_RequestIdList", DBType.String).Value = booking.delimitedRequestId;
                    DB.AddParameter(cmd, "P_AsDirected", DBType.Boolean).Value = booking.BookByHour;
                    DB.AddParameter(cmd, "P_RefUser", DBType.Int64).Value = UserId;
                    cmd.ExecuteNonQuery();

                    // A discount row is written only when a voucher object is present, its id is
                    // positive and the booking has a positive id. A null Discount is
                    // short-circuited before its Id is read.
                    if (booking.Discount != null && booking.Discount.Id > 0 && booking.Id > 0)
                    {
                        cmd.Dispose();
                        cmd = DB.CreateCommand("CustomerAPI_Discount_IU", string.Empty, tran);
                        DB.AddParameter(cmd, "P_RefBooking", DBType.Int64).Value = booking.Id;
                        DB.AddParameter(cmd, "P_VoucherId", DBType.Int64).Value = booking.Discount.Id;
                        DB.AddParameter(cmd, "P_RefUser", DBType.Int64).Value = UserId;
                        cmd.ExecuteNonQuery();
                    }

                    // This step runs for every booking. It passes the passenger string in its
                    // final form, either empty or tilde-enclosed such as "~12~15~".
                    cmd.Dispose();
                    cmd = DB.CreateCommand("ApiBookingMisc_U", string.Empty, tran);
                    DB.AddParameter(cmd, "P_BookingId", DBType.Int64).Value = booking.Id;
                    DB.AddParameter(cmd, "P_RefPassenger", DBType.String).Value = delimitedpassengerId;
                    DB.AddParameter(cmd, "P_Port", DBType.Int64).Value = booking.RefPort;
                    DB.AddParameter(cmd, "P_RefCreditCard", DBType.Int64).Value = booking.RefCreditCard;
                    DB.AddParameter(cmd, "P_RefUser", DBType.Int64).Value = UserId;
                    cmd.ExecuteNonQuery();

                    if (booking.Id > 0)
                    {
                        //update booking reject reason to NULL
                        cmd.Dispose();
                        cmd = DB.CreateCommand("BookingRejectReason_IUD", string.Empty, tran);
                        DB.AddParameter(cmd, "P_BookingId", DBType.Int64).Value = booking.Id;
                        DB.AddParameter(cmd, "P_RejectReason", DBType.Int64).Value = null;
                        DB.AddParameter(cmd, "P_ChargeStatus", DBType.Int64).Value = 3L;
                        cmd.ExecuteNonQuery();
                    }

                    // The commit is reached only after every command above has executed without
                    // throwing.
                    tran.Commit();
                }
                catch (Exception ex)
                {
                    tran.Rollback();
                    // cmd is the command that was current when the exception occurred, so the log
                    // refers to the step that failed.
                    DBManager.LogCommandError("Save Booking", ex, cmd, m_Log);
                    // A bare throw rethrows the original exception with its stack trace, which
                    // faults the task and reaches the awaiting caller.
                    throw;
                }
                finally
                {
                    if (cmd != null)
                    {
                        // Earlier commands were disposed before each reassignment, so this
                        // releases only the last command created.
                        cmd.Dispose();
                    }
                }
            }).ConfigureAwait(false);
        }
        #endregion
    }
}
