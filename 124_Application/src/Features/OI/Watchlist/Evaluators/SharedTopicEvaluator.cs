/*
 * Flags a watchlist topic when values stored under that topic's id match a configured comparison
 * often enough within a lookback window. Start turns the topic's configs into a
 * SharedTopicEvaluatorArgs held in _args, which Evaluate and WatchlistThresholdString require.
 * Evaluate loads the shared topic records for the window and keeps only this topic's records. It
 * tests each record with either a string or a numeric comparison, depending on the operator, and
 * counts matches as a running total or as a consecutive run. SharedTopicOperatorUtil supplies the
 * operator's wording for the threshold text and decides which operators compare as strings.
 */
using Application.Abstractions;
using Application.Core.Options.ServerConfigs;
using Application.Features.OI.Collection.Abstractions;
using Application.Features.OI.Cook;
using Application.Features.OI.Watchlist.Evaluators.Abstractions;
using Application.Features.OI.Watchlist.Services;
using Domain.Entities;

namespace Application.Features.OI.Watchlist.Evaluators;

public sealed class SharedTopicEvaluator : IWatchlist
{
    private SharedTopicEvaluatorArgs? _args;
    private readonly IGenericRepository<SharedTopicEntity> _repository;
    private readonly string NAME = "shared topic";

    public SharedTopicEvaluator(IGenericRepository<SharedTopicEntity> repository)
    {
        _repository = repository;
    }

    public Task Start(WatchListProfile.Topic watchlistArgs)
    {
        _args = new SharedTopicEvaluatorArgs(watchlistArgs);
        return Task.CompletedTask;
    }

    public async Task<WatchlistEvalResult> Evaluate(WatchListContext context, CancellationToken token)
    {
        int violationCount = default;
        var period = new TimePeriod()
        {
            StartTime = context.EvaluationTime - TimeSpan.FromHours(_args!.Hours),
            EndTime = context.EvaluationTime
        };
        // The repository returns every shared topic record in the window, so records for other
        // topics are filtered out here before counting.
        var evaluatables = (await _repository.GetByPeriod(period, token)).Where(x => x.TopicId == _args.TopicId).ToList();
        if (evaluatables.Count > 0)
        {
            foreach (var evalTarget in evaluatables)
            {
                bool violated = false;
                if (_args.Operator.IsStringOperator())
                {
                    violated = IsDataViolated(evalTarget.Data, _args);
                }
                else
                {
                    // Numeric operators parse the stored text with the invariant culture; data
                    // that is not a number does not count as a violation.
                    violated = float.TryParse(evalTarget.Data, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var number) && IsDataViolated(number, _args);
                }

                if (violated)
                    ++violationCount;
                else if (_args.Occur == SharedTopicOccurType.CONSECUTIVE)
                    violationCount = 0;

                // The check runs after every record, so an OccurValue of 0 or less reports a
                // violation on the first record, while a window with no records for this topic is
                // never violated.
                if(violationCount >= _args.OccurValue)
                    return new WatchlistEvalResult()
                    {
                        TopicId = _args.TopicId,
                        Violated = true
                    };
            }
        }

        return new WatchlistEvalResult()
        {
            TopicId = _args.TopicId,
            Violated = false
        };
    }

    public string WatchlistThresholdString()
    {
        return _args!.String(NAME);
    }

    public Task Stop()
    {
        return Task.CompletedTask;
    }

    private static bool IsDataViolated(string data, SharedTopicEvaluatorArgs args)
    {
        return args.Operator switch
        {
            SharedTopicOperator.EQUALS => data == args.OperatorValue,
            SharedTopicOperator.NOTEQUALS => data != args.OperatorValue,
            SharedTopicOperator.STARTSWITH => data.StartsWith(args.OperatorValue),
            SharedTopicOperator.ENDSWITH => data.EndsWith(args.OperatorValue),
            SharedTopicOperator.CONTAINS => data.Contains(args.OperatorValue),
            _ => false
        };
    }

    /// <summary>
    /// Parses the configured value on every call with the invariant culture; a value that is not a
    /// number makes float.Parse throw a FormatException. Equality allows a tolerance of 0.001, so
    /// data 4.9995 compared against 5 counts as equal.
    /// </summary>
    private static bool IsDataViolated(float data, SharedTopicEvaluatorArgs args)
    {
        var value = float.Parse(args!.OperatorValue, System.Globalization.CultureInfo.InvariantCulture);

        return args!.Operator switch
        {
            SharedTopicOperator.EQUALS => Math.Abs(data - value) < 0.001f,
            SharedTopicOperator.LESS => data < value,
            SharedTopicOperator.LESSEQUAL => data <= value,
            SharedTopicOperator.GREATER => data > value,
            SharedTopicOperator.GREATEREQUAL => data >= value,
            _ => false
        };
    }
}

/// <summary>
/// Copies the comparison settings from the topic's configs as they stand, casting the numeric
/// operator and occurrence codes to their enums without range checks.
/// </summary>
internal record SharedTopicEvaluatorArgs : EvaluatorArgs
{
    public SharedTopicOperator Operator { get; }
    public string OperatorValue { get; } = "";
    public SharedTopicOccurType Occur { get; }
    public int OccurValue { get; }
    public int Hours { get; }
    public int HrDropdown { get; }

    public SharedTopicEvaluatorArgs(WatchListProfile.Topic topic) : base(topic)
    {
        Operator = (SharedTopicOperator)topic.Configs.Opr;
        OperatorValue = topic.Configs.OperatorValue;
        Occur = (SharedTopicOccurType)topic.Configs.Occur;
        OccurValue = topic.Configs.OccurValue;
        Hours = topic.Configs.Hours;
        HrDropdown = topic.Configs.HrDropdown;
    }

    public string String(string name)
    {
        // HrDropdown 2 shows the window in hours; any other value shows whole days by integer
        // division, so Hours 48 reads as 2 day(s) and Hours 30 as 1 day(s).
        return $"{name} ({TopicId}) {Operator.GetValue()} {OperatorValue} and occurs {OccurValue} times {(Occur is SharedTopicOccurType.CONSECUTIVE ? "consecutively" : string.Empty)} in {(HrDropdown == 2 ? Hours : Hours / 24)} {(HrDropdown == 2 ? "hour(s)" : "day(s)")}";
    }
}

internal static class SharedTopicOperatorUtil
{
    public static string GetValue(this SharedTopicOperator op)
    {
        // Operator values outside the listed members read as N/A.
        return op switch {
            SharedTopicOperator.EQUALS => "equals",
            SharedTopicOperator.LESS => "is less than",
            SharedTopicOperator.LESSEQUAL => "is less than or equal to",
            SharedTopicOperator.GREATER => "is greater than",
            SharedTopicOperator.GREATEREQUAL => "is greater than or equal to",
            SharedTopicOperator.NOTEQUALS => "not equals",
            SharedTopicOperator.STARTSWITH => "starts with",
            SharedTopicOperator.ENDSWITH => "ends with",
            SharedTopicOperator.CONTAINS => "contains",
            _ => "N/A"
        } ;
    }

    /// <summary>
    /// Decides by the operator's underlying integer: 0 and 5 through 8 compare as strings, and
    /// every other value goes through numeric parsing in Evaluate.
    /// </summary>
    public static bool IsStringOperator(this SharedTopicOperator op)
    {
        return (int)op switch
        {
            0 or >= 5 and <= 8 => true,
            _ => false
        };
    }
}
