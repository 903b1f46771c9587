/*
 * Kinds of chat session, each with a fixed numeric value.
 */
namespace Dratavo.DorriRo.Framework.Client.LiveSupport.Enums;

public enum ChatSessionTypes
{
    Adhoc = 0,
    SupportRequest = 1,
    HelpDesk = 2,
}
