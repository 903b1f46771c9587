using Dratavo.DorriRo.LocationService.Framework.Core.Configuration;
using System;
using System.Threading.Channels;

namespace Dratavo.DorriRo.LocationService.Hosting.Server.EventProcessing;

/// <summary>
/// Represents eventing settings.
/// </summary>
internal record EventProcessingSettings
{
    private const int ChannelCapacityMinValue = 1;
    private const int MaxThreadCountMinValue = 1;
    private const int BatchSizeLimitMinValue = 1;
    private const int BatchTimeoutMillisecondsMinValue = 0;
    private const int BatchTimeoutMillisecondsMaxValue = 60000;

    /// <summary>
    /// Half the processor count, held between 1 and 16; for example, 4 cores give 2 and 64 cores
    /// give 16.
    /// </summary>
    private static readonly int DefaultThreadLimit = Math.Clamp(Environment.ProcessorCount / 2, 1, 16);

    /// <summary>
    /// These defaults bypass the setters' validation.
    /// </summary>
    private int _channelCapacity = 100000;
    private int _maxThreadCount = 6;
    private int _batchSizeLimit = 10000;
    private int _batchTimeout = 500;

    /// <summary>
    /// Gets or sets a value indicating the maximum <see cref="Channel{T}"/> size. This limits the amount of memory used.
    /// </summary>
    public int ChannelCapacity
    {
        get => _channelCapacity;
        set
        {
            ConfigSettingsValidator.Validate(value, ChannelCapacityMinValue, settingName: nameof(ChannelCapacity));
            _channelCapacity = value;
        }
    }

    /// <summary>
    /// Gets or sets a value indicating the maximum number of concurrent thread to schedule. This limits the application limits resources usage.
    /// Note: A value of 0 - means we will use the value provided by <see cref="DefaultThreadLimit"/>.
    /// </summary>
    public int MaxThreadCount
    {
        get => _maxThreadCount;
        set
        {
            // Zero is a sentinel and is swapped for the processor-based default before validation,
            // which would otherwise reject it against the minimum of 1.
            if (value == 0)
            {
                _maxThreadCount = DefaultThreadLimit;
                return;
            }

            ConfigSettingsValidator.Validate(value, MaxThreadCountMinValue, settingName: nameof(MaxThreadCount));
            _maxThreadCount = value;
        }
    }

    /// <summary>
    /// Gets or sets a value indicating the maximum number of messages to read in a single loop.
    /// The lower the value, the quicker the consumer can process the data.
    /// </summary>
    public int BatchSizeLimit
    {
        get => _batchSizeLimit;
        set
        {
            // At least 1, since a zero limit would make every batch empty.
            ConfigSettingsValidator.Validate(value, BatchSizeLimitMinValue, settingName: nameof(BatchSizeLimit));
            _batchSizeLimit = value;
        }
    }

    /// <summary>
    /// Gets or sets a value indicating the timeout of the read operation in ms. For values from 0 up to 1000 is wise to use queues.
    /// </summary>
    public int BatchTimeoutMilliseconds
    {
        get => _batchTimeout;
        set
        {
            // From 0 to 60000 ms inclusive; zero turns off the wait for a fuller batch.
            ConfigSettingsValidator.Validate(
                value,
                BatchTimeoutMillisecondsMinValue,
                BatchTimeoutMillisecondsMaxValue,
                nameof(BatchTimeoutMilliseconds));
            _batchTimeout = value;
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether we want to throw an exception if we cannot add anything to queue.
    /// </summary>
    public bool ThrowOnOverflow { get; set; }
}
