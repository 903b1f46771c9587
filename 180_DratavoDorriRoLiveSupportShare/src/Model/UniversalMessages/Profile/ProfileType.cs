/*
 * Profile categories: Call 0, Chat 1, Room 2.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Profile
{
    public enum ProfileType
    {
        Call,
        Chat,
        Room
    }
}
