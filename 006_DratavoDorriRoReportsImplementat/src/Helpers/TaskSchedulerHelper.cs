using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Win32.TaskScheduler;
using log4net;

namespace Dratavo.DorriRo.Reports.Implementation.Helpers;
/// <summary>
/// Contains methods for working with <see cref="TaskSchedulerHelper"/>
/// </summary>
internal static class TaskSchedulerHelper
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(TaskSchedulerHelper));
    [DllImport("Wtsapi32.dll", SetLastError = true)]
    [Obfuscation(Exclude = true)]
    private static extern bool WTSQuerySessionInformation(
        IntPtr hServer,
        int sessionId,
        WTS_INFO_CLASS wtsInfoClass,
        out IntPtr ppBuffer,
        out int pBytesReturned);

    [DllImport("Wtsapi32.dll", SetLastError = true)]
    [Obfuscation(Exclude = true)]
    private static extern void WTSFreeMemory(IntPtr pMemory);

    [DllImport("wtsapi32.dll", SetLastError = true)]
    [Obfuscation(Exclude = true)]
    private static extern bool WTSEnumerateSessions(
        IntPtr hServer,
        int Reserved,
        int Version,
        ref IntPtr ppSessionInfo,
        ref int pCount);
    
    /// <summary>
    /// Launches the WebView2 process as the currently logged-in user using Task Scheduler.
    /// Prevents running under SYSTEM, ensuring the WebView2 window is visible in the user's session.
    /// </summary>
    /// <param name="taskName">A unique name for the scheduled task.</param>
    /// <param name="exePath">The full path to the WebView2 executable to launch.</param>
    public static void LaunchWebView2AsUser(string taskName, string exePath)
    {
        Log.Debug("Starting TaskService");

        try {
            using (var service = new TaskService()) {
                var task = service.NewTask();
                task.RegistrationInfo.Description = "Launch WebView2 process as current user";
                task.Principal.UserId = GetLoggedInUsername() ;// Run as logged-in user
                // InteractiveToken runs the action only in that user's existing logon session, so
                // no password is stored and the window appears on their desktop.
                task.Principal.LogonType = TaskLogonType.InteractiveToken; // Prevent running as SYSTEM
                task.Principal.RunLevel = TaskRunLevel.Highest;
                Log.Debug("TaskService set runlevel");
                // GetLoggedInUsername returns null when enumeration fails or no user session
                // qualifies; the task cannot be registered without a user.
                if (task.Principal.UserId == null){
                    Log.Error("Failed to launch WebView2 process no user logged in");
                    throw new InvalidOperationException("Failed to launch WebView2 process no user logged in");
                }
                Log.Debug("This is the user name " + task.Principal.UserId);

                var trigger = task.Triggers;
                var timeTrigger = new TimeTrigger();
                // Starts one second from now so the trigger is valid at registration; Run below
                // starts it at once anyway.
                timeTrigger.StartBoundary = DateTime.Now.AddSeconds(1);
                timeTrigger.Enabled = true;

                trigger.Add(timeTrigger);

                // Quoted so a path with spaces is treated as one program; the working directory is
                // the executable's folder.
                task.Actions.Add(new ExecAction($"\"{exePath}\"", null, Path.GetDirectoryName(exePath)));

                task.Settings.AllowDemandStart = true;
                task.Settings.DisallowStartIfOnBatteries = false;
                task.Settings.StopIfGoingOnBatteries = false;
                // Zero removes the run-time limit, so the launched process is not stopped by the
                // scheduler.
                task.Settings.ExecutionTimeLimit = TimeSpan.Zero; 
                // Lets the task still run if the one-second start time has already passed by
                // registration.
                task.Settings.StartWhenAvailable = true;
                task.Settings.AllowHardTerminate = true;
                // A second start while one instance runs is ignored rather than queued or run in
                // parallel.
                task.Settings.MultipleInstances = TaskInstancesPolicy.IgnoreNew;

                // Registering under an existing name replaces that task's definition.
                service.RootFolder.RegisterTaskDefinition(taskName, task);
                Log.DebugFormat("Register task definition {0} {1}", Path.GetDirectoryName(exePath), Path.GetDirectoryName(Environment.CurrentDirectory));
                
                var createdTask = service.GetTask(taskName);
                createdTask.Run();

                Log.Debug("Ran Webview2 Task " + createdTask.Name);
            }
        } catch (FileNotFoundException) {
            Log.Error("EXE not found " + exePath);
            throw new FileNotFoundException("EXE not found", exePath);
        } catch (UnauthorizedAccessException ex) {
            Log.Error("Permission denied when accessing Task Scheduler or launching '" + exePath + "': " + ex.Message);
            throw new UnauthorizedAccessException("Permission denied when accessing Task Scheduler or launching '" + exePath + "': " + ex.Message, ex);
        } catch (Exception ex) {
            Log.Error("Failed to launch WebView2 process as user via task '" + taskName + "': " + ex.Message);
            throw new InvalidOperationException("Failed to launch WebView2 process as user via task '" + taskName + "': " + ex.Message, ex);
        }
    }

    /// <summary>
    /// Deletes a scheduled task.
    /// </summary>
    /// <param name="taskName">The unique name of the task to delete.</param>
    public static void DeleteTask(string taskName)
    {
        using (var service = new TaskService()){          
            // The task stays registered after LaunchWebView2AsUser, so callers remove it here by
            // the same name.
            service.RootFolder.DeleteTask(taskName);
        }
    }

    /// <summary>
    /// Return the name of currently logged in user.
    /// </summary>
    /// <returns>Currently logged in user</returns>
    private static string? GetLoggedInUsername()
    {
        // Enumerate the sessions and pick the first user session
        IntPtr serverHandle = IntPtr.Zero;
        IntPtr sessionInfoPtr = IntPtr.Zero;
        int sessionCount = 0;

        if (!WTSEnumerateSessions(serverHandle, 0, 1, ref sessionInfoPtr, ref sessionCount)){
            return null;
        }

        try {
            for (int i = 0; i < sessionCount; i++){
                // Steps through the unmanaged array by struct size; the buffer from
                // WTSEnumerateSessions is passed to WTSFreeMemory once the loop ends.
                var si = Marshal.PtrToStructure<WTS_SESSION_INFO>(sessionInfoPtr + i * Marshal.SizeOf<WTS_SESSION_INFO>());
                // A disconnected session still has a signed-in user, so it counts; the first matching
                // session wins, giving no preference to the active one.
                if (si.State == WTS_CONNECTSTATE_CLASS.WTSActive || si.State == WTS_CONNECTSTATE_CLASS.WTSDisconnected){
                    // Session 0 holds services rather than a desktop user, so it is skipped even when
                    // reported active.
                    if (si.SessionID != 0){
                        return GetUserName(serverHandle, si.SessionID);
                    }
                }
            }
        } finally {
            WTSFreeMemory(sessionInfoPtr);
        }
        return null;
    }

    /// <summary>
    /// Retrieves the fully qualified username for a given session using WTSQuerySessionInformation.
    /// </summary>
    /// <param name="serverHandle">Handle to the server (IntPtr.Zero for local)</param>
    /// <param name="sessionId">Session ID</param>
    /// <returns>Formatted username string or null if no user name was found</returns>
    static string? GetUserName(IntPtr serverHandle, int sessionId)
    {
        string? user = null;
        string? domain = null;

        // Retrieve username
        if (WTSQuerySessionInformation(serverHandle, sessionId, WTS_INFO_CLASS.WTSUserName, out IntPtr userPtr, out int userBytes))
        {
            if (userBytes > 1)
                user = Marshal.PtrToStringAnsi(userPtr);
            // The buffer is freed only on success, after the string has been copied out.
            WTSFreeMemory(userPtr);
        }

        // Retrieve domain name
        if (WTSQuerySessionInformation(serverHandle, sessionId, WTS_INFO_CLASS.WTSDomainName, out IntPtr domainPtr, out int domainBytes))
        {
            if (domainBytes > 1)
                domain = Marshal.PtrToStringAnsi(domainPtr);
            WTSFreeMemory(domainPtr);
        }

        // If domain is still null or empty, use the local computer name
        if (string.IsNullOrEmpty(domain))
            domain = Environment.MachineName;
        
        return user is null ? null : $"{domain}\\{user}";
    }

    private enum WTS_CONNECTSTATE_CLASS
    {
        /// <summary>
        /// Values must match the native enumeration; only the two states tested above are declared.
        /// </summary>
        WTSActive = 0, // User logged on to WinStation
        WTSDisconnected = 4 // WinStation logged on without client
    }

    private enum WTS_INFO_CLASS
    {
        /// <summary>
        /// Values must match the native WTS_INFO_CLASS numbering.
        /// </summary>
        WTSUserName = 5,
        WTSDomainName = 7,
    }

    /// <summary>
    /// Field order and types must mirror the native struct so that Marshal.SizeOf gives the array
    /// stride.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct WTS_SESSION_INFO
    {
        public int SessionID;
        [MarshalAs(UnmanagedType.LPStr)]
        public string pWinStationName;
        public WTS_CONNECTSTATE_CLASS State;
    }
}
