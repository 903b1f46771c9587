/*
 * Produces an RTSP stream URI for requested stream parameters by picking and configuring an ONVIF
 * media profile on the device. Profile choice reuses the profile named DratavoProfileName, else
 * creates it on an encoder configuration with a zero use count, else borrows the existing H264
 * profile whose resolution matches best. A chosen encoder configuration is rewritten in place with
 * the closest allowed resolution, quality, frame rate and, over TCP, the longest GOP, then saved
 * on the device. GetStreamUriAsync then polls until the device reports the new width and requests
 * the URI with retries.
 */
using Microsoft.Extensions.Logging;
using Dratavo.DorriRo.VideoAgent.ONVIF.Service.Media;
using Dratavo.DorriRo.VideoAgent.RTSP;
using SharpOnvifClient.Media;
using System.ServiceModel;
using System.Text;
using Dratavo.DorriRo.VideoAgent.Contracts.Models.Streaming;
using Resolution = Dratavo.DorriRo.VideoAgent.Contracts.Models.Streaming.VideoResolution;
using Profile = SharpOnvifClient.Media.Profile;
using VideoResolution = SharpOnvifClient.Media.VideoResolution;

namespace Dratavo.DorriRo.VideoAgent.ONVIF;

public sealed class OnvifRtspUriProvider(ILogger logger, OnvifClient onvifClient) : IRtspUriProvider
{
    /// <summary>
    /// Absolute tolerance between width/height ratios: 16:9 (about 1.778) against 16:10 (1.6)
    /// differs by about 0.178 and is rejected, while 1920x1080 and 1280x720 match exactly.
    /// </summary>
    private const double AspectRatioEpsilon = 0.1;
    private const string DratavoProfileName = "DRATAVO DorriRo Media Profile";
    /// <summary>
    /// Fixed token, so profile creation, option queries and the final profile lookup all address
    /// the same profile.
    /// </summary>
    private const string DratavoProfileToken = "dratavo_media_profile";
    private const string DratavoVideoEncoderConfigurationName = "DRATAVO DorriRo Video Encoder Configuration";

    private readonly ILogger _logger = logger;
    private readonly OnvifClient _onvifClient = onvifClient;

    /// <summary>
    /// Set on each profile choice, before the encoder check and the URI request, so it is populated
    /// even if those later steps throw.
    /// </summary>
    public Profile? MediaProfile { get; private set; }

    public async Task<Uri> GetStreamUriAsync(StreamParameters streamParameters)
    {
        ArgumentNullException.ThrowIfNull(streamParameters);
        // Both the media client and its capabilities are required, because the capabilities decide
        // TCP transport and GOP length.
        if (_onvifClient.MediaService?.MediaClient is null || _onvifClient.MediaService.Capabilities is null)
        {
            _logger.LogWarning("ONVIF media service client is not initialized");
            throw new IOException("ONVIF media service client is not initialized");
        }

        // Built before profile selection; it depends only on capabilities, not on the chosen
        // profile.
        var streamSetup = CreateStreamSetup(_onvifClient.MediaService.Capabilities);

        var bestProfile = await GetBestProfileAsync(_onvifClient.MediaService.MediaClient, _onvifClient.MediaService.Capabilities, streamParameters);
        MediaProfile = bestProfile;

        // Polls the device until its stored encoder width equals the width on bestProfile, waiting
        // one second between reads. After three mismatches the loop simply ends and the URI is
        // requested anyway. For a reused DRATAVO profile, the compared width is the one
        // SetPreferredVideoEncoderConfigurationAsync wrote into that same object.
        const int maxAttempts = 3;
        for (var attempt = 1; attempt <= maxAttempts; attempt++)
        {
            _logger.LogDebug("Checking encoder configuration updated properly, attempt #{Attempt}/3", attempt);
            // Only width is compared, so a change in height alone would not be detected.
            var currentConfiguration = await _onvifClient.MediaService.MediaClient.GetVideoEncoderConfigurationAsync(bestProfile.VideoEncoderConfiguration.token);
            var configuredWidth = currentConfiguration.Resolution.Width;

            _logger.LogDebug(
                "Requested width={RequestedWidth}, Actual width={ActualWidth}",
                bestProfile.VideoEncoderConfiguration.Resolution.Width,
                configuredWidth);

            if (configuredWidth == bestProfile.VideoEncoderConfiguration.Resolution.Width)
            {
                _logger.LogDebug("Encoder configuration was updated properly");
                break;
            }

            await Task.Delay(1000);
        }

        return await GetStreamUriWithRetry(_onvifClient.MediaService.MediaClient, streamSetup, bestProfile);
    }

    /// <summary>
    /// Tries GetStreamUri up to three times. Only CommunicationException is retried, and other
    /// exceptions escape at once. The finally block also runs on success, so a successful return
    /// still waits one second before completing.
    /// </summary>
    private async Task<Uri> GetStreamUriWithRetry(Media mediaServiceClient, StreamSetup streamSetup, Profile bestProfile)
    {
        const int maxAttempts = 3;
        var attempt = 1;
        while (attempt <= maxAttempts)
        {
            try
            {
                _logger.LogDebug("Retrieving stream URI from profile {ProfileToken}, attempt #{Attempt}/{MaxAttempts}",
                    bestProfile.token,
                    attempt,
                    maxAttempts);

                var mediaUri = await mediaServiceClient.GetStreamUriAsync(streamSetup, bestProfile.token);

                _logger.LogDebug("Successfully retrieved stream URI from profile {ProfileToken}: {Uri}",
                    bestProfile.token,
                    mediaUri.Uri);

                // A malformed URI string makes this constructor throw UriFormatException, which is
                // neither caught nor retried.
                return new Uri(mediaUri.Uri);
            }
            catch (CommunicationException communicationException)
            {
                _logger.LogWarning(communicationException, "Failed to get retrieve URI, retrying in 1s");
            }
            finally
            {
                await Task.Delay(1000);
                attempt++;
            }
        }

        // Reached only after three CommunicationExceptions.
        throw new IOException($"Could not retrieve stream URI from ONVIF in {maxAttempts} attempts");
    }

    /// <summary>
    /// Order of preference: the existing DRATAVO profile, then a new profile built on an encoder
    /// configuration nobody uses, then the closest existing profile.
    /// </summary>
    private async Task<Profile> GetBestProfileAsync(Media mediaClient, Service.Media.Capabilities.MediaServiceCapabilities mediaServiceCapabilities, StreamParameters streamParameters)
    {
        ArgumentNullException.ThrowIfNull(streamParameters);
        _logger.LogInformation("Finding best ONVIF Media Profile for stream parameters: {StreamParameters}", streamParameters);
        var profilesResponse = await mediaClient.GetProfilesAsync(new GetProfilesRequest());
        var encoderConfigsResponse = await mediaClient.GetVideoEncoderConfigurationsAsync(new GetVideoEncoderConfigurationsRequest());

        // Only profiles with an H264 encoder configuration are kept, which also guarantees that
        // every later VideoEncoderConfiguration access on these profiles is non-null.
        var videoProfiles = profilesResponse.Profiles
            .Where(static p => p.VideoEncoderConfiguration?.H264 is not null)
            .ToArray();

        //prefer DRATAVO media profile if available, update encoder configuration only
        var existingDratavoProfile = FindExistingDratavoProfile(videoProfiles);
        // The profile is returned with its encoder settings updated, but its source and PTZ
        // configurations are left as they are.
        if (existingDratavoProfile is not null)
        {
            _logger.LogDebug("Using existing DRATAVO media profile with updated encoder configuration");
            await SetPreferredVideoEncoderConfigurationAsync(
                mediaClient, mediaServiceCapabilities,existingDratavoProfile.VideoEncoderConfiguration, streamParameters);

            return existingDratavoProfile;
        }

        //create DRATAVO media profile with an unused encoder configuration if available
        if (TryFindUnusedVideoEncoderConfigurationAsync(encoderConfigsResponse.Configurations, out var unusedEncoderConfiguration))
        {
            try
            {
                _logger.LogDebug("Found unused VideoEncoderConfiguration: {EncoderConfigurationName}", unusedEncoderConfiguration.Name);
                // Any exception while creating the profile is logged and swallowed, so selection
                // falls through to the shared-profile fallback; steps already applied on the
                // device are not undone.
                return await CreateDratavoMediaProfileAsync(mediaClient, mediaServiceCapabilities, unusedEncoderConfiguration, streamParameters);
            }
            catch (Exception e)
            {
                _logger.LogWarning(e, "Error creating DRATAVO media profile");
            }
        }

        //as a last resort, find existing Profile with closest settings
        //this encoder configuration is shared with other media profiles, so use at your own risk
        var bestExistingProfile = FindBestExistingProfile(videoProfiles, streamParameters);
        _logger.LogDebug("Couldn't find existing DRATAVO media profile and all encoder configurations are in use, finding best existing profile");
        return bestExistingProfile;
    }

    /// <summary>
    /// Builds the DRATAVO profile in order: create the empty profile, attach the first video source
    /// configuration, tune and save the claimed encoder configuration, attach it, optionally attach
    /// PTZ, then reread the profile. The profile must exist before tuning because
    /// SetPreferredVideoEncoderConfigurationAsync requests options under DratavoProfileToken.
    /// </summary>
    private async Task<Profile> CreateDratavoMediaProfileAsync(
        Media mediaClient,
        Service.Media.Capabilities.MediaServiceCapabilities mediaCapabilities,
        VideoEncoderConfiguration unusedEncoderConfiguration, StreamParameters streamParameters)
    {
        ArgumentNullException.ThrowIfNull(streamParameters);
        _logger.LogInformation("Creating new DRATAVO media profile \"{ProfileName}\" using unused encoder configuration: {EncoderConfigurationName} ({EncoderConfigurationToken})",
            DratavoProfileName, unusedEncoderConfiguration.Name, unusedEncoderConfiguration.token);
        await mediaClient.CreateProfileAsync(DratavoProfileName, DratavoProfileToken);

        _logger.LogDebug("Getting video source configurations");
        var videoSourceConfigsResponse = await mediaClient.GetVideoSourceConfigurationsAsync(new GetVideoSourceConfigurationsRequest());
        // The first video source is always used; any others are ignored, and an empty list throws
        // IndexOutOfRangeException.
        var videoSourceConfig = videoSourceConfigsResponse.Configurations[0];
        _logger.LogDebug("Using video source configuration {VideoSourceIndex}, {VideoSourceCount} sources available", 0, videoSourceConfigsResponse.Configurations.Length);

        _logger.LogDebug("Adding video source configuration to profile");
        await mediaClient.AddVideoSourceConfigurationAsync(DratavoProfileToken, videoSourceConfig.token);

        _logger.LogDebug("Adding video encoder configuration to profile");
        // The encoder configuration is saved on the device before it is added to the profile.
        await SetPreferredVideoEncoderConfigurationAsync(mediaClient, mediaCapabilities, unusedEncoderConfiguration, streamParameters);
        await mediaClient.AddVideoEncoderConfigurationAsync(DratavoProfileToken, unusedEncoderConfiguration.token);

        // PTZ is attached only when a PTZ service wrapper exists, and then its first configuration
        // is used.
        if (_onvifClient.PtzService is not null)
        {
            var ptzConfigurationRequest = new SharpOnvifClient.PTZ.GetConfigurationsRequest();
            var ptzConfigurationResponse = await _onvifClient.PtzService.PtzClient.GetConfigurationsAsync(ptzConfigurationRequest);
            var ptzConfig = ptzConfigurationResponse.PTZConfiguration[0];
            await mediaClient.AddPTZConfigurationAsync(DratavoProfileToken, ptzConfig.token);
            _logger.LogDebug("Added PTZ configuration {Token} for profile", ptzConfig.token);
        }
        else
        {
            _logger.LogDebug("Skipping PTZ configuration for profile");
        }

        // Reread so the returned Profile reflects what the device stored, including the attached
        // configurations.
        return await mediaClient.GetProfileAsync(DratavoProfileToken);
    }

    /// <summary>
    /// Matches by exact name only. The null checks affect only logging, so a profile without a
    /// source or encoder configuration is still returned. Input from GetBestProfileAsync is already
    /// filtered to H264 profiles, so the encoder configuration is present there.
    /// </summary>
    private Profile? FindExistingDratavoProfile(Profile[] profiles)
    {
        var dratavoProfile = profiles.FirstOrDefault(p => p.Name == DratavoProfileName);
        if (dratavoProfile?.VideoSourceConfiguration is not null &&
            dratavoProfile.VideoEncoderConfiguration is not null)
        {
            _logger.LogInformation("Found existing DRATAVO media profile {ProfileName} ({ProfileToken})", dratavoProfile.Name, dratavoProfile.token);
        }

        return dratavoProfile;
    }

    /// <summary>
    /// Mutates encoderConfiguration in place, so any Profile holding this object sees the new
    /// values, then writes it to the device. The true argument is the ONVIF ForcePersistence flag.
    /// </summary>
    private async Task SetPreferredVideoEncoderConfigurationAsync(
        Media mediaClient, Service.Media.Capabilities.MediaServiceCapabilities mediaCapabilities,
        VideoEncoderConfiguration encoderConfiguration, StreamParameters streamParameters)
    {
        ArgumentNullException.ThrowIfNull(streamParameters);
        _logger.LogInformation("Setting parameters on encoder configuration {EncoderConfigurationName} using stream parameters {StreamParameters}", encoderConfiguration.Name, streamParameters);

        _logger.LogDebug("Getting video encoder configuration options");
        // Options are requested for this encoder within the DRATAVO profile token, so the device
        // reports what is allowed in that context.
        var encoderConfigOptionsResponse = await mediaClient.GetVideoEncoderConfigurationOptionsAsync(encoderConfiguration.token, DratavoProfileToken);
        // Only H264 options are read, and the configuration is forced to H264 below to match.
        var resolutionsAvailable = encoderConfigOptionsResponse.H264.ResolutionsAvailable;
        _logger.LogDebug("Found {Count} resolutions, finding closest to desired resolution: {Width}x{Height}", resolutionsAvailable.Length, streamParameters.Resolution.Width, streamParameters.Resolution.Height);

        // If the list is empty, the returned index 0 is out of range and the next line throws.
        var closestResolutionIndex = FindClosestAvailableResolution(streamParameters, resolutionsAvailable);
        _logger.LogDebug("Found closest resolution {Width}x{Height}", resolutionsAvailable[closestResolutionIndex].Width, resolutionsAvailable[closestResolutionIndex].Height);

        encoderConfiguration.Name = DratavoVideoEncoderConfigurationName;
        encoderConfiguration.Encoding = VideoEncoding.H264;
        encoderConfiguration.Resolution = resolutionsAvailable[closestResolutionIndex];
        encoderConfiguration.Quality = (float)streamParameters.Quality;
        encoderConfiguration.RateControl ??= new VideoRateControl();
        // RateControl is created when absent so the frame-rate limit can be set, and its other
        // fields keep their defaults.
        encoderConfiguration.RateControl.FrameRateLimit = streamParameters.FrameRate;

        // Without TCP the GOP length stays as the device had it.
        if (mediaCapabilities.StreamingCapabilities.RtpTcp)
        {
            //TCP streaming - set to max over UDP
            _logger.LogDebug("TCP streaming available, maximizing GOP length to {MaxGOV}", encoderConfigOptionsResponse.H264.GovLengthRange.Max);
            encoderConfiguration.H264.GovLength = encoderConfigOptionsResponse.H264.GovLengthRange.Max;
        }

        _logger.LogDebug("Setting video encoder configuration");
        await mediaClient.SetVideoEncoderConfigurationAsync(encoderConfiguration, true);
    }

    /// <summary>
    /// Returns the index of the entry whose aspect ratio is within AspectRatioEpsilon of the
    /// requested one and whose width is nearest, with ties going to the later entry because of
    /// &lt;=. Example: a request for 1920x1080 against [1280x720, 640x480, 1920x1080] gives ratios
    /// 1.778, 1.333 and 1.778. Entry 1 is rejected, entry 0 sets difference 640, and entry 2 wins
    /// with 0. If no entry matches the ratio, or the array is empty, 0 is returned.
    /// </summary>
    private static int FindClosestAvailableResolution(StreamParameters streamParameters, VideoResolution[] resolutionsAvailable)
    {
        ArgumentNullException.ThrowIfNull(streamParameters);
        var preferredAspectRatio = (double)streamParameters.Resolution.Width / streamParameters.Resolution.Height;
        var closestDimensionIndex = 0;

        // The start value is the largest int, so any entry that passes the aspect check can be
        // chosen regardless of entry 0.
        var closestWidthDifference = int.MaxValue;
        for (var index = 0; index < resolutionsAvailable.Length; index++)
        {
            var resolution = resolutionsAvailable[index];
            var widthDifference = Math.Abs(resolution.Width - streamParameters.Resolution.Width);

            //calculate aspect ratio
            var aspectRatio = (double)resolution.Width / resolution.Height;

            //consider candidate as closest if aspect ratios match within it's epsilon and difference in width is smaller than last candidate
            if (Math.Abs(preferredAspectRatio - aspectRatio) < AspectRatioEpsilon && widthDifference <= closestWidthDifference)
            {
                closestDimensionIndex = index;
                closestWidthDifference = widthDifference;
            }
        }

        return closestDimensionIndex;
    }

    /// <summary>
    /// Runs synchronously and returns the first configuration with UseCount 0. On false the out
    /// value is null.
    /// </summary>
    private bool TryFindUnusedVideoEncoderConfigurationAsync(VideoEncoderConfiguration[] encoderConfigurations, out VideoEncoderConfiguration unusedEncoderConfiguration)
    {
        foreach (var encoderConfig in encoderConfigurations)
        {
            if (encoderConfig.UseCount == 0)
            {
                _logger.LogInformation("Claiming unused VideoEncoderConfiguration: {EncoderConfigurationName}", encoderConfig.Name);
                unusedEncoderConfiguration = encoderConfig;
                return true;
            }
        }

        unusedEncoderConfiguration = null!;
        return false;
    }

    /// <summary>
    /// Reuses the resolution matcher on the profiles' current encoder resolutions, so the index
    /// picks a profile and nothing is changed on the device. With no H264 profiles, index 0 comes
    /// back and profiles[0] throws.
    /// </summary>
    private Profile FindBestExistingProfile(Profile[] profiles, StreamParameters streamParameters)
    {
        var videoMediaProfiles = profiles.Select(static p => p.VideoEncoderConfiguration.Resolution);
        var bestProfileIndex = FindClosestAvailableResolution(streamParameters, [.. videoMediaProfiles]);
        var bestProfile = profiles[bestProfileIndex];
        if (_logger.IsEnabled(LogLevel.Debug))
        {
            var encoderConfigurationMessage = BuildEncoderConfigurationLogMessage(bestProfile.VideoEncoderConfiguration);
            _logger.LogDebug("Found best existing media profile: {ExistingProfileName} - {EncoderConfiguration}", bestProfile.Name, encoderConfigurationMessage);
        }

        return bestProfile;
    }

    /// <summary>
    /// Invariant culture keeps number formatting identical on every machine, and doubled braces
    /// emit literal braces; this string is built only when debug logging is enabled.
    /// </summary>
    private static string BuildEncoderConfigurationLogMessage(VideoEncoderConfiguration configuration)
    {
        var builder = new StringBuilder();
        builder.Append(System.Globalization.CultureInfo.InvariantCulture, $"{configuration.Name} {{ ");
        builder.Append(System.Globalization.CultureInfo.InvariantCulture, $"res={configuration.Resolution.Width}x{configuration.Resolution.Height}, ");
        builder.Append(System.Globalization.CultureInfo.InvariantCulture, $"fps={configuration.RateControl.FrameRateLimit}, ");
        builder.Append(System.Globalization.CultureInfo.InvariantCulture, $"govLength={configuration.H264.GovLength}, ");
        builder.Append(System.Globalization.CultureInfo.InvariantCulture, $"quality={configuration.Quality} }}");
        return builder.ToString();
    }

    /// <summary>
    /// Always RTP unicast; the transport protocol is set to TCP only when the capabilities report
    /// RTP over TCP, and is otherwise left unset.
    /// </summary>
    private StreamSetup CreateStreamSetup(Service.Media.Capabilities.MediaServiceCapabilities mediaServiceCapabilities)
    {
        var setup = new StreamSetup
        {
            Stream = StreamType.RTPUnicast,
            Transport = new Transport()
        };

        if (mediaServiceCapabilities.StreamingCapabilities.RtpTcp)
        {
            _logger.LogDebug("Enabling RTP over TCP");
            setup.Transport.Protocol = TransportProtocol.TCP;
        }

        return setup;
    }
}
