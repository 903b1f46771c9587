/*
 * Holds the Windows service name constant for the tunnel service.
 */
namespace Dratavo.DorriRo.Service.SystemManagement.RestApi.Models
{
   public static class WindowsServiceNames
   {
      public const string TunnelService = "DRATAVOTunnelService";
   }
}
