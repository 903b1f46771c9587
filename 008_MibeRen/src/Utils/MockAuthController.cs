/*
 * Implements IAuthController by returning true from both checks, whatever process id, process data
 * or signature it receives.
 */
using Dratavo.XTSocket.Common.Interfaces;
using Dratavo.XTSocket.Common.Models;


namespace MibeRen.Utils;

internal sealed class MockAuthController : IAuthController
{

    public bool HasTrustedDratavoCertificate(int processId) {
        return true;
    }

    public bool IsAuthentic(ProcessData processData, string expectedSignature)
    {
        return true;
    }
}
