/*
 * Request with no data of its own; only its type and IsRemoteRequest are sent.
 */
namespace Dratavo.Mellerex.Share.PubSub.Contract.Requests;

public class ConnectionCheckRequest : BaseRequest
{
}
