using System.Text.Json.Serialization;
using Dratavo.DorriRo.LiveSupport.Share.Model.Users;

namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Signaling;

/// <summary>
/// Short JSON names keep the setup reply small; renaming them breaks clients.
/// </summary>
public class SignalingSetupResponse : MellerexMessage
{
    [JsonPropertyName("ep")]
    public MessageEndPoint EndPoint { get; set; }

    /// <summary>
    /// How often client should publish keep alive response.
    /// </summary>
    [JsonPropertyName("ki")]
    public int ClientKeepAliveInSec { get; set; }

    /// <summary>
    /// Server-side limits the client should apply.
    /// </summary>
    [JsonPropertyName("cs")]
    public ClientConfigutation ClientSettings { get; set; }

    /// <summary>
    /// Copy of the external id of the user.
    /// </summary>
    [JsonPropertyName("eid")]
    public string UserExternalId { get; set; }

    /// <summary>
    /// Copy of the User Type value. Can assume two values: USER=0 or DEVICE=1.
    /// </summary>
    [JsonPropertyName("ut")]
    public ParticipantType? UserType { get; set; }

    /// <summary>
    /// Copy of the User Name value e.g. 'super'.
    /// </summary>
    [JsonPropertyName("un")]
    public string UserName { get; set; }
}

/// <summary>
/// Settings pushed from server to clients.
/// </summary>
public class ClientConfigutation
{
    /// <summary>
    /// PAX Agent Participant limit per room.
    /// </summary>
    [JsonPropertyName("pl")]
    public int ParticipantLimitPerRoom { get; set; }

    /// <summary>
    /// Represent timeout in seconds for call invitaton expiry.
    /// </summary>
    [JsonPropertyName("ct")]
    public int? CallInviteTimeoutInSec { get; set; }
}
