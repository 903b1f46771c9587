#region

using System;
using System.Runtime.CompilerServices;

#endregion

// Addresses code analysis warning CA1014.
[assembly: CLSCompliant(true)]

namespace Dratavo.HelpDesk.Framework.ConfigurationCryptoProvider
{
    /// <summary>
    ///     Manages the encryption and decryption of configuration sections.
    /// </summary>
    public class DratavoConfigurationCryptoProvider : DorriRo.Framework.ConfigurationCryptoProvider.DratavoConfigurationCryptoProvider
    {
    }
}
