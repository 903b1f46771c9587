using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;

namespace Dratavo.DorriRo.Framework.Configuration.Database.Interface
{
    [GeneratedCode("NG Code Generator", "1.0")]
    public interface ISettingsDataProvider
    {
        ICollection<SettingsData> GetAllByGroupId(int? groupId);

        /// <summary>
        /// Sets the specified global setting. This method will create a new record if it doesn't exist.
        /// </summary>
        /// <param name="settingName">string value for settingName</param>
        /// <param name="intValue">Nullable integer values for GroupId</param>
        /// <param name="strValue">string value for settingValue</param>
        void SetGlobalSetting(string settingName, int? intValue, string strValue);

        SettingsData Get(string name);

        ICollection<SettingsData> GetAll(int? groupId);

        ICollection<SettingsData> GetAll();

        void Delete(int groupId, string settingList);

        void Delete(IEnumerable<string> settingList);

        void Update(IEnumerable<SettingsData> entities);
    }
}
