/*
 * Two chat session kinds, with explicit numeric values 0 and 1.
 */
namespace Dratavo.HelpDesk.Framework.Client.Mellerex.Enums;

public enum ChatSessionTypes
{
    Adhoc = 0,
    SupportRequest = 1,
}
