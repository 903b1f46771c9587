using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

using Dratavo.DorriRo.Framework.Configuration;

namespace Dratavo.DorriRo.Service.Contracts.RemoteControl
{
    /// <summary>
    /// Config for streaming the screen
    /// </summary>
    [DataContract]
    public class ScreenSettingsConfig
    {
        /// <summary>
        /// Streaming colour quality: 1(Balanced), 2(Optimized for clarity), 3(Optimized for speed)
        /// </summary>
        [DataMember(Name = "colourQuality")]
        [Required]
        [ConfigurationSetting("ScreenSettingsConfig.ColourQuality", UserAccessSetting = UserAccessTypes.FullAccess)]
        public string? ColourQuality { get; set; }

        /// <summary>
        /// Streaming image quality 
        /// </summary>
        [DataMember(Name = "imageQuality")]
        [Required]
        [ConfigurationSetting("ScreenSettingsConfig.ImageQuality", UserAccessSetting = UserAccessTypes.FullAccess)]
        [Range(10, 100)]
        public int? ImageQuality { get; set; }
    }
}
