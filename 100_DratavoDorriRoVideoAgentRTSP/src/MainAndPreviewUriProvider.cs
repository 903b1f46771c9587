/*
 * Picks one of two configured RTSP addresses: fullscreen requests prefer the main URI, others
 * prefer the preview URI, and each falls back to the other when the preferred string is null,
 * empty or whitespace.
 */
using Microsoft.Extensions.Logging;
using Dratavo.DorriRo.VideoAgent.Contracts.Models.Streaming;

namespace Dratavo.DorriRo.VideoAgent.RTSP;

public sealed class MainAndPreviewUriProvider(
    ILogger<MainAndPreviewUriProvider> logger,
    string mainStreamUri,
    string previewStreamUri) : IRtspUriProvider
{
    public Task<Uri> GetStreamUriAsync(StreamParameters streamParameters)
    {
        ArgumentNullException.ThrowIfNull(streamParameters);

        if (streamParameters.IsFullscreen)
        {
            logger.LogDebug("Stream is fullscreen, preferring main stream URI");
            // The work is synchronous, so a null argument or blank URIs throw directly from this
            // call instead of inside the returned task.
            return Task.FromResult(ChooseNonEmptyStream(
                mainStreamUri, previewStreamUri));
        }

        logger.LogDebug("Stream is not fullscreen, preferring preview stream URI");
        return Task.FromResult(ChooseNonEmptyStream(
            previewStreamUri, mainStreamUri));
    }

    private Uri ChooseNonEmptyStream(params string[] orderedUris)
    {
        // For example, fullscreen with a blank main and a set preview returns the preview; if both
        // are blank, it throws.
        var firstValidUri = orderedUris.FirstOrDefault(uriString => !string.IsNullOrWhiteSpace(uriString));
        if (firstValidUri is null)
        {
            logger.LogWarning("No valid stream URIs were provided");
            throw new ArgumentException("No valid stream URIs were provided");
        }

        // A non-blank but malformed string throws here rather than falling back to the other URI.
        return new Uri(firstValidUri);
    }
}
