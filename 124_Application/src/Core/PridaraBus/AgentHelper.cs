/*
 * Reads the executing assembly's file version for display and measures the agent's database file
 * under Program Files. Both fall back to zero values instead of throwing.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace Application.Core.PridaraBus;
internal static class AgentHelper
{

    internal static string GetDorriRoVersionString()
    {
        string[] array = GetDorriRoFileVersion().Split('.');
        if (array.Length >= 4)
        {
            return $"{array[0]}.{array[1]}.{array[2]} Build {array[3]}";
        }
        return "0.0.0.0";
    }

    private static string GetDorriRoFileVersion()
    {
        return FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion ?? "0.0.0.0";
    }

    internal static int GetDatabaseSize()
    {
        try
        {
            string[] path = [Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "DRATAVO", "DorriRo", "DRATAVO DorriRo Windows Agent", "Service", "DorriRoDB.db"];
            return (int)new FileInfo(Path.Combine(path)).Length;
        }
        catch
        {
            // Any exception, such as the file not existing, reports a size of 0.
            return 0;
        }
    }
}
