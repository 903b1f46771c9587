/*
 * Batch execution settings; each is nullable, so an absent setting stays null rather than zero.
 */
namespace Dratavo.Mellerex.Share.Model.Configuration
{
    public class BatchExecutionConfiguration
    {
        public int? BatchMaxLimit { get; set; }
        public int? IntervalTimeInMilliSec { get; set; }
        public bool? KeepSqlConnection { get; set; }
    }
}
