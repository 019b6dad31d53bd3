/*
 * Picks the single driver time slot that applies to a reservation at a given port. Post rejects a
 * missing body or PortId. GetReservationInfoByPort then fetches the candidate slots from
 * DataProvider.GetReservationInfo and walks them in the order returned, stopping at the first slot
 * that fits the requested pickup time and vehicle type. The chosen slot, or null when nothing
 * fits, is sent back with status 200.
 */
using Newtonsoft.Json;
using SLib.Logger;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Web.Http;
using JalneNia.CustomerBookingAPI.Filters;
using JalneNia.CustomerBookingAPI.Models;

namespace JalneNia.CustomerBookingAPI.Controllers
{
    [ForceHttps]
    [Authorize]
    [CompressContent]
    public class GetReservationInfoController : BaseController
    {
        private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

        [HttpPost]
        public async Task<HttpResponseMessage> Post([FromBody] ReservationInfoBodyModel reservationInfoBodyModel)
        {
            try
            {
                if (reservationInfoBodyModel == null)
                    return InvalidParameterValue("Invalid or empty reservationInfo");
                if (reservationInfoBodyModel.PortId == null)
                    return InvalidParameterValue("Invalid or empty Port");
               
                return await GetReservationInfoByPort(reservationInfoBodyModel);
            }
            catch (Exception ex)
            {
                return InternalError(null, ex);
            }
        }

        //==========================================================================================================
        private async Task<HttpResponseMessage> GetReservationInfoByPort(ReservationInfoBodyModel reservationInfoBodyModel)
        {
            Settings st = Settings.Instance;
            if (m_Log.IsDebugEnabled && st.LogReadRequests)
                m_Log.DebugFormat("GetReservationInfo");

            try
            {
                // Stays null unless a slot matches, so an empty or null list yields a 200 response
                // with a null body rather than an error.
                ReservationInfoModel reservationInfo;
                reservationInfo = null;

                //Get driver timeslots
                List<ReservationInfoModel> driverTimeSlotsfInfoList = await DataProvider.GetReservationInfo(reservationInfoBodyModel);
                if(driverTimeSlotsfInfoList != null)
                {
                    // List order decides priority: every match branch breaks, so an earlier slot
                    // wins even when a later one fits more narrowly.
                    foreach (ReservationInfoModel driverTimeSlot in driverTimeSlotsfInfoList)
                    {
                        // Slots with both bounds set are time-windowed; a slot with exactly one
                        // bound null matches none of the branches below and is skipped.
                        if (driverTimeSlot.StartTime != null && driverTimeSlot.EndTime != null)
                        {
                            //Pickup Date time is mentioned , TimeSlot Time is also mentioned and Vehicle type is mentioned as 'ALL', then this would serve us
                            if (reservationInfoBodyModel.PickupDateTime != null)
                            {
                                // Only the time of day is compared, so the dates in the slot and
                                // the pickup are ignored. Both bounds are exclusive: for a 09:00
                                // to 12:00 slot a 10:30 pickup fits, but a pickup at exactly 09:00
                                // or 12:00 does not. An empty VehicleTypeIds means the slot serves
                                // every vehicle type.
                                if (reservationInfoBodyModel.PickupDateTime.Value.TimeOfDay > driverTimeSlot.StartTime.Value.TimeOfDay && reservationInfoBodyModel.PickupDateTime.Value.TimeOfDay < driverTimeSlot.EndTime.Value.TimeOfDay && string.IsNullOrEmpty(driverTimeSlot.VehicleTypeIds))
                                {
                                    reservationInfo = driverTimeSlot;
                                    break;
                                }
                                else if (reservationInfoBodyModel.PickupDateTime.Value.TimeOfDay > driverTimeSlot.StartTime.Value.TimeOfDay && reservationInfoBodyModel.PickupDateTime.Value.TimeOfDay < driverTimeSlot.EndTime.Value.TimeOfDay && !string.IsNullOrEmpty(driverTimeSlot.VehicleTypeIds) && driverTimeSlot.VehicleTypeIds.Contains("~" + reservationInfoBodyModel.VehicleTypeId.ToString() + "~"))
                                {
                                    reservationInfo = driverTimeSlot;
                                    break;
                                }
                            }
                            //Pickup Date time is not mentioned , TimeSlot Time is mentioned and Vehicle type is mentioned as 'All'
                            else
                            {
                                if (string.IsNullOrEmpty(driverTimeSlot.VehicleTypeIds))
                                {
                                    reservationInfo = driverTimeSlot;
                                    break;
                                }
                                else
                                {
                                    if (!string.IsNullOrEmpty(driverTimeSlot.VehicleTypeIds))
                                    {
                                        if (driverTimeSlot.VehicleTypeIds.Contains("~" + reservationInfoBodyModel.VehicleTypeId.ToString() + "~"))
                                        {
                                            reservationInfo = driverTimeSlot;
                                            break;
                                        }
                                    }
                                }

                            }
                        }

                        //Handling only when starttime and endtime is not given
                        if (driverTimeSlot.StartTime == null && driverTimeSlot.EndTime == null)
                        {
                            if (!string.IsNullOrEmpty(driverTimeSlot.VehicleTypeIds))
                            {
                                if (driverTimeSlot.VehicleTypeIds.Contains("~" + reservationInfoBodyModel.VehicleTypeId.ToString() + "~"))
                                {
                                    reservationInfo = driverTimeSlot;
                                    break;
                                }
                            }
                        }

                        //Blank Time Slots
                        if (driverTimeSlot.StartTime == null && driverTimeSlot.EndTime == null && string.IsNullOrEmpty(driverTimeSlot.VehicleTypeIds))
                        {
                            reservationInfo = driverTimeSlot;
                            break;
                        }
                    }
                }
                


                
                if (m_Log.IsDebugEnabled && st.LogReadRequests && st.LogDetailed)
                    m_Log.DebugFormat("<== GetRequests result for reservation info: {0}", JsonConvert.SerializeObject(reservationInfo, Newtonsoft.Json.Formatting.Indented), false);

                return Request.CreateResponse(HttpStatusCode.OK, reservationInfo);
            }
            catch (Exception ex)
            {
                if (m_Log.IsErrorEnabled && st.LogReadRequests)
                    m_Log.Error("Could not get reservation info", ex);

                return InternalError("Could not get reservation info", ex);
            }
        }

    }
}
