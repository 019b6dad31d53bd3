/*
 * Applies WebApiConfig.Register to the global Web API configuration when the application starts.
 */
using System.Web.Http;

namespace JalneNia.CustomerBookingAPI
{
    public class WebApiApplication : System.Web.HttpApplication
    {
        protected void Application_Start()
        {
            GlobalConfiguration.Configure(WebApiConfig.Register);
        }
    }
}
