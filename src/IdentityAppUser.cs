/*
 * Holds only the app Id used for the Sid claim.
 */
namespace JalneNia.CustomerBookingAPI
{
    public class IdentityAppUser 
    {
        public long Id { get; set; }
    }
}
