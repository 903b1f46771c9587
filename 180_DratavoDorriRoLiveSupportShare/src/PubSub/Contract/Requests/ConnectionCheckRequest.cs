namespace Dratavo.DorriRo.LiveSupport.Share.PubSub.Contract.Requests;

/// <inheritdoc />
public class ConnectionCheckRequest: BaseRequest
{
}
