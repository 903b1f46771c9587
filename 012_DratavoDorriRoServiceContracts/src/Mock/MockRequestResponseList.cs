using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Dratavo.DorriRo.Service.Contracts.Mock
{
    /// <summary>
    /// Model used to receive and respond to mock http requests with a collection of objects
    /// </summary>
    [DataContract]
    public class MockRequestResponseList : MockRequest
    {
        /// <summary>
        /// Gets or sets the serialized object to return for the response, before paginating it, if one is being used
        /// </summary>
        [DataMember(Name = "responseList")]
        public ICollection<object>? ResponseList { get; set; }

        /// <summary>
        /// Gets or sets a flag to determine whether to append this response object to previously configured response objects
        /// This comes in handy when mocking a collection that is paginated but is to consist of more records than the
        /// maximum allowed per page
        /// </summary>
        [DataMember(Name = "appendToExistingList")]
        public bool AppendToExistingList { get; set; }

        /// <summary>
        /// Gets or sets a flag to determine whether the object added already exists in the ResponseObject list
        /// </summary>
        [DataMember(Name = "ignoreDuplicateListItems")]
        public bool IgnoreDuplicateListItems { get; set; }
    }
}
