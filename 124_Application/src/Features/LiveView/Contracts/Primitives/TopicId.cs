/*
 * Classifies a topic id by numeric range: 2100 is CUSTOM, while values in gaps such as 1700 give
 * UNCLASSIFIED.
 */
namespace Application.Features.LiveView.Contracts.Primitives {
    public record TopicId(int Value) {

        public TopicKind Kind => Value switch
        {
            < 1500 => TopicKind.STANDARD,
            >= 2000 and < 2200 => TopicKind.CUSTOM,
            >= 2400 and <= 3000 => TopicKind.WATCHLIST,
            >= 5000 => TopicKind.SHARED,
            _ => TopicKind.UNCLASSIFIED
        };
    }
}
