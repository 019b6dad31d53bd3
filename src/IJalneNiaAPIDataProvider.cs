/*
 * Declares an asynchronous data-access contract covering lookup lists, booking reads and writes,
 * pricing, export and import synchronisation, payments, user accounts, push messaging, proxy
 * numbers, vehicles by port and client maintenance. Every member returns a Task, so callers await
 * each call. Results come back as lists, single models, nullable identifiers, a bool, a paginated
 * wrapper or a named tuple. The interface itself holds no state and enforces no call order. Any
 * sequencing between members is left to implementations and their callers.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using JalneNia.CustomerBookingAPI.Models;
using JalneNia.CustomerBookingAPI.Models.BodyModels;
using static JalneNia.CustomerBookingAPI.Models.ValidateBookingInvoiceModel;

namespace JalneNia.CustomerBookingAPI
{
    /// <summary>
    /// Callers depend only on these signatures, so any class implementing every member can be
    /// substituted without changing calling code.
    /// </summary>
    public interface IJalneNiaAPIDataProvider
    {
        /// <summary>
        /// A plain Task carries no result, so the only outcomes a caller can observe are completion
        /// or a faulted or cancelled task.
        /// </summary>
        Task ChannelValidation(string apiKey);
        /// <summary>
        /// Both filters default to null, so GetSuburbList() with no arguments compiles; what a null
        /// filter selects is decided by the implementation.
        /// </summary>
        Task<List<SuburbModel>> GetSuburbList(string state = null, string suburb = null);
        Task<List<PortModel>> GetPortList();
        Task<List<RequestModel>> GetRequestList();
        Task<List<VehicleTypeModel>> GetVehicleTypeList();
        Task<List<VehicleTypeModel>> GetVehicleTypeForTCList();
        /// <summary>
        /// The body model is optional and defaults to null, the same pattern used by
        /// GetVehicleList, GetFlightList, GetSupplierList and GetCreditCardTypeList.
        /// </summary>
        Task<List<LocalityModel>> GetLocalityList(LocalityBodyModel localityBodyModel = null);
        Task<List<ContactTitleModel>> GetContactTitleList();
        Task<List<VehicleModel>> GetVehicleList(string vehicleType = null);
        Task<List<CountryModel>> GetCountryList();
        Task<List<FlightModel>> GetFlightList(FlightBodyModel flightBodyModel = null);
        Task<List<SupplierModel>> GetSupplierList(string port = null);
        Task<List<StateModel>> GetStateList();
        Task<List<BookingPointTypeModel>> GetBookingPointTypeList();

        Task SaveBooking(BookingModel booking);
        /// <summary>
        /// None of the three parameters has a default, so a caller holding only some identifiers
        /// must still pass null for the others, and bookingId accepts null because it is long?.
        /// </summary>
        Task<BookingModel> GetBooking(long? bookingId, string bookingNumber, string bookingApiKey);
        Task<SuburbDistanceModel> GetSuburbDistance(SuburbDistanceBodyModel suburbDistanceBodyModel);
        /// <summary>
        /// GetBookingPrice and GetBookingPriceWithSundries take the same request model but return
        /// different element types. Switching between them changes what the caller receives per
        /// quote, not what it sends.
        /// </summary>
        Task<List<QuoteModel>> GetBookingPrice(GetQuoteRequestModel QuoteBookingModel);
        Task<List<QuoteWithSundriesModel>> GetBookingPriceWithSundries(GetQuoteRequestModel QuoteBookingModel);
        /// <summary>
        /// Unlike the two members above, this one takes a separate request model,
        /// GetQuoteByLatLngRequestModel.
        /// </summary>
        Task<List<QuoteModel>> GetBookingPriceByLatLngStop(GetQuoteByLatLngRequestModel QuoteBookingModel);
        Task<List<CreditCardTypeModel>> GetCreditCardTypeList(string Description=null);
        Task<List<SuburbByPortModel>> GetSuburbListByPort(SuburbByPortBodyModel suburbByPortBodyModel);
        Task<List<BookingNoticeHourModel>> GetBookingNoticeHourList(NoticeHoursBodyModel noticeHoursBodyModel);
        Task SaveBookingStatus(CancelBookingModel cancelBookingModel);
        Task<bool> UpdateBookingStatus(UpdateBookingStatusModel updateBookingStatus);
        Task<List<RegionPortModel>> GetRegionPortList();
        /// <summary>
        /// Port and supplier ids are passed as single strings rather than arrays, so their format
        /// is fixed by the implementation. syncDateTime is non-nullable and must always be
        /// supplied.
        /// </summary>
        Task<List<BookingModel>> GetExportBookingList(string portsIds, string supplierIds, bool isModified, DateTime syncDateTime);
        /// <summary>
        /// Booking details arrive as one string instead of a model, so the caller is responsible
        /// for building that string.
        /// </summary>
        Task UpdateExportBooking(string bookingDetails);
        Task<List<CancelBookingModel>> GetExportCancelBooking(string portsIds, string supplierIds, DateTime syncDateTime);
        /// <summary>
        /// Results are submitted together as a single list in one call.
        /// </summary>
        Task SaveImportBookingResults(List<BookingResultModel> saveBookingResult);
        Task<List<SupplierBookingModel>> GetBookingsBySupplier(BookingsBySupplierBodyModel bookingsBySupplierBodyModel);
        Task SendSupplierConfirmationNumber(UpdateSuppBookingModel UpdateSuppBookingModel);
        Task<DriverModel> GetDriver(DriverBodyModel driverBodyModel);
        Task<TimeInfoModel> GetTimeInfo(TimeInfoByPortBodyModel timeInfoByPortBodyModel);
        Task<CCPaymentResponseModel> SaveCreditCardResponse(CCPaymentResponseModel creditCardResponseModel);
        Task<ValidateBookingInvoiceModel> GetValidateBookingInvoice(ValidateBookingInvoiceBodyModel validateBookingInvoiceBodyModel);
        /// <summary>
        /// The result is long?, so callers must handle a null value before using it as an id.
        /// </summary>
        Task<long?> GetClientId(string apiKey);
        Task<RegisterUserModel> RegisterUser(RegisterUserBodyModel registerUserBodyModel);
        Task<AccountLogin> AccountLogin(AccountLoginBodyModel accountLoginBodyModel);
        Task UpdateProfile(RegisterUserBodyModel updateUserDetails);
        Task<AddressBodyModel> UpdateAddress(AddressBodyModel address);
        Task SaveCreditCard(CreditCardModel creditCard);
        Task<List<SubscriptionLevelModel>> GetSubscriptionLevelList();
        Task<PushNotificationModel> UpdatePushNotification(PushNotificationBodyModel pushNotificationBody);
        Task<UserProfileModel> GetProfile(string apiKey);
        Task<PushNotificationMessageModel> CreateMessage(PushNotificationMessageBodyModel messageBodyModel);
        Task<PushNotificationMessageModel> UpdateMessage(PushNotificationMessageBodyModel messageBodyModel);
        Task<TripFeedbackModel> UpdateTripFeedback(TripFeedbackBodyModel tripFeedbackBodyModel);
        Task<List<PassengerModel>> GetPassenger(PassengerBodyModel passengerBodyModel);
        Task<List<MessageListModel>> GetMessage(PushNotificationMessageBodyModel messageBodyModel);
        /// <summary>
        /// UserId is nullable while both dates are required.
        /// </summary>
        Task<List<BookingModel>> BookingByDate(DateTime fromDate, DateTime toDate, long? UserId, string bookingApiKey);
        Task<TripFeedbackModel> GetTripFeedback(long BookingId);
        Task<List<PushNotificationMessageModel>> GetAllNotificationMessage(DateTime fromDate);
        Task<MerchantModel> GetMerchantDetails(MerchantBodyModel merchantBodyModel);
        Task<List<CostCenterModel>> GetCostCenters(CostCenterBodyModel costCenterBodyModel);
        Task<ReadCreditCardModel> GetCards();
        Task<List<AirlineModel>> GetAirlines();
        Task<DiscountModel> GetDiscount(string DiscountCode);
        /// <summary>
        /// No paging defaults here, unlike GetPaginatedPassengersByClient, so NoOfBookings and Page
        /// must always be passed.
        /// </summary>
        Task<List<BookingModel>> GetFuturePastBooking(string BookingDates, long? UserId, int NoOfBookings, int Page, string BookingApiKey);
        Task<List<AddressBodyModel>> GetAddresses(int[] passengerAdderessIds);
        Task<List<BookingModel>> GetAirlineBookings(DateTime Date, string AddressType, string FlightNumber, string Surname, string CrewId, string bookingApiKey);
        Task<RegisterAppModel> RegisterAppDetails(RegisterAppBodyModel registerAppModel);
        Task<List<GetCardsModel>> GetCreditCards(CreditCardBodyModel creditCardBodyModel);
        Task<List<GetCardsModel>> GetCreditCardsByPassenger(CreditCardBodyModel creditCardBodyModel);
        Task<GetCardsModel> UpdateCard(UpdateCardBodyModel updateCardModel);
        Task<ProxyContactNumberModel> GetProxyNumber(long BookingId);
        Task UpdateProxyNumber(ProxyContactNumberModel proxyContactNumberModel);
        Task<List<MessageGroupModel>> GetMessageGroupList();
        Task<List<PushStatusModel>> GetPushStatusList();
        Task<List<PushNotificationStatusModel>> GetPushNotificationStatusList();
        Task<BookingModel> GetBookingByProxyNumber(ProxyNumberBodyModel proxyNumberBody);
        Task<List<ActiveProxyNumberModel>> GetActiveProxyNumbersList();
        Task<List<LocalityByAddressModel>> GetLocalityByAddress(LocalityByAddressBodyModel localityByAddressBody);
        /// <summary>
        /// The named tuple lets callers deconstruct the result, for example var (id, exists) =
        /// await ...; id may be null while exists is still a plain bool.
        /// </summary>
        Task<(long? PassengerId, bool EmailAlreadyExistAsPassenger)> VerifyContactEmail(ForgotPasswordBodyModel forgotPasswordBodyModel);
        Task<ClientEmailVerifyModel> VerifyClientEmail(ForgotClientPasswordBodyModel forgotClientPasswordBodyModel);
        Task<List<ParametersModel>> GetParameters();
        /// <summary>
        /// Returns long?, so a null result has to be handled separately from a real id.
        /// </summary>
        Task<long?> UpdateBookingEmailFlag(BookingEmailModel bookingEmailModel);
        Task<List<BookingSundryModel>> GetBookingSundriesList(FixedParkingChargesModel fixedParkingCharges);
        Task<FixedParkingChargesModel> FixedParkingCharges(FixedParkingChargesModel fixedParkingCharges);
        Task SaveBookingSundry(SaveBookingSundryModel saveBookingSundryModel);
        Task<List<ReservationInfoModel>> GetReservationInfo(ReservationInfoBodyModel reservationInfoBodyModel);
        Task<string> GetVehicleTrackerId(VehicleTrackingBodyModel vehicleTrackingBodyModel);
        /// <summary>
        /// bookingStatusIds is int[] while clientId is long, so status ids and client ids are not
        /// interchangeable types here.
        /// </summary>
        Task<List<BookingModel>> BookingsByClient(long clientId, int[] bookingStatusIds, string bookingApiKey);
        /// <summary>
        /// Booking ids are int[] here, while single booking ids elsewhere in this interface are
        /// long or long?.
        /// </summary>
        Task<List<BookingModel>> BookingsByBookingIds(int[] bookingIds, string bookingApiKey);
        Task<List<BookingModel>> GetBookingsByClientId(long clientId, DateTime? bookingDate, string bookingApiKey);
        Task<ApplePayResponseModel> SaveApplePayResponse(ApplePayResponseModel applePayResponseModel);
        Task UpdateBookingPickupTime(BookingPickupTimeModel bookingPickupTimeModel);
        Task<List<VehicleTypeByPortModel>> GetVehicleTypeByPortList(long portId);
        Task<List<VehiclesByPortModel>> GetVehiclesByPort(PortBodyModel portBodyModel);
        Task<List<AvailableVehiclesByPort>> GetAvailableVehicles(PortBodyModel portBodyModel);
        Task<List<NextBooking>> GetNextBookings(PortBodyModel portBodyModel);
        Task<CancelUserResponseModel> CancelUser(CancelUserRequestModel request);
        Task<PayPalResponseModel> SavePayPalResponse(PayPalResponseModel payPalResponseModel);
        Task<List<BookingModel>> GetOtherBookings(OtherBookingsBodyModel otherBookingsBodyModel);
        Task<List<BookingModel>> BookingsByPort(BookingsByPortBodyModel bookingsByPortInput);
        Task<List<ChauffeursByPortResponse>> GetChauffeursByPort(ChauffeursByPortRequest chauffeursByPortRequest);
        Task<List<BookingModel>> DispatchedBookingsByVehicleCode(BookingsByVehicleCodeBodyModel bookingsByVehicleCodeInput);
        /// <summary>
        /// Returns only a bool, so callers learn whether a match exists but receive no booking
        /// data.
        /// </summary>
        Task<bool> ExcessBookingExist(long? bookingId, decimal excessAmount);
        Task<List<BookingPassengerModel>> ChangeExcessBookingClient(long initialBookingId, string accountNo);
        Task SaveExcessBooking(BookingModel booking);
        /// <summary>
        /// Both parameters are BookingModel, so swapping booking and masterBooking still compiles
        /// and the compiler cannot catch the mistake.
        /// </summary>
        Task SaveBookingGroupNumber(BookingModel booking, BookingModel masterBooking);
        Task<List<ContactRoleModel>> GetContactRole();
        Task<ClientAccountDetailsModel> GetClientAccountDetails(ClientAccountBodyModel req);
        Task<List<ClientContactModel>> GetClientContacts(ClientContactsBodyModel req);
        Task SaveClientContact(SaveClientContactBodyModel contact);
        /// <summary>
        /// pageNumber and pageSize default to 1 and 50, so a call with only refClient, conatactId
        /// and bookingApiKey behaves like one that passes 1 and 50 explicitly.
        /// </summary>
        Task<PaginatedResponseModel<PassengerByClientModel>> GetPaginatedPassengersByClient(long refClient, long conatactId, string bookingApiKey, int pageNumber = 1, int pageSize = 50);
        Task SaveClientPassenger(SaveClientPassengerBodyModel passenger);
        Task<List<PassengerAddressModel>> GetPassengerAddress(PassengerAddressBodyModel req);
        Task SavePassengerAddress(SavePassengerAddressBodyModel address);
        /// <summary>
        /// Unlike BookingByDate, the date range and other inputs are bundled into one request
        /// model.
        /// </summary>
        Task<List<BookingModel>> ClientBookingByDate(ClientBookingBodyModel request);
    }
}
