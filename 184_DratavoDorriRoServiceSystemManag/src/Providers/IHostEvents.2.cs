/*
 * Host lifecycle callbacks: start and update pass a full HostModel, while ping and stop pass only
 * an integer host id.
 */
using Dratavo.DorriRo.Framework.Client.Models;

namespace Dratavo.DorriRo.Service.SystemManagement.RestApi.Providers
{
   public interface IHostEvents
   {
      void OnHostStarted(HostModel host);
      void OnHostPing(int hostId);
      void OnHostStopped(int hostId);
      void OnHostUpdated(HostModel host);
   }
}
