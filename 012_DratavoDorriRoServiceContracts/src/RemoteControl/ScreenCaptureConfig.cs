using System.Runtime.Serialization;

using Dratavo.DorriRo.Framework.Configuration;

namespace Dratavo.DorriRo.Service.Contracts.RemoteControl
{
    /// <summary>
    /// Config for saving the screen captures
    /// </summary>
    [DataContract]
    public class ScreenCaptureConfig
    {
        /// <summary>
        /// The format to save the image (Jpeg, Png, bmp).
        /// </summary>
        [DataMember(Name = "imageFormat")]
        [ConfigurationSetting("ScreenCaptureConfig.ImageFormat", UserAccessSetting = UserAccessTypes.FullAccess)]
        public string? ImageFormat { get; set; }

        /// <summary>
        /// The quality of the jpeg image to save. On a scale of 1 to 100.
        /// </summary>
        [DataMember(Name = "imageQuality")]
        [ConfigurationSetting("ScreenCaptureConfig.ImageQuality", UserAccessSetting = UserAccessTypes.FullAccess)]
        public int? ImageQuality { get; set; }

        /// <summary>
        /// The bitdepth of the saved screenshot image.
        /// </summary>
        [DataMember(Name = "bitDepth")]
        [ConfigurationSetting("ScreenCaptureConfig.BitDepth", UserAccessSetting = UserAccessTypes.FullAccess)]
        public int? BitDepth { get; set; }
    }
}
