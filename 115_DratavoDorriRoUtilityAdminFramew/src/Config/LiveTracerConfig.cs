/*
 * Gives the tracer config model a log4net logger named for this class.
 */
using log4net;

namespace Dratavo.DorriRo.Utility.Admin.Framework.Config
{
    public class LiveTracerConfig : TracerConfigModel, ILiveTracerConfig
    {
        public LiveTracerConfig(
            )
            : base(LogManager.GetLogger(typeof(LiveTracerConfig)))
        {
        }
    }
}
