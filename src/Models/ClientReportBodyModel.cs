/*
 * Requests a report for one client over a date range, with data-annotation checks on each member.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace JalneNia.CustomerBookingAPI.Models
{
    [DataContract]
    public class ClientReportBodyModel : BaseBodyModel
    {
        /// <summary>
        /// ClientId is non-nullable, so [Required] never fails on it; an omitted Id arrives as 0
        /// and is rejected by [Range] instead.
        /// </summary>
        [DataMember]
        [Required(ErrorMessage = "Client ID is required.")]
        [Range(1, long.MaxValue, ErrorMessage = "ClientId must be greater than zero.")]
        public long ClientId { get; set; }

        /// <summary>
        /// FromDate and ToDate are nullable, so [Required] rejects a missing date; nothing here
        /// checks that FromDate comes before ToDate.
        /// </summary>
        [DataMember]
        [Required(ErrorMessage = "FromMonth is required.")]
        public DateTime? FromDate { get; set; }

        [DataMember]
        [Required(ErrorMessage = "ToMonth is required.")]
        public DateTime? ToDate { get; set; }
    }
}
