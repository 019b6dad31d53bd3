/*
 * Creates an excess booking, which charges an extra amount against an existing booking, in answer
 * to an authorized POST that is forced onto HTTPS. Post requires a body, a non-empty api key, and
 * a point list holding both a pickup point and a destination point. SaveExcessBooking then asks
 * the data provider whether an excess booking already exists for that booking id and amount. If
 * none exists, it clones the incoming booking, links the clone to the original as its master, and
 * resets its charges and child lists. It then attaches the passengers fetched for the master
 * booking and account, and saves the clone followed by its group number.
 */
namespace JalneNia.CustomerBookingAPI.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Reflection;
    using System.Web.Http;
    using CustomerBookingAPI.Filters;
    using CustomerBookingAPI.Models;
    using Newtonsoft.Json;
    using SLib.Logger;

    [ForceHttps]
    [Authorize]
    [CompressContent]
    public class ExcessBookingController : BaseController
    {
        /// <summary>
        ///     The log
        /// </summary>
        private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Gets or sets the Booking
        /// </summary>
        public BookingModel Booking { get; private set; }

        /// <summary>
        /// Excess Booking Controller POST method SaveExcessBooking
        /// </summary>
        /// <param name="saveBookingModel">The saveBookingModel.<see cref="BookingModel"/>.</param>
        /// <returns>The <see cref="HttpResponseMessage"/>.</returns>
        [HttpPost]
        public async System.Threading.Tasks.Task<HttpResponseMessage> Post([FromBody]BookingModel saveBookingModel)
        {
            try
            {
                if (saveBookingModel == null)
                {
                    return InvalidParameterValue("Invalid or empty saveBookingModel");
                }

                if (saveBookingModel.BookingApiKey == null || saveBookingModel.BookingApiKey.Length == 0)
                {
                    return InvalidParameterValue("Invalid or empty api key");
                }

                // A null point list also counts as invalid, because InvalidBookingPointList finds
                // no points in it.
                if (InvalidBookingPointList(saveBookingModel.BookingPointList))
                {
                    return InvalidParameterValue("Invalid or empty Booking Point List");
                }

                return await SaveExcessBooking(saveBookingModel);
            }
            catch (Exception ex)
            {
                return InternalError(null, ex);
            }
        }

        /// <summary>
        /// Save Excess Booking
        /// </summary>
        /// <param name="bookingModel">The bookingModel.<see cref="BookingModel"/>.</param>
        /// <returns>The <see cref="HttpResponseMessage"/>.</returns>
        private async System.Threading.Tasks.Task<HttpResponseMessage> SaveExcessBooking(BookingModel bookingModel)
        {
            HttpResponseMessage response;

            try
            {
                // This line is logged on every call, without the settings checks used for the
                // detailed log below.
                m_Log.DebugFormat("Saving booking ... {0}", GetUserAgent(null));

                var settings = Settings.Instance;

                if (m_Log.IsDebugEnabled && settings.LogSaveRequests && settings.LogDetailed)
                {
                    m_Log.DebugFormat(" Save Booking {0}", JsonConvert.SerializeObject(bookingModel, Formatting.Indented));
                }

                // One counter supplies the ids for the booking, its points and its passengers.
                // Each use decrements it first, so the ids run -1, -2 and so on without repeating.
                // For example, a booking with two points and one passenger gets -1, its points get
                // -2 and -3, and the passenger gets -4.
                var _newId = 0;
                var _bookingId = bookingModel.Id;
                var _bookingNumber = bookingModel.BookingNumber;
                var _excessAmount = bookingModel.ExcessAmount;

                // An excess amount of zero or less skips every data call and returns 400 with the
                // booking id.
                if (_excessAmount > 0)
                {
                    // A true result ends the method with status 200 and the original booking id,
                    // and nothing is cloned or saved in that case.
                    var excessBookingExists = await DataProvider.ExcessBookingExist(_bookingId, _excessAmount);

                    if (excessBookingExists)
                    {
                        var booking = new
                        {
                            Message = "Excess booking already exist. Excess booking is updated with updated excess amount.",
                            BookingId = bookingModel.Id
                        };
                        response = Request.CreateResponse(HttpStatusCode.OK, booking);
                        return response;
                    }

                    // The incoming model is stored in the public Booking property, and the excess
                    // booking is built from its clone.
                    Booking = bookingModel;
                    var ExcessBooking = new BookingModel();

                    ExcessBooking = (BookingModel)Booking.Clone();
                    // MasterBooking carries only the original's id, number and group. If the
                    // original has no group number, its own booking number becomes the group: a
                    // booking numbered B100 with no group gets the group B100.
                    ExcessBooking.MasterBooking = new BookingModel
                    {
                        Id = Booking.Id,
                        BookingNumber = Booking.BookingNumber,
                        GroupNumber = string.IsNullOrEmpty(Booking.GroupNumber) ? _bookingNumber : Booking.GroupNumber
                    };
                    // The excess is recorded as a quote priced at the excess amount. Every excess
                    // booking is given the fixed type code 3 and status code 10.
                    ExcessBooking.IsQuote = true;
                    ExcessBooking.QuoteToClient = bookingModel.ExcessAmount;
                    ExcessBooking.Id = --_newId;
                    ExcessBooking.RefBookingType = 3;
                    ExcessBooking.GroupNumber = _bookingNumber;
                    // The original number gets "-E" appended, so B100 becomes B100-E, while the
                    // group number set just above is the original's number.
                    ExcessBooking.BookingNumber = ExcessBooking.BookingNumber + "-E";
                    ExcessBooking.RefBookingStatus = 10;
                    ExcessBooking.AirportPickupFee = 0;
                    // Post has already required this list to hold a pickup point and a destination
                    // point. Each point gets a fresh negative id so it is stored as a new record.
                    ExcessBooking.BookingPointList.ForEach(bp => bp.Id = --_newId);
                    // The card, levy and pickup fee are cleared so the excess carries none of the
                    // original's extra charges.
                    ExcessBooking.RefCreditCard = null;
                    ExcessBooking.IsLevyApplied = false;
                    ExcessBooking.LevyAmount = 0;
                    ExcessBooking.IsLevyApplied = false;
                    // The passengers are rebuilt from the provider's result rather than copied.
                    // Each new passenger gets a fresh negative id and a RefPassenger that points
                    // to the existing passenger's id.
                    ExcessBooking.BookingPassengerList.Clear();
                    var existingBokingPassengerList = await DataProvider.ChangeExcessBookingClient(ExcessBooking.MasterBooking.Id.Value, bookingModel.AccountNo);

                    // A null or empty result leaves the excess booking with no passengers.
                    if (existingBokingPassengerList != null && existingBokingPassengerList.Count > 0)
                    {
                        existingBokingPassengerList.ForEach(obj =>
                        {
                            ExcessBooking.BookingPassengerList.Add(new BookingPassengerModel
                            {
                                Id = --_newId,
                                RefPassenger = obj.Id.Value,
                                IsActive = true,
                                FirstName = obj.FirstName,
                                LastName = obj.LastName,
                                ContactTitleDesc = obj.ContactTitleDesc,
                                Email = obj.Email,
                                PhoneNo = obj.PhoneNo,
                                MemberId = obj.MemberId,
                            });
                        });
                    }

                    // The request and sundry lists may be null, so each is checked before it is
                    // cleared. delimitedRequestId is cleared as well, so no requests carry over
                    // from the original.
                    if (ExcessBooking.BookingRequestList != null)
                    {
                        ExcessBooking.BookingRequestList.Clear();
                    }

                    ExcessBooking.delimitedRequestId = null;

                    if (ExcessBooking.BookingSundryList != null)
                    {
                        ExcessBooking.BookingSundryList.Clear();
                    }

                    // The two saves run one after the other, so the group number is written only
                    // after SaveExcessBooking completes. A throw from either save lands in the
                    // catch below.
                    await DataProvider.SaveExcessBooking(ExcessBooking);
                    await DataProvider.SaveBookingGroupNumber(ExcessBooking, ExcessBooking.MasterBooking);

                    // The response body is ExcessBooking.Id as it stands after both saves.
                    response = Request.CreateResponse(HttpStatusCode.OK, ExcessBooking.Id);
                }
                else
                {
                    var booking = new
                    {
                        Message = "Excess amount is not valid.",
                        BookingId = bookingModel.Id
                    };
                    response = Request.CreateResponse(HttpStatusCode.BadRequest, booking);
                }
            }
            catch (Exception ex)
            {
                response = InternalError("Could not save excess booking", ex);
            }
            finally
            {
                // This line is logged after both a successful save and a failed one.
                m_Log.Debug("... Saving Excess Booking");
            }

            return response;
        }

        /// <summary>
        /// InvalidBookingPointList
        /// </summary>
        /// <param name="bookingPointList">The bookingPointList.<see cref="BookingPointModel"/>.</param>
        /// <returns>The <see cref="bool"/>.</returns>
        private bool InvalidBookingPointList(List<BookingPointModel> bookingPointList)
        {
            // Type 1 marks a pickup point and type 2 a destination point; only the first match of
            // each is taken, and further points are allowed. When the list is null, the ?.
            // operator yields null for both points, so the method returns true. A list holding
            // only type-1 points also returns true.
            BookingPointModel pickUpPoint = bookingPointList?.FirstOrDefault(bp => bp.RefBookingPointType == 1);
            BookingPointModel destinationPoint = bookingPointList?.FirstOrDefault(bp => bp.RefBookingPointType == 2);

            if (pickUpPoint == null || destinationPoint == null)
            {
                return true;
            }

            return false;
        }
    }
}
