namespace Dratavo.DorriRo.LiveSupport.Share.PubSub.Contract.Events;

/// <summary>
/// Message that will be published when the file saved in the file server A and needs to be distributed to the subscribed pod sabhas
/// </summary>
public class ChatAttachmentUploadedEvent: BaseEvent
{
  /// <summary>
  /// room's id that the file is saved in
  /// </summary>
  public Guid RoomId { get; set; }

  /// <summary>
  /// Id of the user who sent the file
  /// </summary>
  public Guid UserId { get; set; }

  /// <summary>
  /// Name of the file that will be used to identify the file in the file server
  /// </summary>
  public string FileName { get; set; }
  
  /// <summary>
  /// Size of the file
  /// </summary>
  public long FileSize { get; set; }
  
  /// <summary>
  /// Hash value of the file
  /// </summary>
  public string FileHash { get; set; }
}
