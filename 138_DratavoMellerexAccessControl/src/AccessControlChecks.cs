/*
 * Declares an empty access-control class with no members or behaviour.
 */
namespace Dratavo.Mellerex.AccessControl
{
    public class AccessControlChecks
    {
    }
}
