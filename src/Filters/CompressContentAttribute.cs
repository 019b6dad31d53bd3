/*
 * Compresses the response body of the decorated action with gzip or deflate, chosen from the
 * request's Accept-Encoding header. It wraps the ASP.NET output filter stream before the action
 * runs, so everything written afterwards passes through the compressor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Http.Filters;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.IO.Compression;

namespace JalneNia.CustomerBookingAPI.Filters
{
    public class CompressContentAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(System.Web.Http.Controllers.HttpActionContext actionContext)
        {
            var response = HttpContext.Current.Response;

            var acceptEncoding = HttpContext.Current.Request.Headers["Accept-Encoding"];

            if (string.IsNullOrEmpty(acceptEncoding)) return;

            // This is a substring match checked in order: a header listing both encodings gets
            // gzip, and one listing neither leaves the response uncompressed.
            if (acceptEncoding.Contains("gzip"))
            {
                response.Filter = new GZipStream(response.Filter, CompressionLevel.Fastest);

                response.Headers.Remove("Content-Encoding");
                response.AppendHeader("Content-Encoding", "gzip");
            }

            else if (acceptEncoding.Contains("deflate"))
            {
                response.Filter = new DeflateStream(response.Filter, CompressionLevel.Fastest);

                response.Headers.Remove("Content-Encoding");
                response.AppendHeader("Content-Encoding", "deflate");
            }
        }
    }
}
