/*
 * Describes the body of a request for one client's passengers, with data-annotation rules that
 * require a positive client id and user id and bound the paging values.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace JalneNia.CustomerBookingAPI.Models.BodyModels
{
    [DataContract]
    public class PassengerByClientBodyModel : BaseBodyModel
    {
        #region Properties

        /// <summary>
        /// [Required] rejects a null id and [Range] rejects 0 or negatives; the ContactId below
        /// follows the same rules.
        /// </summary>
        [DataMember]
        [Required(ErrorMessage = "Client ID is required.")]
        [Range(1, Int64.MaxValue, ErrorMessage = "Client ID must be a positive number.")]
        public long? ClientId { get; set; }

        /// <summary>
        /// Safe User Id field so that it can be assigned from UserId in the json request input
        /// </summary>
        [DataMember]
        [JsonProperty("UserId")]
        [Required(ErrorMessage = "userId is required.")]
        [Range(1, Int64.MaxValue, ErrorMessage = "userId must be a positive number.")]
        public long? ContactId { get; set; }

        [DataMember]
        [Range(1, Int32.MaxValue, ErrorMessage = "Page number must be a positive number.")]
        public int pageNumber { get; set; } = 1;

        /// <summary>
        /// Defaults to 2000, the upper bound of its allowed 1 to 2000 range; pageNumber likewise
        /// defaults to 1 when omitted.
        /// </summary>
        [DataMember]
        [Range(1, 2000, ErrorMessage = "Page size must be between 1 and 2000.")]
        public int pageSize { get; set; } = 2000;

        #endregion
    }
}
