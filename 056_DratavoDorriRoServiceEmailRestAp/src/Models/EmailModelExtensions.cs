using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Mail;
using System.Text;
using System.Text.RegularExpressions;
using AngleSharp;
using HtmlAgilityPack;
using log4net;
using Meziantou.Framework.Sanitizers;
using MimeKit;
using PreMailer.Net;
using QuillJS.Delta.Net;
using Dratavo.DorriRo.Framework.Configuration.Providers;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.SelfHost.Helpers;
using Dratavo.DorriRo.Service.Contracts.Email;
using Dratavo.DorriRo.Service.Email.RestApi.Properties;
using Dratavo.DorriRo.Service.Email.RestApi.Providers;

namespace Dratavo.DorriRo.Service.Email.RestApi.Models
{
    /// <summary>
    /// Contains extensions for email models.
    /// </summary>
    public static class EmailModelExtensions
    {
        /// <summary>
        /// Logger
        /// </summary>
        private static readonly ILog s_log = LogManager.GetLogger(typeof(EmailModelExtensions));

        /// <summary>
        /// Represents a pattern that matches CSS content that is spammy or malicious.
        /// Used when scrubbing the style blocks of inbound emails, removing any suspicious declarations.
        /// </summary>
        private static readonly Regex s_suspiciousStyleContentRegex = new Regex(
            @"expression\s*\(" +
            @"|javascript\s*:" +
            @"|vbscript\s*:" +
            @"|-moz-binding" +
            @"|behaviou?r\s*:" +
            @"|@import" +
            @"|url\s*\(\s*[""']?\s*" +
            @"(?:javascript|vbscript|data)\s*:",
            RegexOptions.IgnoreCase | RegexOptions.Compiled,
            TimeSpan.FromSeconds(1)
        );

        /// <summary>
        /// URL scheme that is tokenized so that it is kept intact while the markup is sanitized.
        /// </summary>
        private const string SafeAngleSharpSchemeSeparatorToken = "cid:";

        /// <summary>
        /// Converts the email message into a mime message body builder.
        /// </summary>
        /// <param name="email">Data associated with the email message.</param>
        /// <returns>The body builder of the converted email message.</returns>
        public static BodyBuilder ToBodyBuilder(this OutboundEmailModel email)
        {
            // The body is always routed through FormatBody so outbound mail gets the reply notice,
            // sanitization and CSS scrubbing before MimeKit sees it.
            string htmlBody = FormatBody(email);
            return new BodyBuilder
            {
                HtmlBody = htmlBody
            };
        }

        /// <summary>
        /// Formats the email body to match the HTML markup expected by email clients.
        /// </summary>
        /// <param name="email">The data associated with the email message.</param>
        /// <returns>The email body formatted into valid HTML code. Any Quill markup will be translated into inline HTML and CSS declarations.</returns>
        public static string FormatBody(this OutboundEmailModel email)
        {
            if (email == null)
            {
                throw new ArgumentNullException(nameof(email));
            }

            string emailBodyHtml = email.Body;

            // The raw body is kept as HTML when it does not parse as Quill delta; only a
            // successful parse replaces it with composed HTML.
            var deltaFormat = email.Body.ToDeltaFormat();
            if (deltaFormat != null)
            {
                emailBodyHtml = deltaFormat.ComposeHtml();
            }

            // Add reply notice if not already included in email body
            if (!email.HasReplyDelimiter)
            {
                // The template receives the reply delimiter text as {0} and the body as {1}; the
                // notice is added before sanitizing, so it is sanitized along with the body.
                emailBodyHtml = string.Format(
                    CultureInfo.InvariantCulture,
                    Resources.Body_OutboundEmailTemplateHTMLFormat,
                    Resources.Body_ReplyDelimeterText,
                    emailBodyHtml
                );
            }

            // Only class and style are added to the allowed attributes; everything else follows
            // the sanitizer's defaults.
            var sanitizer = new HtmlSanitizer
            {
                // Allow style attribute to handle inline CSS
                ValidAttributes = { "class", "style" }
            };

            // Allow style element to handle style sheets
            sanitizer.BlockedElements.Remove("style");
            // The style element must be both unblocked and allowed, otherwise style sheets are
            // stripped before SanitizeInlineCSS can scrub them declaration by declaration.
            sanitizer.ValidElements.Add("style");

            emailBodyHtml = SanitizeInlineCSS(sanitizer.SanitizeHtmlFragment(emailBodyHtml));

            return emailBodyHtml;
        }

        /// <summary>
        /// Converts a email message into an email mime message.
        /// </summary>
        /// <param name="email">The data associated with the email message.</param>
        /// <param name="builder">The body builder to build the email message body.</param>
        /// <param name="outboundConfiguration">The outbound email configuration data required for constructing the email message.</param>
        /// <param name="autoResponseEmailProvider">An auto response email provider</param>
        /// <returns>Returns the converted email message.</returns>
        public static MimeMessage ToMailMessage(this OutboundEmailModel email, BodyBuilder builder, OutboundEmailConfiguration outboundConfiguration, IAutoResponseEmailProvider autoResponseEmailProvider)
        {
            if (email == null)
            {
                throw new ArgumentNullException(nameof(email));
            }

            if (builder == null)
            {
                throw new ArgumentNullException(nameof(builder));
            }

            if (outboundConfiguration == null)
            {
                throw new ArgumentNullException(nameof(outboundConfiguration));
            }

            if (autoResponseEmailProvider == null)
            {
                throw new ArgumentNullException(nameof(autoResponseEmailProvider));
            }

            var message = new MimeMessage
            {
                Subject = (email.Subject ?? string.Empty)
            };

            // Recipients are split into To, Cc and Bcc by their RecipientType; any other type is
            // not added to the message.
            message.To.AddRange(email.Recipients.Where(w => w.RecipientType == RecipientType.To).Select(r => new MailboxAddress(r.Name, r.Address)));
            message.Cc.AddRange(email.Recipients.Where(w => w.RecipientType == RecipientType.Cc).Select(r => new MailboxAddress(r.Name, r.Address)));
            message.Bcc.AddRange(email.Recipients.Where(w => w.RecipientType == RecipientType.Bcc).Select(r => new MailboxAddress(r.Name, r.Address)));

            message.Body = builder.ToMessageBody();

            // The sender always comes from the outbound configuration, never from the model, so
            // every message leaves from the service address.
            message.From.Add(new MailboxAddress(outboundConfiguration.FromName, outboundConfiguration.Email));

            // Prevent automatic replies to email
            var smtpHeader = autoResponseEmailProvider.GetAutoResponseSupressHeaders();
            // A null header list means no suppression headers are added; the message is still
            // returned.
            if (smtpHeader != null)
            {
                foreach (var header in smtpHeader)
                {
                    message.Headers.Add(header);
                }
            }

            return message;
        }

        /// <summary>
        /// Converts a mime message into an email message.
        /// </summary>
        /// <param name="message">The data associated with the received mime message.</param>
        /// <param name="inboundConfig">The inbound email configuration data for the inbound email service instance.</param>
        /// <param name="outboundConfig">The outbound email configuration data for the inbound email service instance.</param>
        /// <param name="groupsConfigs">The inbound and outbound configs of every other group of the given instance of inbound email service (whether in a another group of different cluster or same cluster).</param>
        /// <returns>The converted inbound email model.</returns>
        public static InboundEmailModel ToInboundEmailModel(this MimeMessage message, InboundEmailConfiguration inboundConfig, OutboundEmailConfiguration outboundConfig, IEnumerable<IConfigurationProvider> groupsConfigs)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            // The sender is the first mailbox in the From header, including mailboxes inside a
            // group; it is null when the header holds no mailbox.
            var sender = message.From.Mailboxes.FirstOrDefault();
            // The service's own addresses are dropped here, so a message sent to the service does
            // not list it as a recipient.
            var recipients = GetRecipients(inboundConfig, outboundConfig, message.To, message.Cc, message.Bcc);

            // If the 'Groups' feature flag is enabled then filter groups recipients
            if (FeatureToggles.IsEnabled("Groups"))
            {
                // With the flag on, recipients that belong to any other group's mailbox are
                // removed as well.
                recipients = FilterForAllGroups(groupsConfigs, recipients);
            }

            // Plain text is the fallback body; it stays in use, with IsHtml false, when the
            // message has no HTML part.
            var body = (message.TextBody ?? string.Empty).Trim();
            var isHtml = false;

            if (!string.IsNullOrEmpty(message.HtmlBody))
            {
                try
                {
                    // Define a sanitizer and allow the style attribute to handle any inline CSS declarations
                    var sanitizer = new HtmlSanitizer();
                    sanitizer.ValidAttributes.Add("class");
                    sanitizer.ValidAttributes.Add("style");

                    // Move embedded stylesheet rules and clean up CSS in the email body
                    var contentHtml = ProtectUrlSchemes(PreMailer.Net.PreMailer.MoveCssInline(message.HtmlBody).Html, SafeAngleSharpSchemeSeparatorToken);

                    // Perform sanitization on the email body, which tokenizes and serializes its content via an AngleSharp Document object (required for CSS processing)
                    body = FormatHtmlBody(RestoreUrlSchemes(SanitizeInlineCSS(sanitizer.SanitizeHtmlFragment(contentHtml)), SafeAngleSharpSchemeSeparatorToken));

                    // Set only after every step succeeds, so a failure anywhere leaves the body as
                    // plain text with IsHtml false.
                    isHtml = true;
                }
                catch (Exception ex)
                {
                    s_log.Error($"Sanitization of the email's Html body has failed!");
                    s_log.Error($"Exception details", ex);

                    // On any failure the HTML is reduced to plain text rather than returned
                    // unsanitized.
                    body = message.HtmlBody.ToPlainText();
                }
            }

            return new InboundEmailModel {
                Sender = new EmailAddressModel {
                    Address = sender?.Address,
                    Name = sender?.Name
                },
                Recipients = recipients,
                Subject = message.Subject,
                Body = body,
                IsHtml = isHtml
            };
        }

        /// <summary>
        /// Filter out all recipients present in other groups.
        /// </summary>
        /// <param name="email">The data associated with the email message.</param>
        /// <param name="groupsConfigs">Other groups' configurations.</param>
        /// <returns>A list of filtered out email recipients (all recipients present in other groups).</returns>
        public static IEnumerable<RecipientEmailAddressModel> FilterForAllGroups(this OutboundEmailModel email, IEnumerable<IConfigurationProvider> groupsConfigs)
        {
            return FilterForAllGroups(groupsConfigs, email.Recipients);
        }

        /// <summary>
        /// Converts the specified HTML source to plain text.
        /// </summary>
        /// <param name="html">The HTML source to convert.</param>
        /// <returns>The converted plain text.</returns>
        private static string ToPlainText(this string html)
        {
            return new HtmlToPlainTextConverter().Convert(html);
        }

        /// <summary>
        /// Replaces URL scheme syntax within the given string so that special markup tokens can be preserved.
        /// </summary>
        /// <param name="content">The given content to search.</param>
        /// <param name="schemes">The URI schemes to place into the given text.</param>
        /// <returns>The provided content with all URI schemes safely tokenized.</returns>
        static string ProtectUrlSchemes(string content, params string[] schemes)
        {
            for (int i = 0; i < schemes.Length; i++)
            {
                // Matching ignores case, so "CID:" is tokenized too; it is restored in lowercase.
                content = content.Replace(schemes[i], MakeSchemeSafe(schemes[i]), StringComparison.OrdinalIgnoreCase);
            }

            return content;
        }

        /// <summary>
        /// Restores URL scheme syntax within the given string from inserted safety tokens.
        /// </summary>
        /// <param name="content">The given content.</param>
        /// <param name="schemes">The URI schemes to restore.</param>
        /// <returns>The provided content with all URI scheme tokens restored.</returns>
        static string RestoreUrlSchemes(string content, params string[] schemes)
        {
            for (int i = 0; i < schemes.Length; i++)
            {
                // Must use the same scheme list as ProtectUrlSchemes or tokens would remain in the
                // output.
                content = content.Replace(MakeSchemeSafe(schemes[i]), schemes[i], StringComparison.OrdinalIgnoreCase);
            }

            return content;
        }

        /// <summary>
        /// Scrubs inline CSS declarations of any suspicious contents which could potentially be spam or malicious.
        /// </summary>
        /// <param name="contentHtml">The source HTML content to process.</param>
        /// <returns>The HTML source with its inline CSS declarations scrubbed.</returns>
        private static string SanitizeInlineCSS(string contentHtml)
        {
            // Null and empty input pass through unchanged without parsing.
            if (string.IsNullOrEmpty(contentHtml))
            {
                return contentHtml;
            }

            try
            {
                // Parse the content as a DOM fragment and filter out style declarations individually
                var mainNode = contentHtml.GetMainNode();

                // Get all nodes with 'style' attribute
                foreach (var node in (mainNode.SelectNodes("//*[@style]") ?? new HtmlNodeCollection(null)).ToList())
                {
                    var scrubbedStyleDeclaration = ScrubStyleContents(node.GetAttributeValue("style", string.Empty));
                    node.SetAttributeValue("style", scrubbedStyleDeclaration);
                }

                // Remove any suspicious style blocks entirely (not inline with other elements)
                foreach (var node in (mainNode.SelectNodes("//style") ?? new HtmlNodeCollection(null)).Where(node => s_suspiciousStyleContentRegex.IsMatch(node.InnerHtml)).ToList())
                {
                    node.Remove();
                }

                return mainNode.OuterHtml;
            }
            catch (Exception ex)
            {
                // On a parse failure the input is returned as is; it has already been through the
                // HTML sanitizer.
                s_log.Error("CSS sanitization of the email body has failed; returning HTML-sanitized content without CSS scrubbing.", ex);

                return contentHtml;
            }
        }

        /// <summary>
        /// Filters out any suspicious declarations found in a given style block.
        /// </summary>
        /// <param name="styleAttribute">The CSS declarations of the style attribute.</param>
        /// <returns>The content of the style attribute with the given scrubbed of any suspicious styling.</returns>
        private static string ScrubStyleContents(string styleAttribute)
        {
            if (string.IsNullOrWhiteSpace(styleAttribute))
            {
                return styleAttribute;
            }

            // Declarations are split on ';' and each one matching the pattern is dropped. For
            // example "color:red;background:url(javascript:x)" becomes "color:red".
            var cleanedDeclarations = styleAttribute
                                        .Split(';')
                                        .Where(declaration => !s_suspiciousStyleContentRegex.IsMatch(declaration));

            return string.Join(";", cleanedDeclarations);
        }

        /// <summary>
        /// Formats a URL scheme into a token that keeps it intact while the markup is sanitized.
        /// </summary>
        /// <param name="scheme">The URL scheme to make safe.</param>
        /// <returns>A token string that can be replaced back into the URL scheme.</returns>
        private static string MakeSchemeSafe(string scheme)
        {
            // The trailing colon is removed so the token holds no scheme separator, for example
            // "cid:" gives "__dorriro_safe_scheme_cid__".
            return $"__dorriro_safe_scheme_{scheme.TrimEnd(':')}__";
        }

        /// <summary>
        /// Filters out recipients present in the group.
        /// </summary>
        /// <param name="groupsConfigs">Group's configurations.</param>
        /// <param name="recepients">An emails' recipients.</param>
        /// <returns>A list of filtered out email recipients (all recipients present in group).</returns>
        private static IEnumerable<RecipientEmailAddressModel> FilterForAllGroups(IEnumerable<IConfigurationProvider> groupsConfigs, IEnumerable<RecipientEmailAddressModel> recepients)
        {
            if (groupsConfigs == null)
            {
                return recepients;
            }

            // The removals go to a copy so the source sequence is not changed while it is being
            // enumerated.
            var finalRecipientList = recepients.ToList();
            foreach (var recipient in recepients)
            {
                foreach (var groupConfig in groupsConfigs)
                {
                    var inboundGroupConfig = groupConfig.ReadConfiguration<InboundEmailConfiguration>();
                    var outboundGroupConfig = groupConfig.ReadConfiguration<OutboundEmailConfiguration>();
                    // A recipient that matches any single group's addresses is removed; later
                    // matches just fail to remove again.
                    if (!ValidateRecipient(inboundGroupConfig, outboundGroupConfig, recipient.Address))
                    {
                        finalRecipientList.Remove(recipient);
                    }
                }
            }

            return finalRecipientList;
        }

        /// <summary>
        /// Gets recipients from a list of addresses.
        /// </summary>
        /// <param name="inboundConfig">The inbound email configuration data for the inbound email service instance.</param>
        /// <param name="outboundConfig">The outbound email configuration data for the inbound email service instance.</param>
        /// <param name="toMailList">A mail list of to addresses.</param>
        /// <param name="ccMailList">A mail list of cc addresses.</param>
        /// <param name="bccMailList">A mail list of bcc addresses.</param>
        /// <returns>The valid recipients of the message.</returns>
        private static IEnumerable<RecipientEmailAddressModel> GetRecipients(InboundEmailConfiguration inboundConfig, OutboundEmailConfiguration outboundConfig, InternetAddressList toMailList, InternetAddressList ccMailList, InternetAddressList bccMailList)
        {
            var recipients = new List<RecipientEmailAddressModel>();
            recipients.AddRange(toMailList.OfType<MailboxAddress>().Where(p => ValidateRecipient(inboundConfig, outboundConfig, p.Address)).Select(p => new RecipientEmailAddressModel { Address = p.Address, Name = p.Name, RecipientType = RecipientType.To }));
            recipients.AddRange(ccMailList.OfType<MailboxAddress>().Where(p => ValidateRecipient(inboundConfig, outboundConfig, p.Address)).Select(p => new RecipientEmailAddressModel { Address = p.Address, Name = p.Name, RecipientType = RecipientType.Cc }));
            recipients.AddRange(bccMailList.OfType<MailboxAddress>().Where(p => ValidateRecipient(inboundConfig, outboundConfig, p.Address)).Select(p => new RecipientEmailAddressModel { Address = p.Address, Name = p.Name, RecipientType = RecipientType.Bcc }));

            return recipients;
        }

        /// <summary>
        /// Validates the recipient email address is for the Dorriro server.
        /// </summary>
        /// <param name="inboundConfig">The inbound email configuration data for the inbound email service instance.</param>
        /// <param name="outboundConfig">The outbound email configuration data for the inbound email service instance.</param>
        /// <param name="recipientAddress">The recipient email address to be validated.</param>
        /// <returns>True if valid otherwise false.</returns>
        private static bool ValidateRecipient(InboundEmailConfiguration inboundConfig, OutboundEmailConfiguration outboundConfig, string recipientAddress)
        {
            // Addresses that are not valid email addresses are rejected first.
            if (!EmailProviderHelper.IsEmailAddress(recipientAddress))
            {
                return false;
            }

            // When the recipient email address is not the from email address
            // When the recipient email address is not the inbound email address
            // When the recipient email address is not the inbound email username
            if (string.Equals(outboundConfig.Email, recipientAddress, StringComparison.OrdinalIgnoreCase)
                || string.Equals(inboundConfig.UserName, recipientAddress, StringComparison.OrdinalIgnoreCase) || string.Equals(inboundConfig.Email, recipientAddress, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            try
            {
                var recipientEmail = new MailAddress(recipientAddress);
                // Also rejects user@domain where the user is the inbound login and the inbound
                // host ends with the domain, for example user "inbox" at domain "example.com" with
                // host "mail.example.com".
                if (string.Equals(inboundConfig.UserName, recipientEmail.User, StringComparison.OrdinalIgnoreCase) &&
                    !string.IsNullOrEmpty(inboundConfig.Host) &&
                    inboundConfig.Host.EndsWith(recipientEmail.Host, StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
            }
            catch (FormatException)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Formats a HTML email body to be more compatible with most mail clients.
        /// </summary>
        /// <param name="rawHtml">The raw HTML source to parse.</param>
        /// <returns>The resultant HTML content after being formatted.</returns>
        private static string FormatHtmlBody(string rawHtml)
        {
            var mainNode = rawHtml.GetMainNode();

            // Process <p> nodes first
            // Replace empty <p> nodes with line break <br> tags
            // Sets <p> with <p> child to line break
            var paragraphsXpath = "//p";
            // Empty paragraphs become <br> so blank lines stay one line high in mail clients;
            // paragraphs holding images are kept.
            foreach (var node in mainNode.SelectNodes(paragraphsXpath) ?? new HtmlNodeCollection(null))
            {
                if (!node.HasChildNodes && string.IsNullOrEmpty(node.InnerText))
                {
                    var brNode = HtmlNode.CreateNode("<br>");
                    node.ParentNode.ReplaceChild(brNode, node);
                }
                else if (node.HasChildNodes && node.Descendants("img").IsNullOrEmpty())
                {
                    if (node.ChildNodes.All(c => string.IsNullOrWhiteSpace(c.InnerText)))
                    {
                        foreach (var childNode in node.ChildNodes)
                        {
                            if (childNode.Descendants("img").IsNullOrEmpty())
                            {
                                var brNode = HtmlNode.CreateNode("<br>");
                                node.ParentNode.ReplaceChild(brNode, node);
                                break;
                            }
                        }
                    }
                }
            }

            // Process <p> nodes after <br> replacement
            // Replaces <p> node with <span> and adds a <br> after
            // Replicates empty line when saved in a rich text editor
            var spaceBetweenParagraphsXpath = "//p";
            // A second query is needed because the first pass replaced some paragraphs; each
            // remaining one becomes a span plus a trailing <br>, keeping its style.
            foreach (var node in mainNode.SelectNodes(spaceBetweenParagraphsXpath) ?? new HtmlNodeCollection(null))
            {
                var spanNode = HtmlNode.CreateNode("<span></span>");
                var brNode = HtmlNode.CreateNode("<br>");

                var style = node.GetAttributeValue("style", string.Empty);

                spanNode.InnerHtml = node.InnerHtml;
                spanNode.SetAttributeValue("style", style);

                // The <br> is placed after the paragraph before it is replaced, so it ends up
                // after the span.
                node.ParentNode.InsertAfter(brNode, node);
                node.ParentNode.ReplaceChild(spanNode, node);
            }

            // Remove attributes that are not needed
            var shaderXPath = "//hr";
            foreach (var node in mainNode.SelectNodes(shaderXPath)?.Where(w => w.Attributes.Contains("noshade")) ?? new HtmlNodeCollection(null))
            {
                node.Attributes.Remove("noshade");
            }

            var targetBlankXpath = "//a";
            // Any existing target is replaced so every link opens in a new window.
            foreach (var node in mainNode.SelectNodes(targetBlankXpath) ?? new HtmlNodeCollection(null))
            {
                if (node.Attributes.Contains("target"))
                {
                    node.Attributes.Remove("target");
                }

                node.Attributes.Add("target", "_blank");
            }

            return mainNode.OuterHtml;
        }
    }
}
