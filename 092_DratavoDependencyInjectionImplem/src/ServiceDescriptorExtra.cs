using Microsoft.Extensions.DependencyInjection;

namespace Dratavo.DependencyInjection.Implementation
{
    /// <summary>
    /// Holds multiple decriptors extra properties that aren't supported by the ServiceDescriptor of Microsoft 
    /// </summary>
    internal class ServiceDescriptorExtra
    {
        public AutomaticServiceType? AutomaticServiceType { get; set; }

        public object? OriginalKey { get; set; }

        /// <summary>
        /// Null means no position was recorded, which is different from index 0.
        /// </summary>
        public int? OriginalIndex { get; set; }

        /// <summary>
        /// Null on descriptors never linked by PointsTo; PointsTo treats null as 0.
        /// </summary>
        public int? PointsToDepth { get; set; }
    }
}
