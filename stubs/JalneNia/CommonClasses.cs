// Stand-in for the maker's JalneNia.CommonClasses library (not available here): the maps helpers
// the project calls, asking the reverse geocoder and the toll service over HTTP (their addresses
// come from the parameters table; here they point at the stand-ins in stubs/Services).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace JalneNia.CommonClasses
{
    [DataContract]
    public class BookingPoint
    {
        [DataMember]
        public long? RefBookingPointType { get; set; }

        [DataMember]
        public int? LegNo { get; set; }

        [DataMember]
        public double? Latitude { get; set; }

        [DataMember]
        public double? Longitude { get; set; }
    }

    public class GPSAddress
    {
        public string Suburb { get; set; }
        public string State { get; set; }
    }

    public static class Utils
    {
        /// <summary>Places near the coordinates, nearest first, at most maxResults within radius metres.</summary>
        public static IEnumerable<GPSAddress> GetAddressFromGPS(string url, string apiKey, double latitude, double longitude, int radius, int maxResults)
        {
            var query = string.Format(CultureInfo.InvariantCulture, "{0}?at={1},{2}&radius={3}&limit={4}&apiKey={5}",
                url, latitude, longitude, radius, maxResults, Uri.EscapeDataString(apiKey ?? ""));
            using (var client = new WebClient())
                return JsonConvert.DeserializeObject<List<GPSAddress>>(client.DownloadString(query));
        }

        /// <summary>The toll charged for the route through the points in leg order, for the vehicle group.</summary>
        public static decimal GetTollChargeByBookingPointsV8(List<BookingPoint> points, string vehicleTypeGroup, string url, string apiKey)
        {
            var route = points.OrderBy(p => p.RefBookingPointType == 1 ? 0 : p.RefBookingPointType == 2 ? 2 : 1).ThenBy(p => p.LegNo)
                .Select(p => string.Format(CultureInfo.InvariantCulture, "{0},{1}", p.Latitude, p.Longitude));
            var query = $"{url}?route={Uri.EscapeDataString(string.Join(";", route))}&vehicle={Uri.EscapeDataString(vehicleTypeGroup ?? "")}&apiKey={Uri.EscapeDataString(apiKey ?? "")}";
            using (var client = new WebClient())
                return JsonConvert.DeserializeAnonymousType(client.DownloadString(query), new { TotalCharge = 0m }).TotalCharge;
        }
    }
}
