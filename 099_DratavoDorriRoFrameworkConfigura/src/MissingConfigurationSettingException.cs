/*
 * Exception for a configuration setting that is absent, with constructors that can record the
 * setting's name.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Dratavo.DorriRo.Framework.Configuration
{
    [Serializable]
    [ExcludeFromCodeCoverage]
    public class MissingConfigurationSettingException : Exception
    {
        /// <summary>
        /// Set by the constructors that take a name, but no member of this class exposes it, so
        /// callers see the name only if the message includes it.
        /// </summary>
        private readonly string m_settingName;

        public MissingConfigurationSettingException ()
        {
        }

        public MissingConfigurationSettingException(string message) : base(message)
        {
        }
        
        public MissingConfigurationSettingException (string message, string settingName) : base(message)
        {
            this.m_settingName = settingName;
        }

        public MissingConfigurationSettingException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public MissingConfigurationSettingException (string message, string settingName, Exception innerException) : base(message, innerException)
        {
            this.m_settingName = settingName;
        }
    }
}
