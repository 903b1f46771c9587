using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.Net.Http.Headers;

namespace Dratavo.DorriRo.Framework.SelfHost.Middleware
{
    /// <summary>
    /// Runs the request in the culture of its preferred Accept-Language, when that names a known culture.
    /// </summary>
    public class CultureMiddleware : OwinMiddleware
    {
        public CultureMiddleware(RequestDelegate next)
            : base(next)
        { }

        public async Task InvokeAsync(HttpContext context)
        {
            var language = context.Request.GetTypedHeaders().AcceptLanguage?
                .OrderByDescending(value => value.Quality ?? 1)
                .Select(value => value.Value.Value)
                .FirstOrDefault(value => value != "*");

            if (!string.IsNullOrEmpty(language))
            {
                try
                {
                    var culture = CultureInfo.GetCultureInfo(language);
                    CultureInfo.CurrentCulture = culture;
                    CultureInfo.CurrentUICulture = culture;
                }
                catch (CultureNotFoundException)
                {
                    // An unknown language leaves the process culture.
                }
            }

            await Next(context);
        }
    }
}
