using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Infrastructure.Database.Migrations
{
    /// <inheritdoc />
    public partial class InitialCreate : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.CreateTable(
                name: "AppDataUsageEntities",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    NetworkType = table.Column<int>(type: "INTEGER", nullable: false),
                    AppId = table.Column<string>(type: "TEXT", nullable: true),
                    StartTime = table.Column<long>(type: "INTEGER", nullable: false),
                    EndTime = table.Column<long>(type: "INTEGER", nullable: false),
                    Download = table.Column<ulong>(type: "INTEGER", nullable: false),
                    Upload = table.Column<ulong>(type: "INTEGER", nullable: false),
                    IsRoaming = table.Column<bool>(type: "INTEGER", nullable: false),
                    State = table.Column<int>(type: "INTEGER", nullable: false),
                    DefaultNetworkStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    Metered = table.Column<int>(type: "INTEGER", nullable: false),
                    Tag = table.Column<int>(type: "INTEGER", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "TEXT", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AppDataUsageEntities", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "AppExceptionEntities",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    PackageId = table.Column<string>(type: "TEXT", nullable: true),
                    AppId = table.Column<int>(type: "INTEGER", nullable: false),
                    Usage = table.Column<bool>(type: "INTEGER", nullable: false),
                    Activity = table.Column<bool>(type: "INTEGER", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "TEXT", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AppExceptionEntities", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "AppStorageUseEntities",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    AppId = table.Column<string>(type: "TEXT", nullable: true),
                    AppName = table.Column<string>(type: "TEXT", nullable: true),
                    Title = table.Column<string>(type: "TEXT", nullable: true),
                    IsStoreApp = table.Column<bool>(type: "INTEGER", nullable: false),
                    AppStorageUse = table.Column<long>(type: "INTEGER", nullable: false),
                    DataStorageUse = table.Column<long>(type: "INTEGER", nullable: false),
                    CacheStorageUse = table.Column<long>(type: "INTEGER", nullable: false),
                    ExternalStorageUse = table.Column<long>(type: "INTEGER", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "TEXT", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AppStorageUseEntities", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "BatteryEntities",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    Level = table.Column<int>(type: "INTEGER", nullable: false),
                    Health = table.Column<int>(type: "INTEGER", nullable: false),
                    Plugged = table.Column<int>(type: "INTEGER", nullable: false),
                    Temperature = table.Column<int>(type: "INTEGER", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "TEXT", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_BatteryEntities", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "CellularSignalEntities",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    SignalStrength = table.Column<int>(type: "INTEGER", nullable: false),
                    Carrier = table.Column<string>(type: "TEXT", nullable: true),
                    DataNetworkType = table.Column<string>(type: "TEXT", nullable: true),
                    VoiceNetworkType = table.Column<int>(type: "INTEGER", nullable: false),
                    OverrideNetworkType = table.Column<int>(type: "INTEGER", nullable: false),
                    IsRoaming = table.Column<bool>(type: "INTEGER", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "TEXT", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CellularSignalEntities", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "ConfigEntities",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    ConfigId = table.Column<Guid>(type: "TEXT", nullable: false),
                    Type = table.Column<string>(type: "TEXT", nullable: true),
                    Payload = table.Column<string>(type: "TEXT", nullable: true),
                    CreatedAt = table.Column<DateTimeOffset>(type: "TEXT", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ConfigEntities", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "CpuUsageEntities",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    Used = table.Column<long>(type: "INTEGER", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "TEXT", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CpuUsageEntities", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "DeviceDropEntities",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "TEXT", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_DeviceDropEntities", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "ForegroundEntity",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    Title = table.Column<string>(type: "TEXT", nullable: true),
                    AppId = table.Column<string>(type: "TEXT", nullable: true),
                    ProcessId = table.Column<int>(type: "INTEGER", nullable: false),
                    ThreadId = table.Column<int>(type: "INTEGER", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "TEXT", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ForegroundEntity", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "GlobalSettingsEntities",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: true),
                    Value = table.Column<string>(type: "TEXT", nullable: true),
                    CreatedAt = table.Column<DateTimeOffset>(type: "TEXT", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_GlobalSettingsEntities", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "InstalledAppEntities",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    AppId = table.Column<string>(type: "TEXT", nullable: true),
                    ExecutablePath = table.Column<string>(type: "TEXT", nullable: true),
                    AppName = table.Column<string>(type: "TEXT", nullable: true),
                    Version = table.Column<string>(type: "TEXT", nullable: true),
                    Title = table.Column<string>(type: "TEXT", nullable: true),
                    IsStoreApp = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsBrowserApp = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsSystemApp = table.Column<bool>(type: "INTEGER", nullable: false),
                    AppStorageUse = table.Column<long>(type: "INTEGER", nullable: false),
                    DataStorageUse = table.Column<long>(type: "INTEGER", nullable: false),
                    CacheStorageUse = table.Column<long>(type: "INTEGER", nullable: false),
                    ExternalStorageUse = table.Column<long>(type: "INTEGER", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "TEXT", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_InstalledAppEntities", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "LastAppStorageEntities",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    PackageName = table.Column<string>(type: "TEXT", nullable: true),
                    AppStorage = table.Column<long>(type: "INTEGER", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "TEXT", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_LastAppStorageEntities", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "LocationEntities",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    Provider = table.Column<string>(type: "TEXT", nullable: true),
                    Latitude = table.Column<double>(type: "REAL", nullable: false),
                    Longitude = table.Column<double>(type: "REAL", nullable: false),
                    Accuracy = table.Column<double>(type: "REAL", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "TEXT", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_LocationEntities", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "NetworkEntities",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    NetworkId = table.Column<string>(type: "TEXT", nullable: true),
                    CreatedAt = table.Column<DateTimeOffset>(type: "TEXT", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_NetworkEntities", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "RamUsageEntities",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    Total = table.Column<long>(type: "INTEGER", nullable: false),
                    Free = table.Column<long>(type: "INTEGER", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "TEXT", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_RamUsageEntities", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "RebootEntities",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    InstanceId = table.Column<long>(type: "INTEGER", nullable: false),
                    RebootTime = table.Column<DateTimeOffset>(type: "TEXT", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "TEXT", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_RebootEntities", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "SharedTopicEntities",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    TopicId = table.Column<int>(type: "INTEGER", nullable: false),
                    Data = table.Column<string>(type: "TEXT", nullable: true),
                    CreatedAt = table.Column<DateTimeOffset>(type: "TEXT", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SharedTopicEntities", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "SmartBatteryEntities",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    PackageName = table.Column<string>(type: "TEXT", nullable: true),
                    BatteryId = table.Column<string>(type: "TEXT", nullable: true),
                    Slot = table.Column<int>(type: "INTEGER", nullable: false),
                    CurrentCharge = table.Column<int>(type: "INTEGER", nullable: false),
                    CurrentCapacity = table.Column<int>(type: "INTEGER", nullable: false),
                    CycleCount = table.Column<int>(type: "INTEGER", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "TEXT", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SmartBatteryEntities", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "StorageUsageEntity",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    InternalTotal = table.Column<long>(type: "INTEGER", nullable: false),
                    InternalFree = table.Column<long>(type: "INTEGER", nullable: false),
                    ExternalTotal = table.Column<long>(type: "INTEGER", nullable: false),
                    ExternalFree = table.Column<long>(type: "INTEGER", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "TEXT", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_StorageUsageEntity", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "VpnStatusEntities",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    ConnectType = table.Column<int>(type: "INTEGER", nullable: false),
                    IsVpnActive = table.Column<bool>(type: "INTEGER", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "TEXT", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_VpnStatusEntities", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "WifiDefinitionEntities",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    Hash = table.Column<int>(type: "INTEGER", nullable: false),
                    Ssid = table.Column<string>(type: "TEXT", nullable: true),
                    Bssid = table.Column<string>(type: "TEXT", nullable: true),
                    Frequency = table.Column<int>(type: "INTEGER", nullable: false),
                    IsMetered = table.Column<bool>(type: "INTEGER", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "TEXT", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_WifiDefinitionEntities", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "WifiEntities",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    SignalStrength = table.Column<int>(type: "INTEGER", nullable: false),
                    Ssid = table.Column<string>(type: "TEXT", nullable: true),
                    Bssid = table.Column<string>(type: "TEXT", nullable: true),
                    Frequency = table.Column<int>(type: "INTEGER", nullable: false),
                    IsMetered = table.Column<bool>(type: "INTEGER", nullable: false),
                    Dns = table.Column<string>(type: "TEXT", nullable: true),
                    SubnetMask = table.Column<string>(type: "TEXT", nullable: true),
                    Hash = table.Column<int>(type: "INTEGER", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "TEXT", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_WifiEntities", x => x.Id);
                });

            migrationBuilder.CreateIndex(
                name: "IX_AppExceptionEntities_AppId",
                table: "AppExceptionEntities",
                column: "AppId",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_AppStorageUseEntities_AppId",
                table: "AppStorageUseEntities",
                column: "AppId",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_ConfigEntities_ConfigId",
                table: "ConfigEntities",
                column: "ConfigId",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_GlobalSettingsEntities_Name",
                table: "GlobalSettingsEntities",
                column: "Name",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_InstalledAppEntities_ExecutablePath",
                table: "InstalledAppEntities",
                column: "ExecutablePath",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_LastAppStorageEntities_PackageName",
                table: "LastAppStorageEntities",
                column: "PackageName",
                unique: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "AppDataUsageEntities");

            migrationBuilder.DropTable(
                name: "AppExceptionEntities");

            migrationBuilder.DropTable(
                name: "AppStorageUseEntities");

            migrationBuilder.DropTable(
                name: "BatteryEntities");

            migrationBuilder.DropTable(
                name: "CellularSignalEntities");

            migrationBuilder.DropTable(
                name: "ConfigEntities");

            migrationBuilder.DropTable(
                name: "CpuUsageEntities");

            migrationBuilder.DropTable(
                name: "DeviceDropEntities");

            migrationBuilder.DropTable(
                name: "ForegroundEntity");

            migrationBuilder.DropTable(
                name: "GlobalSettingsEntities");

            migrationBuilder.DropTable(
                name: "InstalledAppEntities");

            migrationBuilder.DropTable(
                name: "LastAppStorageEntities");

            migrationBuilder.DropTable(
                name: "LocationEntities");

            migrationBuilder.DropTable(
                name: "NetworkEntities");

            migrationBuilder.DropTable(
                name: "RamUsageEntities");

            migrationBuilder.DropTable(
                name: "RebootEntities");

            migrationBuilder.DropTable(
                name: "SharedTopicEntities");

            migrationBuilder.DropTable(
                name: "SmartBatteryEntities");

            migrationBuilder.DropTable(
                name: "StorageUsageEntity");

            migrationBuilder.DropTable(
                name: "VpnStatusEntities");

            migrationBuilder.DropTable(
                name: "WifiDefinitionEntities");

            migrationBuilder.DropTable(
                name: "WifiEntities");
        }
    }
}
