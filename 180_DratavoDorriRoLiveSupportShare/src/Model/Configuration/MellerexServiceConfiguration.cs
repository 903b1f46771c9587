using System;

namespace Dratavo.DorriRo.LiveSupport.Share.Model.Configuration;

/// <summary>
/// Base address of the Mellerex service.
/// </summary>
public class MellerexServiceConfiguration
{
   public Uri MellerexServiceUri { get; set; }
}
