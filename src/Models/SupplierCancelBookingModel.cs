/*
 * Carries the booking number and the reason for cancelling a supplier booking.
 */
using System;
using System.Runtime.Serialization;

namespace JalneNia.CustomerBookingAPI.Models
{
    public class SupplierCancelBookingModel
    {
        #region Properties

        [DataMember]
        public String BookingNumber { set; get; }

        [DataMember]
        public String CancelReason { set; get; }

        #endregion

    }
}
