using Dratavo.DorriRo.VideoAgent.Contracts.Models.Streaming;

namespace Dratavo.DorriRo.VideoAgent.RTSP
{
    /// <summary>
    ///     Represents a stream session for real-time streaming communication.
    /// </summary>
    public interface IStreamSession
    {
        /// <summary>
        ///     Gets or sets an identifier unique to the process in which two streams are alive
        /// </summary>
        /// <remarks>Toggling between streams increments the identifier</remarks>
        byte StreamId { get; set; }

        /// <summary>
        ///     Gets or sets the status of the RTSP client.
        /// </summary>
        StreamStatus Status { get; set; }

        /// <summary>
        ///     On Session Error Handler
        /// </summary>
        EventHandler<RtspError> OnFatalError { get; set; }

        /// <summary>
        /// Uri Provider to define the preferences for which URI type (Main or Preview) to use
        /// </summary>
        IRtspUriProvider RtspUriProvider { get; set; }

        /// <summary>
        ///     Sets up the transport plan to complete request/response transactions as requested. Transaction are served on a
        ///     second thread.
        /// </summary>
        /// <returns>Task representing an asynchronous operation.</returns>
        Task SetUpAsync(StreamSetupResult streamSetupResult);

        /// <summary>
        ///     If session in context is paused for a period of time and has to be resumed, this function handles that use case.
        /// </summary>
        void Play();

        /// <summary>
        ///     Tears down the transport on the connected deviceId of the transport plan set up by the DeviceId initiated at the
        ///     time of session set up, then closes the transport that handles the transaction
        ///     completions, and also closes any open RTSP and TCP connections.
        /// </summary>
        Task StopAsync();
    }
}
