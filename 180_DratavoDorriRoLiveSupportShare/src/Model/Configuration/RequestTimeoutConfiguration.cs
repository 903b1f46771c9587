/*
 * Holds a default request timeout in seconds plus int overrides looked up by string key.
 */
using System.Collections.Generic;

namespace Dratavo.DorriRo.LiveSupport.Share.Model.Configuration;

public class RequestTimeoutConfiguration
{
    public int? DefaultRequestTimeoutInSec { get; set; }
    public Dictionary<string, int> RequestTimeoutMap { get; set; }
}
