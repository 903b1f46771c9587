/*
 * Converts a Microsoft Graph message and its attachment list into a MimeKit MimeMessage, and
 * supplies an HTML-to-plain-text converter. ToMimeMessage copies the id and subject, then the
 * sender and recipients, then fills a BodyBuilder. Attachments are added before the body text
 * because adding an inline file rewrites content ids inside graphMessage.Body.Content, and the
 * body step then copies that content. HtmlToPlainTextConverter streams HTML tokens and writes only
 * trimmed text, skipping whatever lies between an opening html tag and the next body tag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using log4net;
using Microsoft.Graph;
using MimeKit;
using MimeKit.Text;
using MimeKit.Utils;
using ContentType = Microsoft.Graph.ContentType;
using TextConverter = MimeKit.Text.TextConverter;

namespace Dratavo.DorriRo.Service.Email.RestApi.Models
{
    /// <summary>
    /// Contains extensions for graph models.
    /// </summary>
    public static class GraphModelExtensions
    {
        /// <summary>
        /// Logger
        /// </summary>
        private static readonly ILog s_log = LogManager.GetLogger(typeof(GraphModelExtensions));

        /// <summary>
        /// Converts a graph message into an email message.
        /// </summary>
        /// <param name="graphMessage">The data associated with the received graph mime message.</param>
        /// <param name="attachments">The list of attachments associated with the received graph message.</param>
        /// <returns>Returns the converted mime message.</returns>
        public static MimeMessage ToMimeMessage(this Message graphMessage, IList<Attachment> attachments)
        {
            if (graphMessage == null)
            {
                throw new ArgumentNullException(nameof(graphMessage));
            }

            var mimeMessage = new MimeMessage {
                MessageId = graphMessage.InternetMessageId ?? graphMessage.Id,
                Subject = (graphMessage.Subject ?? string.Empty)
            };

            mimeMessage.AddSenderAndRecipientsToMimeMessage(graphMessage);

            var body = new BodyBuilder();
            // Must run before SetMessageContentToBodyBuilder. Inline attachments replace content
            // ids in graphMessage.Body.Content, and the next call copies that rewritten content;
            // swapping the two calls would leave the body referring to the Graph content ids
            // instead of the generated ones.
            body.SetBodyToMimeMessage(graphMessage, attachments);
            body.SetMessageContentToBodyBuilder(graphMessage);

            mimeMessage.Body = body.ToMessageBody();

            return mimeMessage;
        }

        /// <summary>
        /// This method sets the Graph message body's content into the passed MIME Message body.
        /// </summary>
        /// <param name="body">Represents the MIME message body.</param>
        /// <param name="graphMessage">Represents the Graph message.</param>
        private static void SetMessageContentToBodyBuilder(this BodyBuilder body, Message graphMessage)
        {
            // Body must be non-null; every content type other than Html goes into TextBody.
            if (graphMessage.Body.ContentType == BodyType.Html)
            {
                body.HtmlBody = graphMessage.Body.Content;
                return;
            }

            body.TextBody = graphMessage.Body.Content;
        }

        /// <summary>
        /// This method adds from, to, cc and bcc recipients into the passed MIME Message.
        /// </summary>
        /// <param name="mimeMessage">Represents the MIME Message.</param>
        /// <param name="graphMessage">Represents the Graph message.</param>
        private static void AddSenderAndRecipientsToMimeMessage(this MimeMessage mimeMessage, Message graphMessage)
        {
            // From and its EmailAddress must be set, unlike the recipient lists, each of which may
            // be null and is then skipped.
            mimeMessage.From.Add(new MailboxAddress(graphMessage.From.EmailAddress.Name, graphMessage.From.EmailAddress.Address));

            if (graphMessage.ToRecipients is not null)
            {
                foreach (var toRecipient in graphMessage.ToRecipients)
                {
                    mimeMessage.To.Add(new MailboxAddress(toRecipient.EmailAddress.Name, toRecipient.EmailAddress.Address));
                }
            }

            if (graphMessage.CcRecipients is not null)
            {
                foreach (var ccRecipient in graphMessage.CcRecipients)
                {
                    mimeMessage.Cc.Add(new MailboxAddress(ccRecipient.EmailAddress.Name, ccRecipient.EmailAddress.Address));
                }
            }

            if (graphMessage.BccRecipients is null)
            {
                return;
            }

            foreach (var bccRecipient in graphMessage.BccRecipients)
            {
                mimeMessage.Bcc.Add(new MailboxAddress(bccRecipient.EmailAddress.Name, bccRecipient.EmailAddress.Address));
            }
        }

        /// <summary>
        /// This method sets the Graph message body's attachments into the passed MIME Message body.
        /// </summary>
        /// <param name="body">Represents the MIME message body.</param>
        /// <param name="graphMessage">Represents the Graph message.</param>
        /// <param name="attachments">The list of attachments.</param>
        private static void SetBodyToMimeMessage(this BodyBuilder body, Message graphMessage, IList<Attachment> attachments)
        {
            // With no attachment list, no files are added and the body content is left unchanged.
            if (attachments == null)
            {
                return;
            }

            foreach (var attachment in attachments)
            {
                switch (attachment)
                {
                    case FileAttachment fileAttachment:
                    {
                        var contentType = fileAttachment.ToContentType();
                        // A null IsInline counts as not inline, so the file becomes a regular
                        // attachment.
                        if (fileAttachment.IsInline.GetValueOrDefault())
                        {
                            var linkedResource = body.LinkedResources.Add(fileAttachment.Name, fileAttachment.ContentBytes, contentType);
                            // A new content id is generated for every inline resource, whatever id
                            // the Graph attachment carried.
                            linkedResource.ContentId = MimeUtils.GenerateMessageId();

                            // Rewrites every ordinal occurrence of the Graph content id in the
                            // caller's message body to the new id. For example, a reference
                            // cid:image001 with ContentId image001 becomes cid: followed by the
                            // generated id, so the HTML points at the linked resource.
                            if (!string.IsNullOrEmpty(fileAttachment.ContentId))
                            {
                                graphMessage.Body.Content = graphMessage.Body.Content.Replace(fileAttachment.ContentId, linkedResource.ContentId, StringComparison.Ordinal);
                            }

                            break;
                        }

                        body.Attachments.Add(fileAttachment.Name, fileAttachment.ContentBytes, contentType);
                        break;
                    }
                    // Item, reference, null and unknown attachments are only logged and dropped;
                    // the conversion still succeeds without them.
                    case ItemAttachment ia:
                        s_log.ErrorFormat("The item attachment {0} for message {1}", ia.Id, graphMessage.Id);
                        break;
                    case ReferenceAttachment ra:
                        s_log.ErrorFormat("The reference attachment {0} for message {1}", ra.Id, graphMessage.Id);
                        break;
                    case null:
                        s_log.ErrorFormat("The attachment for message {0} is null", graphMessage.Id);
                        break;
                    default:
                        s_log.ErrorFormat("Unknown attachment type {0} for message {1}", attachment.GetType(), graphMessage.Id);
                        break;
                }
            }
        }

        /// <summary>
        /// This method converts Graph message attachment into content type.
        /// </summary>
        /// <param name="fileAttachment">The Graph message attachment.</param>
        /// <returns>The converted content type.</returns>
        private static MimeKit.ContentType ToContentType(this FileAttachment fileAttachment)
        {
            // A value such as image/png splits into exactly two parts and is used directly. A null
            // value, or one with no slash or more than one slash, falls back to the file name.
            var parts = fileAttachment.ContentType?.Split('/');
            if (parts is null || parts.Length != 2)
            {
                return GetContentTypeFromFileName(fileAttachment.Name);
            }

            return new MimeKit.ContentType(parts[0], parts[1]);
        }

        /// <summary>
        /// Determines the content type from the given file name.
        /// </summary>
        /// <param name="fileName">The file name.</param>
        /// <returns>The content type matching the file name.</returns>
        private static MimeKit.ContentType GetContentTypeFromFileName(string fileName)
        {
            // MimeTypes maps the file name's extension to a MIME type string, which is then
            // parsed.
            return MimeKit.ContentType.Parse(MimeTypes.GetMimeType(fileName));
        }
    }

    /// <summary>
    /// MimeKit text converter that turns an HTML body into plain text, keeping only text data and
    /// emitting line breaks for br and p tags.
    /// </summary>
    public class HtmlToPlainTextConverter : TextConverter
    {
        public override TextFormat InputFormat => TextFormat.Html;

        public override TextFormat OutputFormat => TextFormat.Text;

        public override void Convert(TextReader reader, TextWriter writer)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            // True while text should be written; it starts true so fragments without an html tag
            // are written from the start.
            var writeText = true;
            var tokenizer = new HtmlTokenizer(reader);

            while (tokenizer.ReadNextToken(out var token))
            {
                switch (token.Kind)
                {
                    case HtmlTokenKind.Tag:
                        HtmlTagToken tag = (HtmlTagToken)token;

                        if (writeText)
                        {
                            switch (tag.Id)
                            {
                                // An opening html tag suppresses output until a body tag appears,
                                // so head content such as a title is skipped.
                                case HtmlTagId.Html when !tag.IsEndTag:
                                    writeText = false;
                                    break;
                                case HtmlTagId.Body when tag.IsEndTag:
                                    writeText = true;
                                    break;
                                // Opening and closing tags both write a line break, so <p>Hi</p>
                                // yields a break, Hi, and another break.
                                case HtmlTagId.Br:
                                case HtmlTagId.P:
                                    writer.WriteLine();
                                    break;
                            }
                        }
                        else if (tag.Id == HtmlTagId.Body)
                        {
                            writeText = true;
                        }

                        break;
                    case HtmlTokenKind.Data:
                        if (writeText)
                        {
                            // Each text run is trimmed and whitespace-only runs are dropped, so
                            // spaces between runs are lost: a <b>b</b> gives ab.
                            var data = ((HtmlDataToken)token).Data ?? string.Empty;
                            var text = data.Trim();

                            if (!string.IsNullOrWhiteSpace(text))
                            {
                                writer.Write(text);
                            }
                        }

                        break;
                }
            }
        }
    }
}
