using Dratavo.DorriRo.Framework.Configuration.Database.Interface;

namespace Backend.Tests.FrameworkConfiguration;

/// <summary>
/// Stands in for the settings table: global rows, the rows of the asked group and user rows.
/// </summary>
internal sealed class FakeSettingsDataProvider : ISettingsDataProvider
{
    public List<SettingsData> Rows { get; } = new();

    public ICollection<SettingsData> GetAllByGroupId(int? groupId) =>
        Rows.Where(r => r.GroupId == null || r.GroupId == groupId).ToList();

    public ICollection<SettingsData> GetAll(int? groupId) => GetAllByGroupId(groupId);

    public ICollection<SettingsData> GetAll() => GetAllByGroupId(null);

    public SettingsData Get(string name) => Rows.FirstOrDefault(r => r.Name == name);

    public void SetGlobalSetting(string settingName, int? intValue, string strValue) => throw new NotSupportedException();

    public void Update(IEnumerable<SettingsData> entities)
    {
        foreach (var entity in entities)
        {
            Rows.RemoveAll(r => r.Name == entity.Name && r.GroupId == entity.GroupId && r.UserId == entity.UserId);
            Rows.Add(entity);
        }
    }

    public void Delete(int groupId, string settingList) =>
        Rows.RemoveAll(r => r.GroupId == groupId && settingList.Split(',').Contains(r.Name));

    public void Delete(IEnumerable<string> settingList) =>
        Rows.RemoveAll(r => r.GroupId == null && settingList.Contains(r.Name));

    public void Add(string name, string data, int? groupId = null, Guid? userId = null) =>
        Rows.Add(new SettingsData { Name = name, Data = data, GroupId = groupId, UserId = userId });
}
