/*
 * Saves an excess booking and the records attached to it inside one database transaction, running
 * the synchronous database calls on a thread-pool task. The booking row is written first, and its
 * stored procedure returns the booking id through an output parameter. That id is written back
 * onto the model and passed as the booking reference to most later procedures: booking points, the
 * passenger link, extension, request list, discount, miscellaneous data and charge status. All
 * steps share one command variable, and each command is disposed before it is replaced, so the
 * catch block can log the command that failed. Any exception rolls back the whole transaction and
 * is rethrown to the awaiting caller.
 */
using Microsoft.Owin.Security;
using Microsoft.Owin.Security.OAuth;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SLib.TDData.Core;
using System;
using System.Collections.Concurrent;
using System.Data;
using System.Net.Http;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Web;
using JalneNia.CustomerBookingAPI.Models;
using JalneNia.DatabaseProvider;

namespace JalneNia.CustomerBookingAPI.DataProvider
{
    public partial class WebAPIDataProvider : IJalneNiaAPIDataProvider, IJalneNiaAPIAuthRepository
    {
        /// <summary>
        /// Writes the booking and its points, passengers and related rows, then commits. Ids
        /// produced by the database are written back onto the passed model (booking.Id, each
        /// point's Id, each passenger's Id), so after the task completes the caller's objects
        /// reflect the saved rows. Nothing is committed unless every step succeeds.
        /// </summary>
        public async Task SaveExcessBooking(BookingModel booking)
        {
            // The database calls are synchronous, so they run inside Task.Run. Any exception
            // thrown in the delegate, including the null-argument check, is observed by the caller
            // when the returned task is awaited, not when SaveExcessBooking is called.
            await Task.Run(delegate
            {
                // The check runs inside the task, before a transaction is opened, so a null
                // booking never touches the database.
                if (booking == null)
                {
                    throw new ArgumentNullException("SaveExcessBooking is Empty");
                }

                // Starts as null so that the finally block and the error log both cope with a
                // failure that happens before the first command is created.
                ITDCommand itdcommand = null;
                // The transaction is opened outside the try block. Every command below is created
                // on this transaction, so all the writes commit or roll back together.
                ITDTransaction itdtransaction = DB.BeginTransaction(false);

                try
                {
                    // Pickup is the point with type 1. A null list, which the check on
                    // BookingPointList further down allows, gives no pickup, as does a list
                    // without one; that null is handled below.
                    BookingPointModel pickupPoint = booking.BookingPointList?.Find(o => o.RefBookingPointType == 1L);
                    // Upserts the main booking row. Its P_Result output parameter (added last)
                    // supplies the id that every dependent step below relies on.
                    itdcommand = DB.CreateCommand("CustomerAPI_ExcessBooking_IU", "@P_Result", itdtransaction);
                    // A positive Id is sent as is. Zero or a negative Id is sent as null. For
                    // example, Id 0 goes as null and Id 42 goes as 42.
                    itdcommand.DB.AddParameter(itdcommand, "P_Id", DBType.Int64).Value = booking.Id > 0 ? booking.Id : null;
                    itdcommand.DB.AddParameter(itdcommand, "P_RefBookingEvent", DBType.Int64).Value = null;
                    itdcommand.DB.AddParameter(itdcommand, "P_RefBookingType", DBType.Int64).Value = booking.RefBookingType;
                    itdcommand.DB.AddParameter(itdcommand, "P_RefClient", DBType.Int64).Value = booking.RefClient;
                    itdcommand.DB.AddParameter(itdcommand, "P_AccountNo", DBType.Int64).Value = booking.AccountNo;
                    itdcommand.DB.AddParameter(itdcommand, "P_RefPort", DBType.Int64).Value = booking.RefPort;
                    itdcommand.DB.AddParameter(itdcommand, "P_RefVehicleTypeRequest", DBType.Int64).Value = booking.RefVehicleTypeRequest;
                    itdcommand.DB.AddParameter(itdcommand, "P_RefVehicleRequest", DBType.Int64).Value = null;
                    itdcommand.DB.AddParameter(itdcommand, "P_RefChauffeurRequest", DBType.Int64).Value = null;
                    itdcommand.DB.AddParameter(itdcommand, "P_RefChauffeur", DBType.Int64).Value = null;
                    itdcommand.DB.AddParameter(itdcommand, "P_RefBookingStatus", DBType.Int64).Value = booking.RefBookingStatus;
                    itdcommand.DB.AddParameter(itdcommand, "P_RefContact", DBType.Int64).Value = booking.UserId;
                    itdcommand.DB.AddParameter(itdcommand, "P_BookingNumber", DBType.String).Value = booking.BookingNumber;
                    itdcommand.DB.AddParameter(itdcommand, "P_RefSupplier", DBType.Int64).Value = null;
                    itdcommand.DB.AddParameter(itdcommand, "P_NoOfPax", DBType.Int64).Value = booking.NoOfPax;
                    // Only the calendar date is sent. The time part of BookingDate is dropped, so
                    // 14:30 on a given day is stored as that day at midnight.
                    itdcommand.DB.AddParameter(itdcommand, "P_BookingDate", DBType.Date).Value = booking.BookingDate.Date;
                    itdcommand.DB.AddParameter(itdcommand, "P_NoOfBags", DBType.Int32).Value = booking.NoOfBags;
                    itdcommand.DB.AddParameter(itdcommand, "P_CostOffload", DBType.Double).Value = null;
                    // The excess amount on the model is what goes to the database as the client
                    // quote.
                    itdcommand.DB.AddParameter(itdcommand, "P_QuoteToClient", DBType.Double).Value = booking.ExcessAmount;
                    itdcommand.DB.AddParameter(itdcommand, "P_ChauffeurInstructions", DBType.String).Value = booking.ChauffeurInstructions;
                    itdcommand.DB.AddParameter(itdcommand, "P_DispatchInstructions", DBType.String).Value = null;
                    itdcommand.DB.AddParameter(itdcommand, "P_AdminInstructions", DBType.String).Value = null;
                    itdcommand.DB.AddParameter(itdcommand, "P_NoOFStops", DBType.Int32).Value = booking.NoOfStops;
                    itdcommand.DB.AddParameter(itdcommand, "P_ClientInstructions", DBType.String).Value = null;
                    itdcommand.DB.AddParameter(itdcommand, "P_CheckedBaggage", DBType.Int16).Value = booking.CheckedBaggage;
                    itdcommand.DB.AddParameter(itdcommand, "P_RefBookingSource", DBType.Int64).Value = booking.BookingSourceId;
                    // Each of the four email flags is fixed at 0 here and does not depend on the
                    // model.
                    itdcommand.DB.AddParameter(itdcommand, "P_EmailToClient", DBType.Int16).Value = 0;
                    itdcommand.DB.AddParameter(itdcommand, "P_EmailToPassenger", DBType.Int16).Value = 0;
                    itdcommand.DB.AddParameter(itdcommand, "P_EmailToSupplier", DBType.Int16).Value = 0;
                    itdcommand.DB.AddParameter(itdcommand, "P_EmailToOther", DBType.Int16).Value = 0;
                    itdcommand.DB.AddParameter(itdcommand, "P_EmailExtra", DBType.String).Value = null;
                    itdcommand.DB.AddParameter(itdcommand, "P_ClientReferenceNo", DBType.String).Value = booking.ClientReferenceNo;
                    itdcommand.DB.AddParameter(itdcommand, "P_ContactRequester", DBType.String).Value = booking.ContactRequester;
                    itdcommand.DB.AddParameter(itdcommand, "P_ContactRequesterPhone", DBType.String).Value = booking.ContactRequesterPhone;
                    itdcommand.DB.AddParameter(itdcommand, "P_ContactRequesterEmail", DBType.String).Value = booking.ContactRequesterEmail;
                    // P_RefUser is the provider's own UserId, while P_RefContact above is the
                    // booking's UserId. The two ids come from different places, and the same split
                    // is repeated in the later procedures.
                    itdcommand.DB.AddParameter(itdcommand, "P_RefUser", DBType.Int64).Value = this.UserId;
                    itdcommand.DB.AddParameter(itdcommand, "P_NoOfLegs", DBType.Int64).Value = booking.NoOfLegs;
                    // The quote flag, charge status and driver pay status below are constants for
                    // every excess booking saved through this method.
                    itdcommand.DB.AddParameter(itdcommand, "P_IsQuote", DBType.Int16).Value = 1;
                    itdcommand.DB.AddParameter(itdcommand, "P_RefChargeStatus", DBType.Int64).Value = 1L;
                    itdcommand.DB.AddParameter(itdcommand, "P_BookingPaxEmail", DBType.String).Value = booking.BookingPaxEmail;
                    itdcommand.DB.AddParameter(itdcommand, "P_BookingPaxContact", DBType.String).Value = booking.BookingPaxContact;
                    itdcommand.DB.AddParameter(itdcommand, "P_RefModifiedUser", DBType.Int64).Value = null;
                    itdcommand.DB.AddParameter(itdcommand, "P_RefCreditCard", DBType.Int64).Value = null;
                    itdcommand.DB.AddParameter(itdcommand, "P_BaseContractorCost", DBType.Double).Value = null;
                    itdcommand.DB.AddParameter(itdcommand, "P_DriverPayStatus", DBType.String).Value = "C";
                    itdcommand.DB.AddParameter(itdcommand, "P_AppointmentDate", DBType.DateTime).Value = null;
                    itdcommand.DB.AddParameter(itdcommand, "P_RefCreditCardTransactionStatus", DBType.Int64).Value = null;
                    itdcommand.DB.AddParameter(itdcommand, "P_ClientReferenceNo1", DBType.String).Value = booking.ClientReferenceNo2;
                    itdcommand.DB.AddParameter(itdcommand, "P_IsImported", DBType.Int16).Value = 0;
                    itdcommand.DB.AddParameter(itdcommand, "P_PaxNameSign", DBType.String).Value = booking.PaxNameSign;
                    // Uses the pickup found before the command was built. Without a pickup point
                    // the suburb is null.
                    itdcommand.DB.AddParameter(itdcommand, "P_RefSuburb", DBType.Int64).Value = pickupPoint != null ? pickupPoint.RefSuburb : null;
                    itdcommand.DB.AddParameter(itdcommand, "P_RefRegionPort", DBType.Int64).Value = booking.RefRegionPort;
                    itdcommand.DB.AddParameter(itdcommand, "P_NoOfSuitcase", DBType.Byte).Value = 0;
                    // When IsActive is not set on the model, the booking is saved as active.
                    itdcommand.DB.AddParameter(itdcommand, "P_IsActive", DBType.Int16).Value = booking.IsActive.HasValue ? booking.IsActive.Value : true;
                    itdcommand.DB.AddParameter(itdcommand, "P_OffloadRegoNumber", DBType.String).Value = null;
                    itdcommand.DB.AddParameter(itdcommand, "P_OffloadChaufferName", DBType.String).Value = null;
                    itdcommand.DB.AddParameter(itdcommand, "P_OffloadMobileNumber", DBType.String).Value = null;
                    itdcommand.DB.AddParameter(itdcommand, "P_RefFocVehicleType", DBType.Int64).Value = null;
                    itdcommand.DB.AddParameter(itdcommand, "P_TotalDistance", DBType.Int32).Value = booking.TotalDistance;
                    itdcommand.DB.AddParameter(itdcommand, "P_RefCopyBooking", DBType.Int64).Value = null;
                    itdcommand.DB.AddParameter(itdcommand, "P_IsLevyApplied", DBType.Int16).Value = booking.IsLevyApplied;
                    itdcommand.DB.AddParameter(itdcommand, "P_LevyAmount", DBType.Double).Value = 0;
                    itdcommand.DB.AddParameter(itdcommand, "P_IsReturnBooking", DBType.Int16).Value = booking.IsReturnBooking;
                    itdcommand.DB.AddParameter(itdcommand, "P_ReferenceBookingNumber", DBType.String).Value = booking.ReferenceBookingNumber;
                    itdcommand.DB.AddParameter(itdcommand, "P_NoOfCarryOn", DBType.Int32).Value = booking.NoOfCarryOn;
                    // Declared after all inputs. Its value is read only after ExecuteNonQuery has
                    // run.
                    IDbDataParameter p_Result = itdcommand.DB.AddParameter(itdcommand, "P_Result", DBType.Int64, ParameterDirection.Output);
                    itdcommand.ExecuteNonQuery();

                    // From here on, booking.Id holds the id returned by the procedure, even when
                    // the caller passed 0. Every later step that references the booking reads it
                    // from here.
                    booking.Id = Convert.ToInt64(p_Result.Value);

                    // Points are saved only when the list exists and is non-empty. A null list
                    // skips this block without error.
                    if (booking.BookingPointList != null && booking.BookingPointList.Count > 0)
                    {
                        // The booking command is disposed before the variable is reused, because
                        // the finally block only disposes whatever command the variable holds at
                        // the end.
                        itdcommand.Dispose();
                        itdcommand = DB.CreateCommand("CustomerAPI_BookingPoint_IU", "P_Result", itdtransaction);
                        // All parameters are declared once, with no values, so one command can be
                        // executed once per point. The loop then only changes values through
                        // SetParameter.
                        DB.AddParameter(itdcommand, "P_Id", DBType.Int64);
                        DB.AddParameter(itdcommand, "P_RefBooking", DBType.Int64);
                        DB.AddParameter(itdcommand, "P_RefBookingPointType", DBType.Int64);
                        DB.AddParameter(itdcommand, "P_RefSuburb", DBType.Int64);
                        DB.AddParameter(itdcommand, "P_RefFacility", DBType.Int64);
                        DB.AddParameter(itdcommand, "P_IsActive", DBType.Int16);
                        DB.AddParameter(itdcommand, "P_FlightNo", DBType.String);
                        DB.AddParameter(itdcommand, "P_AddressLine", DBType.String);
                        DB.AddParameter(itdcommand, "P_AddressDescription", DBType.String);
                        DB.AddParameter(itdcommand, "P_PhoneNo", DBType.String);
                        DB.AddParameter(itdcommand, "P_ETA", DBType.DateTime);
                        DB.AddParameter(itdcommand, "P_SpecialInstructions", DBType.String);
                        DB.AddParameter(itdcommand, "P_Latitude", DBType.Double);
                        DB.AddParameter(itdcommand, "P_Longitude", DBType.Double);
                        DB.AddParameter(itdcommand, "P_LegNo", DBType.Int32);
                        DB.AddParameter(itdcommand, "P_RefUser", DBType.Int64);
                        DB.AddParameter(itdcommand, "P_SuburbName", DBType.String);
                        DB.AddParameter(itdcommand, "P_RefFacilityMeetingPoint", DBType.Int64);
                        DB.AddParameter(itdcommand, "P_RefVehicleType", DBType.Int64);
                        DB.AddParameter(itdcommand, "P_RefPort", DBType.Int64);
                        DB.AddParameter(itdcommand, "P_RefContact", DBType.Int64);
                        DB.AddParameter(itdcommand, "P_AsDirected", DBType.Int16);
                        DB.AddParameter(itdcommand, "P_EstimatedEndTime", DBType.DateTime);
                        DB.AddParameter(itdcommand, "P_RefTravelClass", DBType.Int64);
                        // The same output parameter object is overwritten on every execution, so
                        // it is read immediately after each point is saved.
                        IDbDataParameter p_Result_BookingPoint = DB.AddParameter(itdcommand, "P_Result", DBType.Int64, ParameterDirection.Output);

                        foreach (BookingPointModel bookingPoint in booking.BookingPointList)
                        {
                            // A negative point Id is sent as null. Zero or a positive Id is sent
                            // unchanged. For example, -1 goes as null and 7 goes as 7.
                            DB.SetParameter(itdcommand, "P_Id", bookingPoint.Id < 0 ? null : bookingPoint.Id);
                            // Links each point to the booking id obtained from the first
                            // procedure.
                            DB.SetParameter(itdcommand, "P_RefBooking", booking.Id);
                            DB.SetParameter(itdcommand, "P_RefBookingPointType", bookingPoint.RefBookingPointType);
                            DB.SetParameter(itdcommand, "P_RefSuburb", bookingPoint.RefSuburb);
                            DB.SetParameter(itdcommand, "P_RefFacility", bookingPoint.RefFacility);
                            DB.SetParameter(itdcommand, "P_IsActive", bookingPoint.IsActive);
                            DB.SetParameter(itdcommand, "P_FlightNo", bookingPoint.FlightNo);
                            DB.SetParameter(itdcommand, "P_AddressLine", bookingPoint.AddressLine);
                            DB.SetParameter(itdcommand, "P_AddressDescription", bookingPoint.AddressDescription);
                            DB.SetParameter(itdcommand, "P_PhoneNo", bookingPoint.PhoneNo);
                            DB.SetParameter(itdcommand, "P_ETA", bookingPoint.ETA);
                            DB.SetParameter(itdcommand, "P_SpecialInstructions", bookingPoint.SpecialInstructions);
                            DB.SetParameter(itdcommand, "P_Latitude", bookingPoint.Latitude);
                            DB.SetParameter(itdcommand, "P_Longitude", bookingPoint.Longitude);
                            DB.SetParameter(itdcommand, "P_LegNo", bookingPoint.LegNo);
                            DB.SetParameter(itdcommand, "P_RefUser", UserId);
                            DB.SetParameter(itdcommand, "P_SuburbName", bookingPoint.Suburb);
                            DB.SetParameter(itdcommand, "P_RefFacilityMeetingPoint", null);
                            // The vehicle type, port, contact, as-directed flag and estimated end
                            // time come from the booking, not the point, so every point gets the
                            // same values for them.
                            DB.SetParameter(itdcommand, "P_RefVehicleType", booking.RefVehicleTypeRequest);
                            DB.SetParameter(itdcommand, "P_RefPort", booking.RefPort);
                            DB.SetParameter(itdcommand, "P_RefContact", booking.UserId);
                            DB.SetParameter(itdcommand, "P_AsDirected", booking.BookByHour);
                            DB.SetParameter(itdcommand, "P_EstimatedEndTime", booking.EstimatedEndTime);
                            DB.SetParameter(itdcommand, "P_RefTravelClass", bookingPoint.RefTravelClass);

                            itdcommand.ExecuteNonQuery();

                            // Writes the database id back onto the point model before the next
                            // point is processed.
                            bookingPoint.Id = Convert.ToInt64(p_Result_BookingPoint.Value);

                            // The region update runs only for a pickup point, and only when the
                            // booking's EtgFlag is set. If several points have type 1, it runs
                            // once for each of them.
                            if (bookingPoint.RefBookingPointType == 1L && booking.EtgFlag)
                            {
                                // The new command is created on the same transaction, so the
                                // region update is rolled back with everything else on failure.
                                // The delegate fills in the parameters and executes the command it
                                // is given.
                                DB.ExecuteTDCommand(DB.CreateCommand("BookingRegion_U", string.Empty, itdtransaction), delegate (ITDCommand cmdBR)
                                {
                                    cmdBR.DB.AddParameter(cmdBR, "P_BookingId", DBType.Int64).Value = booking.Id;
                                    cmdBR.DB.AddParameter(cmdBR, "P_PortId", DBType.Int64).Value = booking.RefPort;
                                    cmdBR.DB.AddParameter(cmdBR, "P_SuburbId", DBType.Int64).Value = bookingPoint.RefSuburb;
                                    cmdBR.DB.AddParameter(cmdBR, "P_RefUser", DBType.Int64).Value = UserId;
                                    cmdBR.ExecuteNonQuery();
                                });
                            }
                        }
                    }

                    // Saving booking passengers
                    string passengerListReference = String.Empty;
                    // Passengers are handled in two stages. Each passenger row is saved first to
                    // obtain its id, and then one call links all of those ids to the booking.
                    if (booking.BookingPassengerList != null && booking.BookingPassengerList.Count > 0)
                    {

                        // firstly save the passenger details
                        itdcommand.Dispose();
                        // This command is built the same way as the point command: parameters are
                        // declared once, and values are set for each passenger in the loop.
                        itdcommand = DB.CreateCommand("Passenger_IU", string.Empty, itdtransaction);
                        DB.AddParameter(itdcommand, "@P_ID", DBType.Int64);
                        DB.AddParameter(itdcommand, "@P_RefClient", DBType.Int64);
                        DB.AddParameter(itdcommand, "@P_RefVehicleType", DBType.Int64);
                        DB.AddParameter(itdcommand, "@P_RefChauffeur", DBType.Int64);
                        DB.AddParameter(itdcommand, "@P_RefPassengerPriority", DBType.Int64);
                        DB.AddParameter(itdcommand, "@P_RefPassengerSensitivityLevel", DBType.Int64);
                        DB.AddParameter(itdcommand, "@P_RefContactTitle", DBType.Int64);
                        DB.AddParameter(itdcommand, "@P_Code", DBType.String);
                        DB.AddParameter(itdcommand, "@P_StartDate", DBType.DateTime);
                        DB.AddParameter(itdcommand, "@P_IsActive", DBType.Int16);
                        DB.AddParameter(itdcommand, "@P_FirstName", DBType.String);
                        DB.AddParameter(itdcommand, "@P_LastName", DBType.String);
                        DB.AddParameter(itdcommand, "@P_IsPermanent", DBType.Int16);
                        DB.AddParameter(itdcommand, "@P_PhoneNo", DBType.String);
                        DB.AddParameter(itdcommand, "@P_Email", DBType.String);
                        DB.AddParameter(itdcommand, "@P_SpecialInstructions", DBType.String);
                        DB.AddParameter(itdcommand, "@P_RefUser", DBType.Int64);
                        DB.AddParameter(itdcommand, "@P_IsFrequentFlyer", DBType.Int16);
                        DB.AddParameter(itdcommand, "@P_RefContact", DBType.Int64);
                        DB.AddParameter(itdcommand, "@P_RefSensitivityLevel", DBType.Int64);
                        DB.AddParameter(itdcommand, "@P_IsUnder18", DBType.Int16);
                        IDbDataParameter p_Result_BookingPassenger = DB.AddParameter(itdcommand, "@P_Result", DBType.Int64, ParameterDirection.Output);

                        foreach (BookingPassengerModel bookingPassenger in booking.BookingPassengerList)
                        {
                            // The passenger row's id comes from RefPassenger, while the id
                            // returned by the procedure is stored in the model's separate Id
                            // field.
                            DB.SetParameter(itdcommand, "@P_ID", bookingPassenger.RefPassenger);
                            DB.SetParameter(itdcommand, "@P_RefClient", bookingPassenger.RefClient);
                            DB.SetParameter(itdcommand, "@P_RefVehicleType", null);
                            DB.SetParameter(itdcommand, "@P_RefChauffeur", null);
                            DB.SetParameter(itdcommand, "@P_RefPassengerPriority", null);
                            DB.SetParameter(itdcommand, "@P_RefPassengerSensitivityLevel", null);
                            DB.SetParameter(itdcommand, "@P_RefContactTitle", bookingPassenger.RefContactTitle);
                            DB.SetParameter(itdcommand, "@P_Code", bookingPassenger.MemberId);
                            // The start date is the server's local time, taken separately for each
                            // passenger.
                            DB.SetParameter(itdcommand, "@P_StartDate", DateTime.Now);
                            DB.SetParameter(itdcommand, "@P_IsActive", 1);
                            // Both names are upper-cased before saving. A passenger with a null
                            // first or last name throws here, which rolls back the whole booking.
                            DB.SetParameter(itdcommand, "@P_FirstName", bookingPassenger.FirstName.ToUpper());
                            DB.SetParameter(itdcommand, "@P_LastName", bookingPassenger.LastName.ToUpper());
                            DB.SetParameter(itdcommand, "@P_IsPermanent", 0);
                            DB.SetParameter(itdcommand, "@P_PhoneNo", bookingPassenger.PhoneNo);
                            DB.SetParameter(itdcommand, "@P_Email", bookingPassenger.Email);
                            DB.SetParameter(itdcommand, "@P_SpecialInstructions", null);
                            DB.SetParameter(itdcommand, "@P_RefUser", UserId);
                            DB.SetParameter(itdcommand, "@P_IsFrequentFlyer", 0);
                            DB.SetParameter(itdcommand, "@P_RefContact", booking.UserId);
                            DB.SetParameter(itdcommand, "@P_RefSensitivityLevel", null);
                            DB.SetParameter(itdcommand, "@P_IsUnder18", 0);

                            itdcommand.ExecuteNonQuery();

                            // The saved passenger id is read back before the output parameter is
                            // overwritten by the next iteration.
                            bookingPassenger.Id = Convert.ToInt64(p_Result_BookingPassenger.Value);

                            // The ids are collected with a leading "~" each. For example,
                            // passengers saved as 12 and 15 give "~12~15".
                            passengerListReference += "~" + bookingPassenger.Id;
                        }

                        // then save the bridge table
                        itdcommand.Dispose();
                        // One call links every passenger saved above to the booking, using the
                        // delimited id list instead of one call per passenger.
                        itdcommand = DB.CreateCommand("BookingPassenger_IU", string.Empty, itdtransaction);
                        itdcommand.DB.AddParameter(itdcommand, "P_RefBooking", DBType.Int64).Value = booking.Id;

                        // The list is closed with a trailing "~", so "~12~15" becomes "~12~15~"
                        // before it is sent.
                        if (!string.IsNullOrEmpty(passengerListReference))
                        {
                            passengerListReference = passengerListReference + "~";
                        }

                        // The same delimited string, including the trailing "~", is also reused by
                        // the miscellaneous update further down.
                        itdcommand.DB.AddParameter(itdcommand, "P_PassengerIdList", DBType.String).Value = passengerListReference;
                        itdcommand.DB.AddParameter(itdcommand, "P_RefUser", DBType.Int64).Value = UserId;

                        itdcommand.ExecuteNonQuery();

                    }

                    // Guarded on the id returned by the booking procedure rather than on the id
                    // the caller supplied.
                    if (booking.Id > 0)
                    {
                        itdcommand.Dispose();
                        // Stores the cost centre and the as-directed flag for the booking.
                        itdcommand = DB.CreateCommand("CustomerAPI_BookingExtension_IU", string.Empty, itdtransaction);
                        itdcommand.DB.AddParameter(itdcommand, "P_RefBooking", DBType.Int64).Value = booking.Id;
                        itdcommand.DB.AddParameter(itdcommand, "P_RefCostCenter", DBType.Int64).Value = booking.CostCenterId;
                        itdcommand.DB.AddParameter(itdcommand, "P_AsDirected", DBType.Int16).Value = booking.BookByHour;
                        itdcommand.DB.AddParameter(itdcommand, "P_RefUser", DBType.Int64).Value = UserId;
                        itdcommand.ExecuteNonQuery();
                    }

                    itdcommand.Dispose();
                    // This step has no guard and runs for every booking. The request ids are
                    // passed as the single delimited string the model already holds.
                    itdcommand = DB.CreateCommand("CustomerAPI_BookingRequest_IU", string.Empty, itdtransaction);
                    itdcommand.DB.AddParameter(itdcommand, "P_RefBooking", DBType.Int64).Value = booking.Id;
                    itdcommand.DB.AddParameter(itdcommand, "P_RequestIdList", DBType.String).Value = booking.delimitedRequestId;
                    itdcommand.DB.AddParameter(itdcommand, "P_AsDirected", DBType.Int16).Value = booking.BookByHour;
                    itdcommand.DB.AddParameter(itdcommand, "P_RefUser", DBType.Int64).Value = UserId;
                    itdcommand.ExecuteNonQuery();

                    // The discount is linked only when a voucher with a positive Id is present and
                    // the booking has a positive id.
                    if (booking.Discount != null && booking.Discount.Id > 0 && booking.Id > 0)
                    {
                        itdcommand.Dispose();
                        itdcommand = DB.CreateCommand("CustomerAPI_Discount_IU", string.Empty, itdtransaction);
                        itdcommand.DB.AddParameter(itdcommand, "P_RefBooking", DBType.Int64).Value = booking.Id;
                        itdcommand.DB.AddParameter(itdcommand, "P_VoucherId", DBType.Int64).Value = booking.Discount.Id;
                        itdcommand.DB.AddParameter(itdcommand, "P_RefUser", DBType.Int64).Value = UserId;
                        itdcommand.ExecuteNonQuery();
                    }

                    itdcommand.Dispose();
                    // Runs for every booking. The passenger value is the delimited id list built
                    // above, or an empty string when there were no passengers.
                    itdcommand = DB.CreateCommand("ApiBookingMisc_U", string.Empty, itdtransaction);
                    itdcommand.DB.AddParameter(itdcommand, "P_BookingId", DBType.Int64).Value = booking.Id;
                    itdcommand.DB.AddParameter(itdcommand, "P_RefPassenger", DBType.String).Value = passengerListReference;
                    itdcommand.DB.AddParameter(itdcommand, "P_Port", DBType.Int64).Value = booking.RefPort;
                    itdcommand.DB.AddParameter(itdcommand, "P_RefCreditCard", DBType.Int64).Value = booking.RefCreditCard;
                    itdcommand.DB.AddParameter(itdcommand, "P_RefUser", DBType.Int64).Value = UserId;
                    itdcommand.ExecuteNonQuery();

                    // Records a null reject reason together with a fixed charge status of 3.
                    if (booking.Id > 0)
                    {
                        itdcommand.Dispose();
                        itdcommand = DB.CreateCommand("BookingRejectReason_IUD", string.Empty, itdtransaction);
                        itdcommand.DB.AddParameter(itdcommand, "P_BookingId", DBType.Int64).Value = booking.Id;
                        itdcommand.DB.AddParameter(itdcommand, "P_RejectReason", DBType.Int64).Value = null;
                        itdcommand.DB.AddParameter(itdcommand, "P_ChargeStatus", DBType.Int64).Value = 3L;
                        itdcommand.ExecuteNonQuery();
                    }

                    // Reached only after every step above has succeeded. Until this point none of
                    // the writes are committed.
                    itdtransaction.Commit();
                }
                catch (Exception e)
                {
                    // Rollback comes before logging, so the transaction is closed whether or not
                    // the logging call succeeds.
                    itdtransaction.Rollback();
                    // Logs the command that was current when the failure happened. This can be
                    // null if creating the first command failed.
                    DBManager.LogCommandError("Save Excess Booking", e, itdcommand, m_Log);
                    // A bare throw rethrows the same exception with its original stack trace, and
                    // it surfaces through the awaited task.
                    throw;
                }
                finally
                {
                    // Only the last command created is released here. Each command that was
                    // replaced earlier was disposed before it was replaced.
                    if (itdcommand != null)
                    {
                        // Runs on both success and failure, so the last command is disposed once
                        // either way.
                        itdcommand.Dispose();
                        // Clearing the variable keeps any later code in the delegate from using a
                        // disposed command.
                        itdcommand = null;
                    }
                }
            }).ConfigureAwait(false);
        }
    }
}
