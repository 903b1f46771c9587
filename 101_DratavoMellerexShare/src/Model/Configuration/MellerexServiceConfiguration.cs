/*
 * Holds the base URI of the Mellerex service.
 */
using System;

namespace Dratavo.Mellerex.Share.Model.Configuration
{
    public class MellerexServiceConfiguration
    {
        public Uri MellerexServiceUri { get; set; }
    }
}
