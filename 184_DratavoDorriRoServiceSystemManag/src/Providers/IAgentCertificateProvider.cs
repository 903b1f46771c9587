/*
 * Declares a single parameterless Validate operation that returns no value.
 */
namespace Dratavo.DorriRo.Service.SystemManagement.RestApi.Providers
{
   public interface IAgentCertificateProvider
   {
      void Validate();
   }
}
