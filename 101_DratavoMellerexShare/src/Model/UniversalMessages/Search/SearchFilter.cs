/*
 * Combinable search-scope bit flags: Technician | Device equals 3, and None is 0.
 */
using System;

namespace Dratavo.Mellerex.Share.Model.UniversalMessages.Search
{
    [Flags]
    public enum SearchFilter
    {
        None = 0,
        Technician = 1,
        Device = 2,
        SupportRequest = 4,
    }
}
