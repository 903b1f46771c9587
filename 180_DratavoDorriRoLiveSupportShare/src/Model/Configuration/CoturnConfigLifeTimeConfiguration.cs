namespace Dratavo.DorriRo.LiveSupport.Share.Model.Configuration;

/// <summary>
/// Shared key lifetime is in days and client credential lifetime in hours.
/// </summary>
public class CoturnConfigLifeTimeConfiguration
{
    
    //To specify more lifetime for cache and Coturn server than credential lifetime.
    public int CoturnSharedKeyLifeTimeInDay { get; set; }

    /// <summary>
    /// Hours.
    /// </summary>
    public int ClientCredentialLifeTimeInHour { get; set; }
}
