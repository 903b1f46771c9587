using System.Runtime.Serialization;

namespace Dratavo.DorriRo.Service.Contracts.Mock
{
    /// <summary>
    /// Model returned when verifying a mock request was invoked
    /// </summary>
    [DataContract]
    public class MockVerifyModel
    {
        /// <summary>
        /// Gets a flag to indicate whether the mock was invoked at least once
        /// </summary>
        [DataMember(Name = "wasInvoked")]
        public bool WasInvoked => Times > 0;

        /// <summary>
        /// Gets or sets the number of times the mock was invoked
        /// </summary>
        [DataMember(Name = "times")]
        public int Times { get; set; }
    }
}
