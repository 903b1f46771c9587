/*
 * Lists the deployment server addresses known for MobiControl.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using Dratavo.DorriRo.Framework.MobiControl.Model;

namespace Dratavo.DorriRo.Framework.MobiControl;

public interface IMcDeploymentServerAddressProvider
{
    Task<IEnumerable<McDeploymentServerAddressModel>> GetAllAsync();
}
