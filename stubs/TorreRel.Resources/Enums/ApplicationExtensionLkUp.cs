// Stand-in for the TorreRel identity provider's SDK (TorreRel.Resources), which no registry serves:
// the kinds of application extension, only the one the back end registers.
namespace TorreRel.Resources.Enums
{
    public enum ApplicationExtensionLkUp
    {
        DorriroManagementServer
    }
}
