namespace Dratavo.Mellerex.Share.Model.UniversalMessages
{
    using System;

    /// <summary>
    /// Bit flags to indicate properties to set in metadata when processing a request/response.
    /// </summary>
    [Flags]
    public enum MetadataOptions
    {
        None = 0,

        RequestContentLess = 1, // 1 => to indicate no content for Requests

        ResponseContentLess = 2, // 2 => to indicate no content for Response

        TargetUser = 4, // 4 => to indicate messages specific to users

        TargetServer = 8, // 8 => to indicate messages specific to servers
    }
}
