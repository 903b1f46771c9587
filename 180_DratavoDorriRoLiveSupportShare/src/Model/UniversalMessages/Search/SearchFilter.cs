/*
 * Bit flags choosing what a search covers. Device | Users is 18, and None is 0, with no bits set.
 */
using System;

namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Search
{
    [Flags]
    public enum SearchFilter
    {
        None = 0,
        Technician = 1,
        Device = 2,
        SupportRequest = 4,
        Devices = 8,
        Users = 16
    }
}
