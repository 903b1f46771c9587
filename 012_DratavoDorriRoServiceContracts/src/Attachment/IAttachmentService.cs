using Dratavo.DorriRo.Framework.Client.Connection;

namespace Dratavo.DorriRo.Service.Contracts.Attachment;

/// <summary>
/// REST client of the attachment service, created through IServiceClientFactory.
/// </summary>
[ServiceClient("attachment")]
public interface IAttachmentService : IBasicConnection
{
}
