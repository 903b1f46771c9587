/*
 * Serializable exception for an expired license, with the three usual constructors: none, a
 * message, or a message plus inner exception.
 */
using System;
using System.Security.Permissions;

namespace Dratavo.DorriRo.Service.Device.RestApi.Providers
{
  [Serializable]
  public class LicenseExpiredException : Exception
  {
    public LicenseExpiredException()
    {
    }

    public LicenseExpiredException(string message)
        : base(message)
    {
    }

    public LicenseExpiredException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
  }
} 
