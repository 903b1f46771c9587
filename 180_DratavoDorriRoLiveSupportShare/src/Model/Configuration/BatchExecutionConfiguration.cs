namespace Dratavo.DorriRo.LiveSupport.Share.Model.Configuration;

/// <summary>
/// All fields are nullable so unset values can fall back to defaults.
/// </summary>
public class BatchExecutionConfiguration
{

	// The max number of items that can be executed at once in the batch.
	public int? BatchMaxLimit { get; set; }

	// Interval time to process the next batch
	public int? IntervalTimeInMilliSec { get; set; }
	
	// Keep sql Connection open option
	public bool? KeepSqlConnection { get; set; }
}
