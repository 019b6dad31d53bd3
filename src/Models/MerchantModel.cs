using System;
using System.Linq;
using System.Web;
using System.Runtime.Serialization;

namespace JalneNia.CustomerBookingAPI.Models
{
    /// <summary>
    /// Object to store the profile options of given merchant
    /// </summary>
    [DataContract]
    public class MerchantModel
    {
        #region Properties

        /// <summary>
        /// used to identify the merchant for the request
        /// </summary>
        [DataMember]
        public String MerchantId { get; set; }
        
        /// <summary>
        /// Client Port Id
        /// </summary>
        [DataMember]
        public Int64? ClientPortId { get; set; }

        /// <summary>
        /// Brand Id
        /// </summary>
        [DataMember]
        public Int64? BrandId { get; set; }
        
        /// <summary>
        /// URI of the service e.g service.example or test.example
        /// </summary>
        [DataMember]
        public String MerchantURI { get; set; }
              

        /// <summary>
        /// specified Customer Profile's UserID id NOT required. Required only if Authenticated Mode is chosen and payment being done from saved card.
        /// </summary>
        [DataMember]
        public String Password { get; set; }

        #endregion

    }
}
