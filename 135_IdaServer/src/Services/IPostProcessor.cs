using System.Collections.Generic;
using Ida.Server.Common.Models;
using Landanix.Contracts;

namespace Ida.Server.Services
{
    /// <summary>
    /// Process gets the whole set of updated configs; UpdatedConfig runs once per config tied to a
    /// device.
    /// </summary>
    interface IPostProcessor
    {
        string ConfigType { get; }

        /// <summary>
        /// This method will handle processing for updated configurations
        /// </summary>
        /// <param name="configs"></param>
        void Process(IEnumerable<ConfigInfo> configs);

        /// <summary>
        /// This method is triggered for each updated config that has an associated device
        /// </summary>
        /// <param name="deviceId">The device this config is associated with</param>
        /// <param name="config">The config that was updated</param>
        void UpdatedConfig(string deviceId, ConfigChangeEntry config);
    }
}
