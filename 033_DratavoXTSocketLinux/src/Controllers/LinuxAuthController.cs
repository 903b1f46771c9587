/*
 * Implements the authentication controller for Linux; both checks return true whatever process,
 * signature or process ID they receive.
 */
using Dratavo.XTSocket.Common.Interfaces;
using Dratavo.XTSocket.Common.Models;

namespace Dratavo.XTSocket.Linux.Controllers;

internal class LinuxAuthController : IAuthController
{
    public bool IsAuthentic(ProcessData processData, string expectedSignature) => true;

    public bool HasTrustedDratavoCertificate(int processId) => true;
}
