/*
 * Answers every GET with 400 Bad Request and an api_key message, whatever the request holds.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace JalneNia.CustomerBookingAPI.Controllers
{
    public class ChannelValidationController : BaseController
    {
        

        public async Task<System.Net.Http.HttpResponseMessage> Get()
        {
            // Task.Run only wraps building a fixed response.
            return await Task.Run(() => this.Request.CreateResponse(System.Net.HttpStatusCode.BadRequest, new { api_key = "API Key is missing" })).ConfigureAwait(false);
        }
    }
}
