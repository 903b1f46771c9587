using System.Diagnostics.CodeAnalysis;

namespace Domain.ValueObjects;

/// <summary>
/// AppProfile - информация о приложении
/// </summary>
public record AppProfile
{
    /// <summary>
    /// The backing field starts as an empty string, so AppId never reads as null before the
    /// required init assigns it.
    /// </summary>
    private readonly string _appId = "";

    /// <summary>
    /// Идентификатор приложения (например: com.android.chrome)
    /// </summary>
    public required string AppId
    {
        get => _appId;
        // AppId is settable only during initialization, while the other properties keep public
        // setters and can change afterwards.
        init => _appId = value;
    }

    /// <summary>
    /// Путь к исполняемому файлу
    /// </summary>
    public required string ExecutablePath { get; set; }

    /// <summary>
    /// Название приложения
    /// </summary>
    public required string AppName { get; set; }

    /// <summary>
    /// Версия приложения
    /// </summary>
    public required string Version { get; set; }

    /// <summary>
    /// Заголовок окна
    /// </summary>
    public required string Title { get; set; }
}
