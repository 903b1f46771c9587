using System.Runtime.Serialization;

namespace Dratavo.DorriRo.Service.Contracts.Mock
{
    /// <summary>
    /// Model used to confirm the mock http request is configured
    /// </summary>
    [DataContract]
    public class MockSetup
    {
        /// <summary>
        /// Gets or sets a flag to indicate whether the mock setup was successful
        /// </summary>
        [DataMember(Name = "wasSuccessful")]
        public bool WasSuccessful { get; set; }

        /// <summary>
        /// Gets or sets the id of the mock http request
        /// </summary>
        [DataMember(Name = "id")]
        public string? MockId { get; set; }
    }
}
