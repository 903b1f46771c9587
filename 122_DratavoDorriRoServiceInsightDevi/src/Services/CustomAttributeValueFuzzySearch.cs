/*
 * Ranks candidate strings against a query for autocomplete and decides how many rows to fetch and
 * return. A caller gets a result limit from GetResultTake, turns it into a larger fetch size with
 * GetCandidateTake, then passes the fetched rows to Rank. Each space-separated query term must
 * appear in a candidate, either as a substring or as an in-order subsequence. Bonuses reward terms
 * that sit close together and appear in query order. Candidates without a score are dropped, and
 * the rest are sorted by score, with ties broken alphabetically ignoring case.
 */
namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Services;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

/// <summary>
/// Provides fuzzy subsequence matching for custom attribute value autocomplete.
/// </summary>
internal static class CustomAttributeValueFuzzySearch
{
    private const int ExactSearchResultLimit = 1000;
    private const int FuzzySearchResultLimit = 100;
    private const int MinimumFuzzyCandidateTake = 200;
    private const int MaximumFuzzyCandidateTake = 500;
    private const int FuzzyCandidateMultiplier = 4;
    private const int ContiguousMatchBonus = 100;
    private const int MaximumGapPenalty = 20;
    private const int TokenOrderBonus = 10;
    private const int WordBoundaryBonus = 8;

    /// <summary>
    /// Gets the number of rows to return for a search request.
    /// </summary>
    /// <param name="requestedTake">The request take value.</param>
    /// <param name="useFuzzySearch">Indicates whether fuzzy matching is enabled.</param>
    /// <returns>The result limit.</returns>
    public static int GetResultTake(int requestedTake, bool useFuzzySearch)
    {
        var maximumResults = useFuzzySearch ? FuzzySearchResultLimit : ExactSearchResultLimit;
        // Exact search allows up to 1000 rows and fuzzy up to 100: a request of 0 or less becomes
        // 1, and a fuzzy request of 500 becomes 100.
        return Math.Clamp(requestedTake, 1, maximumResults);
    }

    /// <summary>
    /// Gets the number of candidates to read from storage before ranking.
    /// </summary>
    /// <param name="resultTake">The requested result count.</param>
    /// <param name="useFuzzySearch">Indicates whether fuzzy matching is enabled.</param>
    /// <returns>The candidate fetch limit.</returns>
    public static int GetCandidateTake(int resultTake, bool useFuzzySearch)
    {
        if (!useFuzzySearch)
        {
            return resultTake;
        }

        // Fuzzy ranking drops rows after they are read, so four times the wanted count is fetched,
        // kept between 200 and 500: 10 gives 200, 100 gives 400, and anything from 125 up gives
        // 500.
        return Math.Clamp(resultTake * FuzzyCandidateMultiplier, MinimumFuzzyCandidateTake, MaximumFuzzyCandidateTake);
    }

    /// <summary>
    /// Ranks candidates that contain all query characters in order.
    /// </summary>
    /// <param name="candidates">The candidates to rank.</param>
    /// <param name="query">The search query.</param>
    /// <param name="take">The maximum result count.</param>
    /// <returns>The ranked candidates.</returns>
    public static CustomAttributeValueCandidate[] Rank(IEnumerable<CustomAttributeValueCandidate> candidates, string query, int take)
    {
        return candidates
            .Select(candidate => new
            {
                Candidate = candidate,
                Score = FuzzyScore(query, candidate.Value),
            })
            .Where(rankedCandidate => rankedCandidate.Score is not null)
            .OrderByDescending(rankedCandidate => rankedCandidate.Score!.Value)
            .ThenBy(rankedCandidate => rankedCandidate.Candidate.Value, StringComparer.OrdinalIgnoreCase)
            .Take(take)
            .Select(rankedCandidate => rankedCandidate.Candidate)
            .ToArray();
    }

    private static int? FuzzyScore(string query, string? candidateValue)
    {
        var normalizedQuery = query.Trim().ToLowerInvariant();
        // A blank query scores every candidate 0, even one whose value is null, so all are kept
        // and ordered by value alone.
        if (normalizedQuery.Length == 0)
        {
            return 0;
        }

        if (string.IsNullOrWhiteSpace(candidateValue))
        {
            return null;
        }

        var normalizedCandidate = candidateValue.ToLowerInvariant();
        // Splits on single spaces only, so a tab stays inside a term; one unmatched term rejects
        // the whole candidate.
        var queryTerms = normalizedQuery.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var matchedTerms = new List<FuzzyTermMatch>();
        foreach (var queryTerm in queryTerms)
        {
            var matchedTerm = ScoreQueryTerm(queryTerm, normalizedCandidate);
            if (matchedTerm is null)
            {
                return null;
            }

            matchedTerms.Add(matchedTerm);
        }

        var score = matchedTerms.Sum(match => match.Score);

        if (matchedTerms.Count <= 1)
        {
            return score;
        }

        var orderedMatches = matchedTerms
            .OrderBy(match => match.Start)
            .ToArray();

        // Each neighbouring pair of terms, taken in start order, earns 20 minus their gap, floored
        // at 0, and overlapping terms count as gap 0. Terms at 0-3 and 5-8 have a gap of 2 and add
        // 18.
        for (var index = 1; index < orderedMatches.Length; index++)
        {
            var gap = orderedMatches[index].Start - orderedMatches[index - 1].End;
            score += Math.Max(0, MaximumGapPenalty - Math.Max(0, gap));
        }

        var hasMatchingOrder = true;
        // Checks starts in query order, so "bat pack" against "battery pack" earns the 10-point
        // bonus and "pack bat" does not.
        for (var index = 1; index < matchedTerms.Count; index++)
        {
            if (matchedTerms[index].Start < matchedTerms[index - 1].Start)
            {
                hasMatchingOrder = false;
                break;
            }
        }

        return hasMatchingOrder ? score + TokenOrderBonus : score;
    }

    private static FuzzyTermMatch? ScoreQueryTerm(string queryTerm, string candidateValue)
    {
        // A substring hit scores 100, plus twice the term length, plus up to 10 for starting
        // early, plus 8 at a word start. "bat" in "battery pack" therefore scores 100 + 6 + 10 + 8
        // = 124.
        var contiguousStart = candidateValue.IndexOf(queryTerm, StringComparison.Ordinal);
        if (contiguousStart != -1)
        {
            var contiguousScore = ContiguousMatchBonus +
                queryTerm.Length * 2 +
                Math.Max(0, TokenOrderBonus - contiguousStart);

            if (IsWordBoundary(candidateValue, contiguousStart))
            {
                contiguousScore += CustomAttributeValueFuzzySearch.WordBoundaryBonus;
            }

            return new FuzzyTermMatch(contiguousScore, contiguousStart, contiguousStart + queryTerm.Length);
        }

        var queryIndex = 0;
        var score = 0;
        var contiguousRunLength = 0;
        var firstMatchIndex = -1;
        var lastMatchIndex = -1;

        // Otherwise the term is matched greedily as a subsequence, taking the earliest fitting
        // character each time. Each match adds 1 plus twice the current run length, and a mismatch
        // resets the run to 0.
        for (var candidateIndex = 0; candidateIndex < candidateValue.Length && queryIndex < queryTerm.Length; candidateIndex++)
        {
            if (candidateValue[candidateIndex] != queryTerm[queryIndex])
            {
                contiguousRunLength = 0;
                continue;
            }

            if (firstMatchIndex == -1)
            {
                firstMatchIndex = candidateIndex;
            }

            lastMatchIndex = candidateIndex + 1;
            contiguousRunLength++;
            score += 1 + contiguousRunLength * 2;

            if (IsWordBoundary(candidateValue, candidateIndex))
            {
                score += CustomAttributeValueFuzzySearch.WordBoundaryBonus;
            }

            queryIndex++;
        }

        if (queryIndex < queryTerm.Length)
        {
            return null;
        }

        var matchedSpanLength = lastMatchIndex - firstMatchIndex;
        // The 20-point allowance shrinks by one for each skipped character inside the span. For
        // "bty" in "battery", the matches at 0, 2 and 6 score 11, 3 and 3; the span of 7 holds 4
        // extra characters, adding 16 for a total of 33.
        var gapPenalty = Math.Max(0, MaximumGapPenalty - (matchedSpanLength - queryTerm.Length));
        score += gapPenalty;

        return new FuzzyTermMatch(score, firstMatchIndex, lastMatchIndex);
    }

    private static bool IsWordBoundary(string value, int index)
    {
        // Index 0, or a character that follows a non-letter, non-digit such as a space or hyphen,
        // counts as a word start.
        return index <= 0 || !char.IsLetterOrDigit(value[index - 1]);
    }

    /// <summary>
    /// End is one past the last matched character, so End minus Start is the span length.
    /// </summary>
    private sealed record FuzzyTermMatch(int Score, int Start, int End);
}

/// <summary>
/// Represents an internal ranked candidate row.
/// </summary>
internal sealed class CustomAttributeValueCandidate
{
    /// <summary>
    /// Bound to the JSON name "value"; a null or blank value never matches a non-empty query.
    /// </summary>
    [JsonPropertyName("value")]
    public string? Value { get; init; }
}
