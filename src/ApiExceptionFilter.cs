/*
 * Turns any exception from a Web API action into a JSON body: UnauthorizedAccessException gives
 * 401 "unauthorized", anything else 500 "server_error", both with the exception message.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http.Filters;

public class ApiExceptionFilter : ExceptionFilterAttribute
{
    public override void OnException(HttpActionExecutedContext context)
    {
        if (context.Exception is UnauthorizedAccessException)
        {
            context.Response = context.Request.CreateResponse(HttpStatusCode.Unauthorized, new { error = "unauthorized", message = context.Exception.Message });
        }
        else
        {
            context.Response = context.Request.CreateResponse(HttpStatusCode.InternalServerError, new { error = "server_error", message = context.Exception.Message });
        }
    }
}
