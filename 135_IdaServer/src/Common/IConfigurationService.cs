namespace Ida.Server.Common
{
    interface IConfigurationService
    {
        /// <summary>
        /// SignalingServerInfoProvider reads landanix_instance_id from the Configuration returned here.
        /// </summary>
        Configuration Get();
    }
}
