namespace JalneNia.CustomerBookingAPI.Models
{
    /// <summary>
    /// Payment types, stored as P_RefPaymentType (the PaymentType table's ids).
    /// </summary>
    public enum PaymentType : long
    {
        ApplePay = 1,
        PayPal = 2
    }
}
