using Dratavo.DorriRo.Framework.Configuration;

namespace Dratavo.DorriRo.Service.Account.RestApi.Models
{
    /// <summary>The device-server user group whose members are system administrators.</summary>
    public class AccountServiceConfig
    {
        [ConfigurationSetting("AccountServiceConfig.SystemAdministrator")]
        public string SystemAdministrator { get; set; }
    }

    /// <summary>The device-server user groups whose members are a group's administrators and technicians.</summary>
    public class MCGroupConfig
    {
        [ConfigurationSetting("MCGroupConfig.Administrator")]
        public string Administrator { get; set; }

        [ConfigurationSetting("MCGroupConfig.Technician")]
        public string Technician { get; set; }
    }
}
