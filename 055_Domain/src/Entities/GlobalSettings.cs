/*
 * String keys for stored settings such as cook, upload and collection times; being const, they are
 * compiled into callers, so a changed key needs those callers rebuilt.
 */
namespace Domain.Entities;

public static class GlobalSettings
{
    public const string DEV_INFO_INSERTED = "dev_info_inserted";
    /// <summary>
    /// Some stored keys differ from their constant names, here and at LAST_COOK_STATUS and
    /// LAST_FMD_SEND_TIME.
    /// </summary>
    public const string FIRST_COOK = "is_first_cook";
    public const string LAST_COOK_TIME = "last_cook_time";
    public const string NEXT_COOK_TIME = "next_cook_time";
    public const string LAST_UPLOAD_TIME = "last_upload_time";
    public const string LAST_COOK_STATUS = "cook_status";
    public const string LAST_COOK_SIZE = "last_cook_size";
    public const string LAST_COLLECT_TIME = "last_collection_time";
    public const string NEXT_COLLECT_TIME = "next_collection_time";
    public const string LAST_OVERCHARGE = "last_overcharge";
    public const string LAST_FMD_SEND_TIME = "last_find_feed_send_time";
    public const string PREF_LAST_WATCHLIST_NOTICE = "last_watchlist_notice";
    public const string LAST_SESSION_DATA = "last_session_data";
    public const string UNLISTED_APPS_LAST_SENT = "unlisted_apps_last_sent";
}
