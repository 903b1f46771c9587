/*
 * Immutable topic description whose record value equality lets it serve as a dictionary key, plus
 * a mapping from float data kinds to decimal places.
 */
using Application.Features.LiveView.Abstractions;

namespace Application.Features.LiveView.Contracts {
    public record TopicIdentifier {
        /// <summary>
        /// Casting -1 gives the value used as unset for both Kind and DataType.
        /// </summary>
        public StandardMonitorKind Kind {get; init;} = (StandardMonitorKind)(-1);
        public string Source {get; init;} = "";
        public string ProgramId {get; init;} = "";
        public string Key {get; init;} = "";
        public string Path {get; init;} = "";
        public DataTypeKind DataType {get; init;} = (DataTypeKind)(-1);
        public string Sign {get; init;} = "";

        public bool IsCustom => !string.IsNullOrEmpty(Source);

        /// <summary>
        /// Example: Source "a", ProgramId "7", Sign "" gives src=a;prog_id=7;sign=.
        /// </summary>
        public string XtsSourceIdentifier => $"src={Source};prog_id={ProgramId};sign={Sign}";
    }

    public static class DataTypeExtensionMethod {
        /// <summary>
        /// Any kind other than Float1 to Float4 yields 0 decimal places.
        /// </summary>
        public static int GetPrecision(this DataTypeKind dataType) {
            return dataType switch {
                DataTypeKind.Float1 => 1,
                DataTypeKind.Float2 => 2,
                DataTypeKind.Float3 => 3,
                DataTypeKind.Float4 => 4,
                _ => 0
            };
        }
    }
}
