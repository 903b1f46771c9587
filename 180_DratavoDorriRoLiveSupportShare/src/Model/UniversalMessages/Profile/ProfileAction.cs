/*
 * Profile change kinds: Create 0, Update 1, Delete 2.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Profile
{
    public enum ProfileAction
    {
        Create,
        Update,
        Delete
    }
}
