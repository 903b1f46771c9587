namespace Dratavo.XTSocket.Transform.Models;

public enum DataType
{
    String,
    Integer,
    Float,
    Boolean,
    Json
}

public class NonDisplayTopicSettings
{
    public NonDisplayTopicSettings(int refreshInterval = 0) => RefreshInterval = refreshInterval;

    public int RefreshInterval { get; set; }
}

public class SchemaTopic
{
    public string Key { get; set; }
    public string Name { get; set; }
    public string DataType { get; set; }
    public bool IsEvent { get; set; }
    public bool Display { get; set; }
    public int RefreshInterval { get; set; }
}

/// <summary>What a consumer learns of a producer's plug-in: the topics it can request or subscribe to.</summary>
public class Schema
{
    public string Name { get; set; }
    public string ProgramId { get; set; }
    public List<string> Sockets { get; set; } = [];
    public string Signature { get; set; }
    public List<SchemaTopic> Topics { get; set; } = [];
}

/// <summary>A plug-in a producer advertises: its name and the topics it serves.</summary>
public class Plugin
{
    public Plugin(List<string> sockets, string name)
    {
        Sockets = sockets ?? [];
        Name = name;
    }

    public string Name { get; }
    public List<string> Sockets { get; }
    public List<SchemaTopic> Topics { get; } = [];

    public Plugin EventTopic(string key, string name)
    {
        Topics.Add(new SchemaTopic { Key = key, Name = name, IsEvent = true, DataType = nameof(DataType.String) });
        return this;
    }

    public Plugin NonDisplayTopic(string key, string name, DataType dataType, NonDisplayTopicSettings settings)
    {
        Topics.Add(new SchemaTopic
        {
            Key = key, Name = name, DataType = dataType.ToString(), Display = false,
            RefreshInterval = settings?.RefreshInterval ?? 0
        });
        return this;
    }

    internal Schema ToSchema(string programId) => new()
    {
        Name = Name, ProgramId = programId, Sockets = Sockets, Topics = Topics
    };
}
