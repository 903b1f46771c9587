using Dratavo.Api.Metadata.Generators;
using Dratavo.MobiControl.Webhooks.Web.Controllers;
using Xunit;

namespace Backend.Tests.ApiMetadata;

public class WebApiCodeTests
{
    [Fact]
    public void GeneratesAbstractControllerBaseFromContractInterfaces()
    {
        var code = new WebApiCode(typeof(IWebhooksController).Assembly.Location).ToString();

        Assert.Contains("namespace Dratavo.MobiControl.Webhooks.Web.Controllers", code);
        Assert.Contains("\t[Authorize]\r\n\tpublic abstract class WebhooksControllerBase : ApiController, IWebhooksController", code);
        Assert.Contains("\t\t[HttpPut]\r\n\t\t[Route(\"webhooks/status/{referenceId}\")]\r\n"
            + "\t\tpublic abstract bool UpdateStatus(string referenceId, Dratavo.MobiControl.Webhooks.Web.Contracts.WebhookStatus status);", code);
        Assert.Contains("\t\t[HttpGet]\r\n\t\t[Route(\"webhooks\")]\r\n\t\tpublic abstract System.Collections.Generic.IReadOnlyCollection<", code);
    }
}
