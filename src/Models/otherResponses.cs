/*
 * Request and response shapes for several endpoints. They cover vehicle types per port, fixed
 * parking charges, stored cards, locality lookup, published messages, additional charges and a
 * generic paginated wrapper. Passenger records, PayPal capture results and proxy contact numbers
 * are here too. Most are plain containers. Their behaviour comes down to the
 * VehicleTypeByPortModel text form and the attributes that drop members from serialization or
 * rename them in JSON.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Web;

namespace JalneNia.CustomerBookingAPI.Models
{
    /// <summary>
    /// Used as the data contract response for Get VehicleTypeByPort
    /// </summary>
    #region VehicleTypeByPortModel
    [DataContract]
    public class VehicleTypeByPortModel
    {
        [DataMember]
        public long? Id { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public string Code { get; set; }

        [DataMember]
        public long? SeatCapacity { get; set; }

        /// <summary>
        /// Has no DataMember attribute inside a DataContract class, so data contract serialization
        /// leaves it out.
        /// </summary>
        public NextBooking NextBooking { get; set; }

        public override string ToString()
        {
            // Yields the code and description separated by a space: Code "SED" with Description
            // "Sedan" gives "SED Sedan".
            return string.Format("{0} {1}", Code, Description, SeatCapacity);
        }
    }
    #endregion
    #region FixedParkingChargesModel
    [DataContract]
    public class FixedParkingChargesModel
    {
        
        /// <summary>
        /// All three ids are nullable, so each can be sent as null independently of the others.
        /// </summary>
        [DataMember]
        public long? ClientId { get; set; }
        
        [DataMember]
        public long? LocalityId { get; set; }

        [DataMember]
        public long? VehicleTypeId { get; set; }
    }
    #endregion

    #region GetCards
    [DataContract]
    public class GetCardsModel
    {
        [DataMember]
        public long? UserId { get; set; }

        [DataMember]
        public long? PassengerId { get; set; }

        [DataMember]
        public long? CardId { get; set; }

        [DataMember]
        public string PAN { get; set; }

        [DataMember]
        public string UniqueId { get; set; }

        /// <summary>
        /// Expiry month and year are strings, so no numeric range is enforced here.
        /// </summary>
        [DataMember]
        public string ExpiryMonth { get; set; }

        [DataMember]
        public string ExpiryYear { get; set; }

        /// <summary>
        /// Excluded from serialization, so it is never read from or written to the wire form.
        /// </summary>
        [IgnoreDataMember]
        public string Action { get; set; }
    }
    #endregion


    #region LocalityByAddressModel
    /// <summary>
    /// Model data contract response for GetLocalityByAddress
    /// </summary>
    [DataContract]
    public class LocalityByAddressModel
    {
        [DataMember]
        public long ? PortId { get; set; }

        [DataMember]
        public long ? SuburbId { get; set; }

        [DataMember]
        public string  Locality { get; set; }

        [DataMember]
        public long ? LocalityId { get; set; }
    }
    #endregion

    #region MessagesModel
    /// <summary>
    /// Used as the data contract response for GetMessages
    /// </summary>
    [DataContract]
    public class MessageListModel
    {
        [DataMember]
        public long ? Id { get; set; }

        /// <summary>
        /// PublishDateTime is non-nullable, so an unset value reads as DateTime.MinValue, while the
        /// reference ids stay null.
        /// </summary>
        [DataMember]
        public DateTime PublishDateTime { get; set; }

        [DataMember]
        public long ? RefMessageGroup { get; set; }

        [DataMember]
        public string Title { get; set; }

        [DataMember]
        public string Content { get; set; }

        [DataMember]
        public long ? RefPushNotificationStatus { get; set; }

        [DataMember]
        public long ? RefPushStatus { get; set; }
    }
    #endregion

    #region AdditionalCharges
    /// <summary>
    /// Used for VehicleCapacity
    /// </summary>
    [DataContract]
    public class AdditionalCharges
    {
        [DataMember]
        public string ChargeType { get; set; }

        [DataMember]
        public decimal Price { get; set; }
    }
    #endregion

    #region PaginatedModel
    /// <summary>
    /// Pagination wrapper fo any data
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class PaginatedResponseModel<T>
    {
        /// <summary>
        /// Data holds one page of items and Pagination holds its paging details. The class has no
        /// DataContract, so all its public properties are serialized.
        /// </summary>
        public List<T> Data { get; set; }
        public PaginationModel Pagination { get; set; }
    }
    #endregion

    #region PassengerAddressModel
    public class PassengerAddressModel
    {
        /// <summary>
        /// These ids are 32-bit ints, so they can hold values only up to 2,147,483,647.
        /// </summary>
        public int Id { get; set; }
        public int RefPassenger { get; set; }
        public int RefClient { get; set; }
        public string AddressDescription { get; set; }
        public string AddressLine { get; set; }
        public int RefSuburb { get; set; }
        public string PostCode { get; set; }
        public int RefState { get; set; }
        public int RefCountry { get; set; }
    }
    #endregion

    #region PassengerByClientModel
    public class PassengerByClientModel
    {
        public long Id { get; set; }
        public long RefClient { get; set; }
        public bool IsActive { get; set; }
        public bool IsPermanent { get; set; }
        public long? RefContactTitle { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string PhoneNo { get; set; }
        /// <summary>
        /// The setter is internal, so only code in this assembly can assign StartDate.
        /// Newtonsoft.Json does not use a non-public setter unless the property has an attribute,
        /// so JSON input leaves StartDate null.
        /// </summary>
        public DateTime? StartDate { get; internal set; }

        /// <summary>
        /// The JSON names differ from the C# names: RefChauffer is sent as PreferredChauffer,
        /// RefVehicleType as PreferredVehicleType and Code as MemberId. Clients must use these JSON
        /// names.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "PreferredChauffer")]
        public long? RefChauffer { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "PreferredVehicleType")]
        public long? RefVehicleType { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "MemberId")]
        public string Code { get; set; }
    }
    #endregion

    #region PayPalResponseModel
    /// <summary>
    /// Used as the data contract return type for CapturePayPalPayment
    /// </summary>
    [DataContract]
    public class PayPalResponseModel : BaseBodyModel
    {
        [DataMember]
        public long? Id { get; set; }

        [DataMember]
        public long? BookingId { get; set; }

        [DataMember]
        public string OrderId { get; set; }

        [DataMember]
        public string TransactionId { get; set; }

        [DataMember]
        public string PayerName { get; set; }

        [DataMember]
        public string PayerEmail { get; set; }

        /// <summary>
        /// TransactionAmount and TransactionDate are nullable, so a response can leave them unset.
        /// </summary>
        [DataMember]
        public decimal? TransactionAmount { get; set; }

        [DataMember]
        public DateTime? TransactionDate { get; set; }

        /// <summary>
        /// Defaults to false, so a response built without setting it reports an unsuccessful
        /// payment.
        /// </summary>
        [DataMember]
        public bool IsPaymentSuccessful { get; set; }

        [DataMember]
        public string StatusCode { get; set; }

        [DataMember]
        public string StatusDescription { get; set; }

        [DataMember]
        public string PayPalResponseCode { get; set; }

        [DataMember]
        public string PayPalResponseMessage { get; set; }
    }
    #endregion

    #region VwPassengerEmail
    /// <summary>
    /// No new fields can be added to this model coz of Mongo Schema Mapping
    /// </summary>
    public class ProxyContactNumberModel
    {
        /// <summary>
        /// Links a booking to a proxy number and session, with a flag showing whether that number
        /// is still active.
        /// </summary>
        [DataMember]
        public long? BookingId { get; set; }

        [DataMember]
        public string ProxyNumber { get; set; }

        [DataMember]
        public string SessionId { get; set; }

        [DataMember]
        public bool IsProxyNumberActive { get; set; }
    }
    #endregion
}
