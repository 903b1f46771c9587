/*
 * Builds a Content-Security-Policy that allows a static file's inline scripts by hash.
 * SetStrictCSPHeader reads the file from its physical path and hashes the body of each non-blank
 * inline script. When at least one hash exists and the ContentSecurityPolicy toggle is on, it
 * takes the policy already on the response, or else one from an ISecurityHeadersProvider. It
 * rewrites that policy's script-src with the hashes and stores the result as the response header.
 * A read or parse failure yields no hashes and leaves the header untouched.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Primitives;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.Comm;
using Microsoft.AspNetCore.Http.Features;
using System.IO;
using Microsoft.Net.Http.Headers;
using Dratavo.DorriRo.Framework.RestApi.Security;
using System;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.Site.Portals.Utils
{
    internal class CSPUtil
    {
        public static async Task SetStrictCSPHeader(IFileInfo fileInfo, HttpContext context)
        {
            var response = context.Response;        
            // Comes back empty rather than null on failure, and is built before the toggle is
            // checked, so the file is read even when the toggle is off.
            List<string> scriptHashes = GetScriptHashesIfEligible(fileInfo);            

            if (scriptHashes != null && scriptHashes.Count > 0 && FeatureToggles.IsEnabled("ContentSecurityPolicy"))
            {                
                var xsCSPHeaderValue = await GetDorriRoCSPHeaderValue(context);

                var newCspHeaderValue = GenerateCspHeader(xsCSPHeaderValue, scriptHashes);

                // Assigning a header after the response has started throws
                // InvalidOperationException; that case is logged instead of ending the request.
                try
                {
                    if (response != null)
                    {
                        response.Headers[HeaderNames.ContentSecurityPolicy] = newCspHeaderValue;
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex.Message, ex);
                }
            }
        }

        private static async Task<string> GetDorriRoCSPHeaderValue(HttpContext context)
        {
            var cspHeader = context.Response.Headers.ContentSecurityPolicy;
            var cspValue = cspHeader.ToString();
            
            // A header already on the response wins; otherwise the provider is asked, and with
            // none registered the value is null, which GenerateCspHeader treats as an empty
            // policy.
            if (context.Response.Headers.ContainsKey(HeaderNames.ContentSecurityPolicy))
            {
                cspHeader = context.Response.Headers[HeaderNames.ContentSecurityPolicy];
                cspValue = cspHeader.ToString();
            }
            else
            {
                cspValue = await ((context.RequestServices
                .GetService(typeof(ISecurityHeadersProvider)) as ISecurityHeadersProvider)?.GetContentSecurityPolicy() ?? Task.FromResult<string>(null));
            }

            return cspValue;
        }

        private static List<string> ParseInlineScriptsAndHash(string htmlContent)
        {
            List<string> scriptsSha256 = new List<string>();
            // The lazy [\s\S]*? stops at the first closing tag, so each script element matches
            // separately; two inline blocks give two hashes, and elements with only a src
            // attribute have an empty body and are skipped.
            string pattern = @"<script\b[^>]*>(?<scriptContent>[\s\S]*?)<\/script>";
            Regex regex = new Regex(pattern, RegexOptions.IgnoreCase, TimeSpan.FromSeconds(2));
            MatchCollection matches = regex.Matches(htmlContent);
            foreach (Match match in matches)
            {
                string scriptContent = match.Groups["scriptContent"].Value;

                if (!string.IsNullOrWhiteSpace(scriptContent))
                {
                    string hashBase64 = CreateSHA256Hash(scriptContent);
                    // Wrapped as a quoted 'sha256-<base64>' source expression ready to drop into
                    // the policy.
                    scriptsSha256.Add("'sha256-" + hashBase64 + "'");
                }
            }
            return scriptsSha256;
        }

        private static List<string> GetScriptHashesIfEligible(IFileInfo fileInfo)
        {
            var scriptHashes = new List<string>();

            try
            {
                string scriptContent = System.IO.File.ReadAllText(fileInfo.PhysicalPath, Encoding.UTF8);
                // normalize line endings for consistent hashing
                string normalizedContent = scriptContent.Replace("\r\n", "\n");
                List<string> hashes = ParseInlineScriptsAndHash(normalizedContent);
                scriptHashes.AddRange(hashes);
            }
            catch (Exception ex)
            {
                // Avoid throwing exceptions that would terminate the middleware
                Console.WriteLine("Failed to fetch or hash inline scripts: " + ex.Message);
            }

            return scriptHashes;
        }

        private static string CreateSHA256Hash(string input)
        {
            using (SHA256 sha256Hash = SHA256.Create())
            {
                byte[] bytes = sha256Hash.ComputeHash(Encoding.UTF8.GetBytes(input));
                return Convert.ToBase64String(bytes);
            }
        }

        /// <summary>
        /// Example: "default-src 'self'; script-src 'self'; img-src *" with hash h becomes
        /// "default-src 'self'; script-src 'self' 'unsafe-inline' 'sha256-h'; img-src *". Old
        /// sources are dropped up to the next semicolon. Contains also fires for script-src-elem,
        /// but the pattern needs whitespace right after script-src, so only a plain script-src is
        /// rewritten.
        /// </summary>
        private static string GenerateCspHeader(string contentSecurityPolicy, List<string> scriptHashes)
        {
            string newCSPValue = "script-src 'self' 'unsafe-inline'"; ;
            string joinedScriptHashes = string.Join(" ", scriptHashes);
            contentSecurityPolicy = contentSecurityPolicy ?? string.Empty;
          
            if (contentSecurityPolicy.Contains("script-src"))
            {
                contentSecurityPolicy = Regex.Replace(contentSecurityPolicy, @"script-src\s[^;]*", newCSPValue + " " + joinedScriptHashes, RegexOptions.None, TimeSpan.FromSeconds(2));
            }
            else
            {
                // With no script-src, the directive is appended after a space, preceded by a
                // semicolon where the policy lacks one, and ends with a semicolon.
                string separator = contentSecurityPolicy.Trim().Length == 0 || contentSecurityPolicy.TrimEnd().EndsWith(";") ? "" : ";";
                // Example: "default-src 'self'" becomes "default-src 'self'; script-src 'self'
                // 'unsafe-inline' 'sha256-h';", and an empty policy yields the directive with a
                // leading space.
                contentSecurityPolicy = $"{contentSecurityPolicy}{separator} {newCSPValue} {joinedScriptHashes};";
            }

            return contentSecurityPolicy;
        }
    }
}
