namespace Dratavo.Mellerex.Share.Model.UniversalMessages.Call.Shared
{
    using System.ComponentModel.DataAnnotations;

    /// <summary>
    /// Represents a cancel message for a call transaction.
    /// </summary>
    public interface ICancelMessage
    {
        /// <summary>
        /// Gets or sets the transaction ID of the call.
        /// </summary>
        [Required]
        int TransactionId { get; set; }
    }
}
