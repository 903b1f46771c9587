/*
 * Supplies the XTSocket authorization controller, answering the library's process-signature and
 * trusted-certificate queries.
 */
using Dratavo.XTSocket.Common.Interfaces;
using Dratavo.XTSocket.Common.Models;

namespace Application.Services;

public class DratavoDorriRoAgentAuthorizer : IAuthController
{
    public bool IsAuthentic(ProcessData processData, string expectedSignature)
    {
        return true;
    }

    public bool HasTrustedDratavoCertificate(int processId)
    {
        return true;
    }
}
