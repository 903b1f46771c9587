/*
 * Registers middleware that buffers the response body in memory while the rest of the pipeline
 * runs, then restores the client stream. Any path other than /index.html is copied out unchanged.
 * So is /index.html when neither the XSAuth nor the AssumeRole scheme authenticates. When one
 * does, antiforgery tokens are issued and the request token is written into the page's xsrf-token
 * meta tag. An X-Device-Id meta tag is added when an xdmt query value is present, and the
 * rewritten HTML is sent. Only middleware added after this call passes through the buffer.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using log4net;
using Microsoft.AspNetCore.Antiforgery;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Primitives;


namespace Dratavo.DorriRo.Site.Portals.Extensions
{
    public static class CsrfExtensions
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(CsrfExtensions));

        /// <summary>
        /// Hera we are using AntiForgery Token Stratergy, Double Submit Cookie pattern
        /// Here we are replacing <meta name="xsrf-token" content="Placeholder Token will be repalce here by cookie" /> with server generated token
        /// consider CVE-2025-43870, CVE-2025-32457
        /// </summary>
        /// <param name="app"></param>
        public static IApplicationBuilder UseDorriRoCsrf(this IApplicationBuilder app)
        {
            // Swapping in a MemoryStream keeps downstream writes off the client, so the
            // antiforgery cookie and the new Content-Type and Content-Length can still be set
            // after next() returns.
            return app.Use(async (context, next) =>
            {
                var originalBodyStream = context.Response.Body;
                var memoryStream = new MemoryStream();
                context.Response.Body = memoryStream;
                try
                {
                    await next();
                }
                finally
                {
                    // Later writes, and the error page when a later step throws, go to the client.
                    context.Response.Body = originalBodyStream;
                }
                // Rewinds the filled buffer so the reader and each CopyToAsync below start from
                // the first byte.
                memoryStream.Seek(0, SeekOrigin.Begin);

                // This case is for host html which is trying to get cookie against vanity url, so index.html pass through XSLogin only.
                if (context.Request.Path.Equals("/index.html", StringComparison.OrdinalIgnoreCase))
                {
                    // Both schemes are always evaluated; the results only decide whether tokens
                    // are issued and never challenge or reject the request.
                    var authResult = await context.AuthenticateAsync("XSAuth");
                    var assumeRoleAuthResult = await context.AuthenticateAsync("AssumeRole");

                    if (authResult.Succeeded || assumeRoleAuthResult.Succeeded)
                    {
                        Logger.Debug("Initializing antiforgery protection...");
                        var antiForgeryService = context.RequestServices.GetRequiredService<IAntiforgery>();
                        // The token is bound to the principal of the scheme that succeeded,
                        // XSAuth first.
                        context.User = authResult.Succeeded ? authResult.Principal : assumeRoleAuthResult.Principal;
                        // Besides returning the request token for the page, GetAndStoreTokens adds
                        // the cookie half of the pair to the response.
                        var requestTokens = antiForgeryService.GetAndStoreTokens(context);

                        if (!string.IsNullOrEmpty(requestTokens.RequestToken))
                        {
                            try
                            {
                                using var reader = new StreamReader(memoryStream);
                                var responseText = await reader.ReadToEndAsync();

                                responseText = ReplaceToken(requestTokens.RequestToken, responseText);

                                if (context.Request.Query.TryGetValue("xdmt", out StringValues deviceId))
                                {
                                    // HtmlEncode stops a value containing a quote from closing the
                                    // content attribute, and doubling $ keeps Regex.Replace from
                                    // reading it as a group reference; the tag goes on a new line
                                    // after every matching base tag, and a page without one gets
                                    // no tag.
                                    var deviceIdMetaTag = $"<meta name=\"X-Device-Id\" content=\"{WebUtility.HtmlEncode(deviceId.ToString())}\" />";
                                    responseText = Regex.Replace(
                                        responseText, 
                                        @"(<base\s+href\s*=\s*[""'][^""']*[""'][^>]*>)", 
                                        $"$1\r\n    {deviceIdMetaTag.Replace("$", "$$")}", 
                                        RegexOptions.IgnoreCase, 
                                        TimeSpan.FromSeconds(2));
                                }


                                var bodyBytes = Encoding.UTF8.GetBytes(responseText);
                                context.Response.ContentType = "text/html; charset=utf-8";
                                // The UTF-8 byte count matches what the StreamWriter below emits,
                                // since its default UTF-8 encoding writes no byte-order mark.
                                context.Response.ContentLength = bodyBytes.Length;

                                Logger.Debug("Antiforgery protection was initialized successfully");

                                await using var writer = new StreamWriter(originalBodyStream);
                                await writer.WriteAsync(responseText);
                                await writer.FlushAsync();
                            }
                            catch (Exception ex)
                            {
                                // Any failure in this block lands here, including a
                                // RegexMatchTimeoutException from either replacement.
                                Logger.ErrorFormat("Antiforgery initialization failed with error: {0}", ex);
                            }
                            
                        }
                        else
                        {
                            Logger.Error("Failure to generate antiforgery token");
                            //required otherwise empty body will be sent in loadHostMain() and pending requests will hang up
                            await memoryStream.CopyToAsync(originalBodyStream);
                        }

                        requestTokens = null;
                    }
                    else
                    {
                        await memoryStream.CopyToAsync(originalBodyStream);
                    }
                    authResult = null; // Clear reference of Authentication Result
                }
                else
                {
                    await memoryStream.CopyToAsync(originalBodyStream);
                }
            });

            // Replaces only the value inside the quotes of a meta tag whose name is xsrf-token and
            // whose content attribute follows directly, e.g. content="placeholder" becomes
            // content="TOKEN"; an empty value is replaced too, and a tag with content before name
            // is left alone.
            string ReplaceToken(string? requestToken, string responseText)
            {
                return Regex.Replace(
                                    responseText,
                                    @"(<meta\s+name=[""']xsrf-token[""']\s+content=[""'])([^""']*)([""'])",
                                    $"$1{requestToken}$3",
                                    RegexOptions.IgnoreCase,
                                    TimeSpan.FromSeconds(2)
                                );
            }
        }
    }
}
