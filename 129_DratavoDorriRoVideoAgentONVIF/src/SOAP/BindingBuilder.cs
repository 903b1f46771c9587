/*
 * Assembles a WCF CustomBinding for SOAP 1.2 calls without WS-Addressing, choosing an HTTPS or
 * plain HTTP transport from the URL prefix. BuildSoapBinding adds the text encoding element first
 * and the transport element last, because WCF expects the transport to be the final element of a
 * custom binding stack.
 */
using System.ServiceModel.Channels;

namespace Dratavo.DorriRo.VideoAgent.ONVIF.SOAP;

internal static class BindingBuilder
{
    private static void AddHttpTransportBindingElement(CustomBinding binding)
    {
        // Both size limits are raised from the small WCF defaults to Int32.MaxValue so that large
        // SOAP responses are not rejected, and cookies are kept across calls.
        HttpTransportBindingElement element = new()
        {
            AllowCookies = true,
            MaxBufferSize = Int32.MaxValue,
            MaxReceivedMessageSize = Int32.MaxValue
        };

        binding.Elements.Add(element);
    }

    private static void AddHttpsTransportBindingElement(CustomBinding binding)
    {
        HttpsTransportBindingElement element = new()
        {
            AllowCookies = true,
            MaxBufferSize = Int32.MaxValue,
            MaxReceivedMessageSize = Int32.MaxValue,
            RequireClientCertificate = false
        };

        binding.Elements.Add(element);
    }

    private static void AddMessageEncodingBindingElements(CustomBinding binding)
    {
        TextMessageEncodingBindingElement element = new()
        {
            MessageVersion = MessageVersion.CreateVersion(System.ServiceModel.EnvelopeVersion.Soap12, AddressingVersion.None)
        };

        binding.Elements.Add(element);
    }

    private static void AddTransportBindingElement(string url, CustomBinding binding)
    {
        if (url.StartsWith("https", StringComparison.InvariantCulture))
        {
            AddHttpsTransportBindingElement(binding);
        }
        else
        {
            AddHttpTransportBindingElement(binding);
        }
    }

    internal static Binding BuildSoapBinding(string url)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(url);

        CustomBinding binding = new();
        // The order matters: encoding must come before transport in the element list.
        AddMessageEncodingBindingElements(binding);
        AddTransportBindingElement(url, binding);

        return binding;
    }
}
