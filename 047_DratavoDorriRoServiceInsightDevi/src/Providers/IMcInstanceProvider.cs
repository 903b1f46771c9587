/*
 * Contract for an instance client that uploads a device family's package bytes with external
 * tokens to a given instance, and fetches primary root certificates.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.DorriRo.Framework.MobiControl.Client.Models;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Api.Providers;

public interface IMcInstanceProvider
{
    Task UploadPackage(string deviceFamily, string fileName, byte[] pcgData, Dictionary<string, string> externalMCTokens, int instanceId);
    Task<IEnumerable<McSystemCertificateModel>> GetPrimaryRootCertificates();
}
