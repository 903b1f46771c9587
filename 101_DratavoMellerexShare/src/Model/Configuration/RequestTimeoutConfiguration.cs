/*
 * Request timeouts: a default in seconds plus per-name overrides keyed by string.
 */
using System.Collections.Generic;

namespace Dratavo.Mellerex.Share.Model.Configuration
{
    public class RequestTimeoutConfiguration
    {
        public int? DefaultRequestTimeoutInSec { get; set; }
        public Dictionary<string, int> RequestTimeoutMap { get; set; }
    }
}
