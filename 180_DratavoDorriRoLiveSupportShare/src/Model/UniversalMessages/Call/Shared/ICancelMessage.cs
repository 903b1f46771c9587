/*
 * Cancel messages expose a TransactionId that is marked Required for data-annotations validation.
 */
using System.ComponentModel.DataAnnotations;

namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Call.Shared
{
    public interface ICancelMessage
    {
        [Required]
        int TransactionId { get; set; }
    }
}
