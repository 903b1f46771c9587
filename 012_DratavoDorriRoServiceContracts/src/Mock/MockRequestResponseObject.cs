using System.Runtime.Serialization;

namespace Dratavo.DorriRo.Service.Contracts.Mock
{
    /// <summary>
    /// Model used to receive and respond to mock http requests with an object
    /// </summary>
    [DataContract]
    public class MockRequestResponseObject : MockRequest
    {
        /// <summary>
        /// Gets or sets the serialized object to return for the response
        /// </summary>
        [DataMember(Name = "responseObject")]
        public object? ResponseObject { get; set; }
    }
}
