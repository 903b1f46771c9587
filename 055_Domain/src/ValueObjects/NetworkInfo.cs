namespace Domain.ValueObjects;

using Domain.Enums;

/// <summary>
/// Network state snapshot; all properties are required and init-only, so instances cannot change
/// after creation.
/// </summary>
public record NetworkInfo
{
    private readonly string _name;
    private readonly bool _connected;
    private readonly int _strength;
    private readonly NetworkType _type;
    private readonly NetworkChangeEventType _eventType;

    public NetworkInfo()
    {
    }

    public required string Name
    {
        get => this._name;
        init => this._name = value;
    }
    public required bool Connected
    {
        get => this._connected;
        init => this._connected = value;
    }
    public required int Strength
    {
        get => this._strength;
        init => this._strength = value;
    }
    public required NetworkType Type
    {
        get => this._type;
        init => this._type = value;
    }
    public required NetworkChangeEventType EventType
    {
        get => this._eventType;
        init => this._eventType = value;
    }
}
