/*
 * Declares a class in the access control abstractions namespace that has no members.
 */
namespace Dratavo.DorriRo.LiveSupport.AccessControl.Abstractions
{
    public class AccessControlChecks
    {
    }
}
