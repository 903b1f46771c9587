namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Chat;

/// <summary>
/// Request model for getting chat archive room history
/// </summary>
public class ChatArchiveGetAllRequest : MellerexMessage
{
    /// <summary>
    /// Number of records to skip (for pagination)
    /// </summary>
    public int? Skip { get; set; }

    /// <summary>
    /// Number of records to take (for pagination)
    /// </summary>
    public int? Take { get; set; }
}
