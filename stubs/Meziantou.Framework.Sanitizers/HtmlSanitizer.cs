// Stands in for Meziantou.Framework.Sanitizers (not served): the HtmlSanitizer members the e-mail
// service (056) calls. Blocked elements are removed with their content; the rest is handed on to
// the served HtmlSanitizer package (Ganss.Xss), which keeps only the valid elements and attributes.
using System;
using System.Collections.Generic;
using System.Linq;
using AngleSharp.Html.Parser;

namespace Meziantou.Framework.Sanitizers
{
    public class HtmlSanitizer
    {
        /// <summary>
        /// The elements that are kept; the content of other elements is kept without them.
        /// </summary>
        public ISet<string> ValidElements { get; } = new HashSet<string>(Ganss.Xss.HtmlSanitizerDefaults.AllowedTags, StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The attributes that are kept.
        /// </summary>
        public ISet<string> ValidAttributes { get; } = new HashSet<string>(Ganss.Xss.HtmlSanitizerDefaults.AllowedAttributes.Where(a => a != "class" && a != "style"), StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The elements that are removed with all they hold.
        /// </summary>
        public ISet<string> BlockedElements { get; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "script", "style", "iframe", "frame", "frameset", "object", "embed", "applet", "noscript", "template", "form", "head", "title", "meta", "link", "base",
        };

        /// <summary>
        /// Sanitizes a fragment of HTML.
        /// </summary>
        /// <param name="html">The HTML.</param>
        /// <returns>The HTML with only the valid elements and attributes.</returns>
        public string SanitizeHtmlFragment(string html)
        {
            if (string.IsNullOrEmpty(html))
            {
                return html;
            }

            var document = new HtmlParser().ParseDocument("<body></body>");
            var body = document.Body;
            foreach (var node in new HtmlParser().ParseFragment(html, body).ToList())
            {
                body.AppendChild(node);
            }

            foreach (var blocked in body.QuerySelectorAll("*").Where(e => BlockedElements.Contains(e.LocalName)).ToList())
            {
                blocked.Remove();
            }

            var sanitizer = new Ganss.Xss.HtmlSanitizer(new Ganss.Xss.HtmlSanitizerOptions
            {
                AllowedTags = new HashSet<string>(ValidElements.Where(e => !BlockedElements.Contains(e)), StringComparer.OrdinalIgnoreCase),
                AllowedAttributes = new HashSet<string>(ValidAttributes, StringComparer.OrdinalIgnoreCase),
                AllowedCssProperties = Ganss.Xss.HtmlSanitizerDefaults.AllowedCssProperties,
                AllowedSchemes = Ganss.Xss.HtmlSanitizerDefaults.AllowedSchemes,
                UriAttributes = Ganss.Xss.HtmlSanitizerDefaults.UriAttributes,
                AllowedAtRules = Ganss.Xss.HtmlSanitizerDefaults.AllowedAtRules,
            })
            {
                KeepChildNodes = true,
            };
            return sanitizer.Sanitize(body.InnerHtml);
        }
    }
}
