/*
 * Wraps the batch execution settings under a concurrency section.
 */
namespace Dratavo.Mellerex.Share.Model.Configuration
{
    public class ConcurrencyConfiguration
    {
        public BatchExecutionConfiguration BatchExecutionConfig { get; set; }
    }
}
