using System;
using System.Runtime.Serialization;

namespace JalneNia.CustomerBookingAPI.Models
{
    /// <summary>
    /// Feedback on a finished trip, tied to one booking by BookingId.
    /// </summary>
    [DataContract]
    public class TripFeedbackModel
    {
        //all properties with text values, e.g. Code, AccountNo, Description, must be set as string Nullable.
        //(e.g. string Code { set; get; } must be set as string Code { set; get; }) 
        //otherwise converting objectResult to TripFeedbackModel will have too many conversion steps.

        #region Properties

        [DataMember]
        public Int64 BookingId { set; get; }

        [DataMember]
        public String Feedback { set; get; }

        /// <summary>
        /// Nothing here puts a range on the rating, so any Int64 value is accepted.
        /// </summary>
        [DataMember]
        public Int64 Rating { set; get; }

        /// <summary>
        /// Optional field if there was a validation error.
        /// </summary>
        public String Result { set; get; }

        #endregion

        #region Constructors

        public TripFeedbackModel() { }

        #endregion
    }
}
