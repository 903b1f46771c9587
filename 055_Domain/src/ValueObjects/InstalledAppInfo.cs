namespace Domain.ValueObjects;

/// <summary>
/// Only Category is init-only; the two profiles can be replaced after creation, changing equality.
/// </summary>
public record InstalledAppInfo
{
    private AppProfile _appProfile;
    private readonly AppCategory _category;
    private StorageProfile _storageProfile;

    public required AppProfile AppProfile { get => this._appProfile; set => this._appProfile = value; }
    public required AppCategory Category { get => this._category; init => this._category = value; }
    public required StorageProfile StorageProfile { get => this._storageProfile; set => this._storageProfile = value; }
}
