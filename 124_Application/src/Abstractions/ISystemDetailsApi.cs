/*
 * Declares a contract for fetching device details, plus a default method that packs the executing
 * assembly's four-part file version into one integer build number.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Application.Core.Comm.Aggregates;

namespace Application.Abstractions;

public interface ISystemDetailsApi
{
    Task<DeviceConnectPayload.DeviceInfo> GetSystemDetails();
    
    [ExcludeFromCodeCoverage]
    public int DorriRoBuild()
    {
        // <major>.<minor>.<patch>.<build>
        string[] rawVersion = FileVersionInfo
            .GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion?.Split('.') 
            ?? ["0", "0", "0", "0"];
    
        // A version without exactly four parts yields 0; a missing FileVersion falls back to
        // zeros, which also yields 0.
        if (rawVersion.Length != 4)
        {
            return 0;
        }

        int[] version = rawVersion.Select(int.Parse).ToArray();

        int major, minor, patch, build;
        major = version[0];
        minor = version[1];
        patch = version[2];
        build = version[3];
    
        return major % 100 * 10000000 +
               minor * 1000000 +
               patch * 100000 +
               build;
    }
}
