/*
 * Holds a passenger's name and contact details; the stored AddressIds text reaches serialization
 * only through the computed Addresses array.
 */
using System;
using System.Runtime.Serialization;
using System.Web;

namespace JalneNia.CustomerBookingAPI.Models
{
    #region Passenger
    [DataContract]
    public class PassengerModel
    {
        [DataMember]
        public long? PassengerId { get; set; }
        [DataMember]
        public string FirstName { get; set; }
        [DataMember]
        public string LastName { get; set; }

        [DataMember]
        public string Phone { get; set; }

        [DataMember]
        public string Email { get; set; }

        /// <summary>
        /// Not a DataMember, so only code fills it; the serialized form exposes it through
        /// Addresses.
        /// </summary>
        public string AddressIds { get; set; }

        /// <summary>
        /// Strips leading '[' and trailing ']' characters, then splits on commas: "[3,7]" gives
        /// {"3","7"} and "[]" gives one empty string, while a null or empty AddressIds gives null.
        /// Spaces are kept, so "[3, 7]" yields " 7".
        /// </summary>
        [DataMember]
        public string[] Addresses
        {
            get
            {
                return string.IsNullOrEmpty(AddressIds) ? null : AddressIds.TrimStart('[').TrimEnd(']').Split(',');
            }
        }
    }
    #endregion




}
