using System;
using System.Runtime.Serialization;
using JalneNia.CommonClasses;

namespace JalneNia.CustomerBookingAPI.Models
{
    /// <summary>
    /// Credit Card data model.
    /// </summary>
    [DataContract]
    public class CreditCardModel : BaseBodyModel
    {
        /// <summary>
        /// Set up so CreditCardResponse is not null on a newly built instance. The setter still
        /// accepts null.
        /// </summary>
        private CreditCardResponseModel m_CreditCardResponse = new CreditCardResponseModel();

        /// <summary>
        /// Credit Card Id.(Db columnId @CCCC.ref_crv_user_id)
        /// </summary>
        /// <value>The identifier.</value>
        [DataMember]
        public long? Id { get; set; }

        /// <summary>
        /// User Id(Db columnId @CCCC.ref_users). Client Id.
        /// </summary>
        /// <value>The ref client.</value>
        [DataMember]
        public long? RefClient { get; set; }

        /// <summary>
        /// Credit Card type id (Db columnId @CCCC.ref_credit_card_types).
        /// </summary>
        /// <value>The reference card type.</value>
        [DataMember]
        public long? RefCardType { get; set; }

        /// <summary>
        /// Credit Card number (Db columnId @CCCC.credit_card_number).
        /// </summary>
        /// <value>The credit card number.</value>
        [DataMember]
        public string CreditCardNumber { get; set; }

        /// <summary>
        /// Credit card name (Db columnId @CCCC.name_on_card).
        /// </summary>
        /// <value>The name on card.</value>
        [DataMember]
        public string NameOnCard { get; set; }

        /// <summary>
        /// Credit card expiry date (Db columnId @CCCC.expiry_date).
        /// </summary>
        /// <value>The expiry.</value>
        [DataMember]
        public string Expiry { get; set; }

        /// <summary>
        /// Credit card expiry month (Db columnId @CCCC.expiry_date).
        /// </summary>
        /// <value>The expiry month.</value>
        [DataMember]
        public String ExpiryMonth { get; set; }

        /// <summary>
        /// Credit card expiry year (Db columnId @CCCC.expiry_date).
        /// </summary>
        /// <value>The expiry year.</value>
        [DataMember]
        public string ExpiryYear { get; set; }

        /// <summary>
        /// Credit card active status (Db columnId @CCCC.is_active).
        /// </summary>
        /// <value><c>true</c> if this instance is active; otherwise, <c>false</c>.</value>
        [DataMember]
        public bool IsActive { get; set; }

        /// <summary>
        /// Credit cardholder Id (Db columnId @CCCC.ref_passenger)
        /// </summary>
        /// <value>The reference passenger.</value>
        [DataMember]
        public long? RefPassenger { get; set; }

        /// <summary>
        /// Credit card holder email address (Db columnId @CCCC.email_address).
        /// </summary>
        /// <value>The email.</value>
        [DataMember]
        public string Email { get; set; }

        /// <summary>
        /// Flag indicating that the credit card was registered/was selected to be registered in the MZIS.
        /// </summary>
        /// <value><c>true</c> if this instance is registered; otherwise, <c>false</c>.</value>
        [DataMember]
        public bool IsRegistered { get; set; }

        /// <summary>
        /// Credit Card registration token.
        /// </summary>
        /// <value>The token.</value>
        [DataMember]
        public string Token { get; set; }

        /// <summary>
        /// Gateway result for this card, held alongside the card data.
        /// </summary>
        [DataMember]
        public CreditCardResponseModel CreditCardResponse
        {
            get { return m_CreditCardResponse; }
            set
            {
                m_CreditCardResponse = value;
            }
        }

        /// <summary>
        /// The class has [DataContract], so the *Encrypt members below, which lack [DataMember],
        /// are left out of serialisation.
        /// </summary>
        public string CreditCardNumberEncrypt { get; set; }

        public string ExpiryMonthEncrypt { get; set; }

        public string ExpiryYearEncrypt { get; set; }

        public string NameOnCardEncrypt { get; set; }

        public string TokenEncrypt { get; set; }

        /// <summary>
        /// Starts as "AUD" on a new instance when no currency is given.
        /// </summary>
        [DataMember]
        public string ISOCurrencyCode { get; set; } = "AUD";
    }
}
