/*
 * Implements the authentication contract by answering true to both checks, whatever process id,
 * process data or signature is passed.
 */
using Dratavo.XTSocket.Common.Interfaces;
using Dratavo.XTSocket.Common.Models;

namespace PanasonicSocket;

internal sealed class MockAuthController : IAuthController
{
    public bool HasTrustedDratavoCertificate(int processId) => true;

    public bool IsAuthentic(ProcessData processData, string expectedSignature) => true;
}
