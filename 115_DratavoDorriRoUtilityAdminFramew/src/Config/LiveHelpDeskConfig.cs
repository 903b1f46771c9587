/*
 * Supplies the help-desk config model with a log4net logger named for this class and with injected
 * dependencies: a service monitor, a connections provider, certificate data and certificate
 * providers, a settings data provider and an encryption manager.
 */
using log4net;

using Dratavo.DorriRo.Framework.CommConnections.Common;
using Dratavo.DorriRo.Framework.Configuration.Database.Interface;
using Dratavo.DorriRo.Framework.Core.Cryptography;
using Dratavo.DorriRo.Framework.MobiControl;
using Dratavo.DorriRo.Utility.Admin.Framework.Services;

namespace Dratavo.DorriRo.Utility.Admin.Framework.Config
{
    public class LiveHelpDeskConfig : HelpDeskConfigModel, ILiveHelpDeskConfig
    {
        /// <summary>
        /// Adds no behaviour of its own and forwards every argument to the base constructor in the
        /// same order, so any change to the base signature must be matched here.
        /// </summary>
        public LiveHelpDeskConfig(
            IHelpDeskServiceMonitor serviceMonitor,
            IMcConnectionsProvider defaultProvider,
            IDsClientCertificateDataProvider dsClientCertificateDataProvider,
            IDsClientCertificateProvider dsClientCertificateProvider,
            ISettingsDataProvider settingsDataProvider,
            IEncryptionManager encryptionManager)
            : base(
                LogManager.GetLogger(typeof(LiveHelpDeskConfig)),
                serviceMonitor,
                defaultProvider,
                dsClientCertificateDataProvider,
                dsClientCertificateProvider,
                settingsDataProvider,
                encryptionManager)
        {
        }
    }
}
