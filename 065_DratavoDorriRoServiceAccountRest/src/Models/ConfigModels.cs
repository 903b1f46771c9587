using System.Collections.Generic;
using System.Runtime.Serialization;
using Dratavo.DorriRo.Framework.Configuration;
using Dratavo.DorriRo.Framework.Security.Models;

namespace Dratavo.DorriRo.Service.Account.RestApi.Models
{
    /// <summary>A user's role in a group.</summary>
    public enum AssistRole
    {
        Reporter,
        Technician,
        Administrator,
        SystemAdministrator
    }

    /// <summary>A user's onboarding state, stored as the user's "OnboardingConfig".</summary>
    public class OnboardingConfig : Dictionary<string, object>
    {
    }

    /// <summary>A user's dashboard layout, stored as the user's "DashboardConfig".</summary>
    public class DashboardConfig : Dictionary<string, object>
    {
    }

    /// <summary>The ticket settings of a group.</summary>
    public class TicketConfig
    {
    }

    /// <summary>The tag settings of a group.</summary>
    public class TagConfiguration
    {
        [ConfigurationSetting("TagConfiguration.IsPreDefinedTagRequired")]
        [DataMember(Name = "isPreDefinedTagRequired")]
        public bool? IsPreDefinedTagRequired { get; set; }
    }


    public class TagGroupModel
    {
        public int TagGroupId { get; set; }
        public string Title { get; set; }
    }

    /// <summary>Whether the model context protocol server is on.</summary>
    public class McpConfig
    {
        [ConfigurationSetting("McpConfig.Enabled")]
        public bool Enabled { get; set; }
    }

    /// <summary>The device-server integration settings a client sends.</summary>
    public class McIntegrationModel
    {
        public bool EnableNativeLogin { get; set; }
    }

    public class McIntegrationUpdatedNotification
    {
        public bool ClearNativeLoginSetting { get; set; }
    }

    public class CheckUserAccessResponse
    {
        public bool IsAllowed { get; set; }
    }

    public class AddApiClientRequest
    {
        public string Name { get; set; }
        public string RedirectUri { get; set; }
        public ApiClientGrantTypes AllowedGrantTypes { get; set; }
    }


    /// <summary>An account's details and the serial key to activate a licence with.</summary>
    public class LicenseActivationRequest
    {
        public string SerialKey { get; set; }
        public string CompanyName { get; set; }
        public string Email { get; set; }
    }
}

namespace Dratavo.DorriRo.Service.Account.RestApi.Models
{
    /// <summary>A tag to create or rename, in a tag group or none.</summary>
    public class TagModel
    {
        public string Title { get; set; }
        public int? TagGroupId { get; set; }
    }
}
