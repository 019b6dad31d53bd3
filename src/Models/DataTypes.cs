namespace JalneNia.CustomerBookingAPI.Models
{
    public static class DataTypes
    {
    }
}
