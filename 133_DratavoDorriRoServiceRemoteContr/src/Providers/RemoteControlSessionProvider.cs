using System;
using System.Collections.Generic;
using Dratavo.DorriRo.Service.Contracts.RemoteControl;
using Dratavo.DorriRo.Service.RemoteControl.Database.Interface;

namespace Dratavo.DorriRo.Service.RemoteControl.Providers
{
    public interface IRemoteControlSessionProvider
    {
        IEnumerable<RemoteControlSessionModel> GetRCSessions();

        void DeleteOrphanSessions();
    }

    public class RemoteControlSessionProvider : IRemoteControlSessionProvider
    {
        private readonly IRcSessionDataProvider _dataProvider;

        public RemoteControlSessionProvider(IRcSessionDataProvider dataProvider)
        {
            _dataProvider = dataProvider ?? throw new ArgumentNullException(nameof(dataProvider));
        }

        public IEnumerable<RemoteControlSessionModel> GetRCSessions() => _dataProvider.GetSessions();

        public void DeleteOrphanSessions() => _dataProvider.DeleteOrphanSessions();
    }
}
