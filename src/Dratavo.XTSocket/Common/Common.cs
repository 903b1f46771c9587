using System.Diagnostics;
using System.Security.Cryptography.X509Certificates;
using Dratavo.XTSocket.Common.Models;

namespace Dratavo.XTSocket.Common.Interfaces
{
    public interface IAuthController
    {
        bool IsAuthentic(ProcessData processData, string expectedSignature);
        bool HasTrustedDratavoCertificate(int processId);
    }

    public interface ICertificateExtractor
    {
        X509Certificate2 Certificate(string filePath);
    }

    /// <summary>Lists the program ids of the producers that are listening on this machine.</summary>
    public interface IDiscoverController
    {
        List<string> ActiveProducers();
    }

    public interface IFilePathExtractor
    {
        string GetProcessPath(Process process);
    }

    /// <summary>Names the process at the other end of a connection.</summary>
    public interface ICallerInfo
    {
        string Name(int processId);
    }

    internal sealed class CallerInfo : ICallerInfo
    {
        public string Name(int processId)
        {
            try
            {
                using var process = Process.GetProcessById(processId);
                return process.ProcessName;
            }
            catch
            {
                return null;
            }
        }
    }
}

namespace Dratavo.XTSocket.Common.Models
{
    public record ProcessData(int? processId, string name, string path);

    public record ConnectionData(string id, ProcessData processData, bool isConnected);
}

namespace Dratavo.XTSocket.Common.Iam.Interfaces
{
    public interface IMemoryApi
    {
        long FetchTotalMemorySize();
    }

    public interface IStorageApi
    {
        long FetchInternalStorageSize();
        long FetchAppCacheSize();
    }

    public interface ILastOpenedApi
    {
        event EventHandler<string> LastOpenedEvent;
        void Start();
        void Stop();
    }
}

namespace Dratavo.XTSocket.Common.SocketLayer.Interfaces
{
    using Dratavo.XTSocket.Common.Models;

    public interface ISocket : IDisposable
    {
        event EventHandler<bool> ConnectionEvent;
        ConnectionData GetConnectionData(ProcessData receivedData = null);
        string GetId();
        Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken = default);
        Task<bool> WriteAsync(byte[] msg, int offset, int count, CancellationToken cancellationToken = default);
    }

    public interface IClientSocket : ISocket
    {
        Task<bool> ConnectAsync(string path, CancellationToken cancellationToken = default);
    }

    public interface IServerSocket : ISocket
    {
        Task ListenForConnectionAsync(CancellationToken cancellationToken = default);
    }

    public interface ISocketBinding : IDisposable
    {
        void Bind(string programId);
        IServerSocket CreateServerSocket();
        void Unbind();
    }
}

namespace Dratavo.XTSocket.Common.Error.Base
{
    public class XtsException : Exception
    {
        public XtsException(string message, XTSStatus status) : base(message) => Status = status;

        public XTSStatus Status { get; }
    }
}

namespace Dratavo.XTSocket.Common.Error
{
    using Dratavo.XTSocket.Common.Error.Base;

    public enum XTSStatus
    {
        XTS_STATUS_OK = 0,
        XTS_STATUS_ERROR = 1,
        XTS_STATUS_NOT_CONNECTED = 2,
        XTS_STATUS_ADDR_IN_USE = 3,
        XTS_STATUS_TIMEOUT = 4
    }

    public static class XTSStatusExtensions
    {
        public static bool Is(this XTSStatus status, XTSStatus other) => status == other;
    }

    public class AddressInUseException : XtsException
    {
        public AddressInUseException(string programId, XTSStatus status)
            : base($"The socket of {programId} is already bound", status)
        {
        }
    }
}

namespace Dratavo.XTSocket.Error.Authentication
{
    public class SignatureMismatchException : Exception
    {
        public SignatureMismatchException(string programId) : base($"The signature of {programId} does not match")
        {
        }
    }
}
