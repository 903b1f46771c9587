using MimeKit;
using Xunit;
using Backend.Tests.SelfHost;
using Dratavo.DorriRo.Service.Contracts.Email;
using Dratavo.DorriRo.Service.Email.RestApi.Models;
using Dratavo.DorriRo.Service.Email.RestApi.Properties;
using Dratavo.DorriRo.Service.Email.RestApi.Providers;

namespace Backend.Tests.Email;

// Reading a received message asks the process-wide feature toggles, which other tests set.
[Collection(Backend.Tests.SystemManagement.SystemServiceCollection.Name)]
public class EmailModelTests
{
    private static readonly OutboundEmailConfiguration Outbound = new() { Email = "helpdesk@example.com", FromName = "Help desk" };

    [Fact]
    public void AMessageFromATemplateConvertsToMimeWithItsHtmlSanitised()
    {
        var template = new TemplateModel
        {
            Name = "TicketUpdated",
            Subject = "Ticket 7 updated",
            Body = "<p style=\"color:red;background:url(javascript:alert(1))\" onclick=\"steal()\">Hello <b>Ann</b></p><script>alert(1)</script>",
        };
        var email = new OutboundEmailModel
        {
            Subject = template.Subject,
            Body = template.Body,
            Recipients = new[]
            {
                new RecipientEmailAddressModel { Address = "ann@example.com", Name = "Ann", RecipientType = RecipientType.To },
                new RecipientEmailAddressModel { Address = "bob@example.com", RecipientType = RecipientType.Cc },
                new RecipientEmailAddressModel { Address = "carl@example.com", RecipientType = RecipientType.Bcc },
            },
        };
        var autoResponse = FakeOf.Create<IAutoResponseEmailProvider>(("GetAutoResponseSupressHeaders", (_, _) => new[] { new Header("Auto-Submitted", "auto-generated") }));

        var message = email.ToMailMessage(email.ToBodyBuilder(), Outbound, autoResponse);

        Assert.Equal("Ticket 7 updated", message.Subject);
        Assert.Equal("helpdesk@example.com", message.From.Mailboxes.Single().Address);
        Assert.Equal("ann@example.com", message.To.Mailboxes.Single().Address);
        Assert.Equal("bob@example.com", message.Cc.Mailboxes.Single().Address);
        Assert.Equal("carl@example.com", message.Bcc.Mailboxes.Single().Address);
        Assert.Equal("auto-generated", message.Headers["Auto-Submitted"]);

        var html = message.HtmlBody;
        Assert.Contains(Resources.Body_ReplyDelimeterText, html);
        Assert.Contains("Hello <b>Ann</b>", html);
        Assert.Contains("color: rgba(255, 0, 0, 1)", html);
        Assert.DoesNotContain("script", html);
        Assert.DoesNotContain("onclick", html);
        Assert.DoesNotContain("javascript", html);
    }

    [Fact]
    public void AReceivedMessageLosesTheServiceAddressesAndUnsafeHtml()
    {
        var message = new MimeMessage { Subject = "Printer" };
        message.From.Add(new MailboxAddress("Ann", "ann@example.com"));
        message.To.Add(new MailboxAddress("Help desk", "helpdesk@example.com"));
        message.To.Add(new MailboxAddress("Bob", "bob@example.com"));
        message.Cc.Add(new MailboxAddress("Inbox", "inbox@example.com"));
        message.Body = new BodyBuilder { HtmlBody = "<html><head><style>p { color: blue }</style></head><body><p>Jammed</p><img src=\"cid:photo1\"><script>alert(1)</script></body></html>" }.ToMessageBody();
        var inbound = new InboundEmailConfiguration { Email = "inbox@example.com", UserName = "inbox", Host = "mail.example.com" };

        var received = message.ToInboundEmailModel(inbound, Outbound, null);

        Assert.Equal("ann@example.com", received.Sender.Address);
        Assert.Equal("bob@example.com", received.Recipients.Single().Address);
        Assert.True(received.IsHtml);
        Assert.Contains("Jammed", received.Body);
        Assert.Contains("color: rgba(0, 0, 255, 1)", received.Body);
        Assert.Contains("cid:photo1", received.Body);
        Assert.DoesNotContain("script", received.Body);
    }

    [Fact]
    public void AReceivedMessageWithoutASenderStillConverts()
    {
        var message = new MimeMessage { Subject = "Printer", Body = new TextPart("plain") { Text = "Jammed" } };
        message.To.Add(new MailboxAddress("Bob", "bob@example.com"));

        var received = message.ToInboundEmailModel(new InboundEmailConfiguration { Email = "inbox@example.com" }, Outbound, null);

        Assert.Null(received.Sender.Address);
        Assert.Equal("bob@example.com", received.Recipients.Single().Address);
        Assert.Equal("Jammed", received.Body);
    }
}
