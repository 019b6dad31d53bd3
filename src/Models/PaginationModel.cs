namespace JalneNia.CustomerBookingAPI.Models
{
    /// <summary>
    /// Paging details of one page of a list.
    /// </summary>
    public class PaginationModel
    {
        public int PageNumber { get; set; }
        public int PageSize { get; set; }
        public long TotalCount { get; set; }
        public int TotalPages { get; set; }
    }
}
