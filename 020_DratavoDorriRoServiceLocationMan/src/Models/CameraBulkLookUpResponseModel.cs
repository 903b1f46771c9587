/*
 * Extends a camera lookup row with the lookup result: name uniqueness, an XvaId and an error code.
 */
using System.Diagnostics.CodeAnalysis;

namespace Dratavo.DorriRo.Service.LocationManager.Api.Models
{
    public record CameraBulkLookUpResponseModel : CameraBulkLookUpModel
    {
        public bool IsCameraNameUnique { get; init; }
        public int? XvaId { get; init; }
        public string ErrorCode { get; init; }
        /// <summary>
        /// True only when the name is unique, an XvaId was found and no error code is set.
        /// </summary>
        public bool IsRowValid => IsCameraNameUnique && XvaId.HasValue && ErrorCode == null;
    }
}
