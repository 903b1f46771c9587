using System.Security.Cryptography;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Text;
using System.Xml;
using Microsoft.Extensions.Logging;

namespace Dratavo.DorriRo.VideoAgent.ONVIF.SOAP;

/// <summary>
/// Builds a SOAP 1.2 client for an ONVIF service; with a username, every request carries a
/// WS-Security UsernameToken with a password digest whose Created time is shifted by the device's
/// clock offset.
/// </summary>
public sealed partial class SoapClientBuilder
{
    public TInterface BuildClient<TInterface, TClientBase>(string url,
                                                           bool ignoreCertificateErrors,
                                                           TimeSpan? legacyAuthenticationOffset = null,
                                                           string username = null,
                                                           string password = null)
        where TInterface : class
        where TClientBase : ClientBase<TInterface>, TInterface
    {
        var binding = BindingBuilder.BuildSoapBinding(url);
        var client = (TClientBase)Activator.CreateInstance(typeof(TClientBase), binding, new EndpointAddress(url));
        if (client is null)
        {
            _logger.LogWarning("Could not create SOAP client {ClientType} for {Url}", typeof(TClientBase).Name, url);
            return null;
        }

        if (url.StartsWith("https", StringComparison.InvariantCulture))
        {
            AddHttpsSupport(_loggerFactory.CreateLogger<CustomValidator>(), client.ChannelFactory, ignoreCertificateErrors);
        }

        if (!string.IsNullOrEmpty(username))
        {
            client.Endpoint.EndpointBehaviors.Add(new UsernameTokenBehavior(username, password ?? string.Empty, legacyAuthenticationOffset ?? TimeSpan.Zero));
        }

        return client;
    }

    private sealed class UsernameTokenBehavior(string username, string password, TimeSpan offset) : IEndpointBehavior, IClientMessageInspector
    {
        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime) =>
            clientRuntime.ClientMessageInspectors.Add(this);

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
        }

        public void Validate(ServiceEndpoint endpoint)
        {
        }

        public object BeforeSendRequest(ref Message request, IClientChannel channel)
        {
            request.Headers.Add(new UsernameTokenHeader(username, password, DateTime.UtcNow.Add(offset)));
            return null;
        }

        public void AfterReceiveReply(ref Message reply, object correlationState)
        {
        }
    }

    private sealed class UsernameTokenHeader(string username, string password, DateTime created) : MessageHeader
    {
        private const string WsseNs = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";
        private const string WsuNs = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd";

        public override string Name => "Security";

        public override string Namespace => WsseNs;

        public override bool MustUnderstand => true;

        protected override void OnWriteHeaderContents(XmlDictionaryWriter writer, MessageVersion messageVersion)
        {
            var nonce = RandomNumberGenerator.GetBytes(16);
            var createdText = created.ToString("yyyy-MM-ddTHH:mm:ss.fffZ", System.Globalization.CultureInfo.InvariantCulture);
            // PasswordDigest = Base64(SHA1(nonce + created + password))
            var digest = SHA1.HashData([.. nonce, .. Encoding.UTF8.GetBytes(createdText + password)]);

            writer.WriteStartElement("UsernameToken", WsseNs);
            writer.WriteElementString("Username", WsseNs, username);
            writer.WriteStartElement("Password", WsseNs);
            writer.WriteAttributeString("Type", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-username-token-profile-1.0#PasswordDigest");
            writer.WriteString(Convert.ToBase64String(digest));
            writer.WriteEndElement();
            writer.WriteStartElement("Nonce", WsseNs);
            writer.WriteAttributeString("EncodingType", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary");
            writer.WriteString(Convert.ToBase64String(nonce));
            writer.WriteEndElement();
            writer.WriteElementString("Created", WsuNs, createdText);
            writer.WriteEndElement();
        }
    }
}
