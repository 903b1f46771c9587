using System;
using System.Net;
using System.Security;
using System.Threading.Tasks;
using log4net;
using Microsoft.AspNetCore.Diagnostics;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Security;
using Dratavo.DorriRo.Framework.SelfHost.Properties;

namespace Dratavo.DorriRo.Framework.SelfHost
{
    /// <summary>
    /// Answers a request whose handling threw: a not-found, invalid-input, security or REST error gets
    /// its status code and message; any other error is logged and answered 500 with a general message.
    /// </summary>
    public static class GlobalExceptionHandler
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(GlobalExceptionHandler));

        public static async Task HandleException(HttpContext context)
        {
            ArgumentNullException.ThrowIfNull(context);

            var exception = context.Features.Get<IExceptionHandlerFeature>()?.Error;
            var (status, message) = exception switch
            {
                NotFoundException e => (HttpStatusCode.NotFound, e.Message),
                InvalidInputException e => (HttpStatusCode.BadRequest, e.Message),
                ArgumentException e => (HttpStatusCode.BadRequest, e.Message),
                SecurityException e => (HttpStatusCode.Forbidden, e.Message),
                RestRequestException e when e.StatusCode != 0 => (e.StatusCode, e.Message),
                PublicErrorException e => (HttpStatusCode.InternalServerError, e.Message),
                _ => (HttpStatusCode.InternalServerError, Resources.Service_GeneralError_Message),
            };

            if (status == HttpStatusCode.InternalServerError)
            {
                Log.Error("Unhandled exception", exception);
            }
            else
            {
                Log.Debug("Request failed", exception);
            }

            context.Response.StatusCode = (int)status;
            context.Response.ContentType = "application/json";
            await context.Response.WriteAsync(JsonConvert.SerializeObject(new { message }));
        }
    }
}
