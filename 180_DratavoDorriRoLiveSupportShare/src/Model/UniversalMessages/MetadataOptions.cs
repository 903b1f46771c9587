/*
 * Bit flags for message metadata. None is 0, and TargetUser | TargetServer is 12.
 */
using System;

namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages
{
    [Flags]
    public enum MetadataOptions
    {
        None = 0,
        RequestContentLess = 1 << 0,
        ResponseContentLess = 1 << 1,
        TargetUser = 1 << 2,
        TargetServer = 1 << 3
    }
}
