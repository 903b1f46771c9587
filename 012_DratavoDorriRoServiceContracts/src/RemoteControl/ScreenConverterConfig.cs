using System.ComponentModel;
using System.Runtime.Serialization;

using Dratavo.DorriRo.Framework.Configuration;

namespace Dratavo.DorriRo.Service.Contracts.RemoteControl
{
    /// <summary>
    /// Config for converting screen bitmaps and merging change rectangles.
    /// </summary>
    [DataContract]
    public class ScreenConverterConfig
    {
        /// <summary>
        /// The threshold that should be used to determine if change rectangles that are not overlapping should still
        /// be merged (if the distance between them is below this threshold). The distance is the number of pixels between
        /// the two rectangles.
        /// </summary>
        [ConfigurationSetting("ScreenConverterConfig.DeltaMergeThreshold")]
        [DefaultValue(35)]
        public int DeltaMergeThreshold { get; set; }
    }
}
