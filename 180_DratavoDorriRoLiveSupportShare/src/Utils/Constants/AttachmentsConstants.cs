/*
 * Limits and default extension lists for attachments: size bounds in bytes and comma-separated
 * allow and block lists.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.Utils.Constants;

public class AttachmentsConstants
{
    public const int MinAttachmentsMaximumSizeBytes = 1;
    /// <summary>
    /// 104857600 bytes is 100 MiB; the default 20971520 is 20 MiB.
    /// </summary>
    public const int MaxAttachmentsMaximumSizeBytes = 104857600;
    public const int DefaultAttachmentsMaximumSizeBytes = 20971520;
    public const int MaxDeletionPolicyInDays = 365;
    /// <summary>
    /// Matches comma-separated extensions, each starting with a dot and made of dot-separated parts
    /// without dots, spaces or commas: ".pdf,.tar.gz" matches, ".pdf, .doc" and "pdf" do not.
    /// </summary>
    public const string AttachmentsFilterPattern = @"^\.(?:[^.\s,]+(?:\.[^.\s,]+)*)(?:,\.(?:[^.\s,]+(?:\.[^.\s,]+)*))*$";

    public const string DefaultAttachmentsWhiteList = ".pdf,.doc,.docx,.xls,.xlsx,.ppt,.pptx,.txt,.csv," +
                                                      ".jpg,.jpeg,.png,.gif,.svg," +
                                                      ".mp4,.mov,.avi,.webm," +
                                                      ".mp3,.wav,.ogg," +
                                                      ".zip,.rar,.7z,.log";

    public const string DefaultAttachmentsBlackList = ".exe,.bat,.cmd,.sh,.msi,.com,.scr,.pif,.jar,.js,.vbs,.ps1,.py," +
                                                      ".rb,.pl,.php,.asp,.aspx,.iso,.img,.vhd,.vmdk,.tar.gz,.bz2,.dmg";
}
