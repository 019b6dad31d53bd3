namespace JalneNia.CustomerBookingAPI.Models
{
    /// <summary>
    /// Password-reset token of a passenger account; the same token as ClientActivationModel's.
    /// </summary>
    public class AccountActivationModel : ClientActivationModel
    {
    }
}
