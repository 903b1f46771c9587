/*
 * Declares one native entry point in Microsoft.WindowsAppRuntime.dll that returns an int status.
 */
namespace Microsoft.Windows.Foundation.UndockedRegFreeWinRTCS
{
    using System.Runtime.InteropServices;
    internal static class NativeMethods
    {
        
        /// <summary>
        /// ExactSpelling means the runtime binds only this exact export name, without trying A or W
        /// suffixes.
        /// </summary>
        [System.Runtime.InteropServices.DllImportAttribute("Microsoft.WindowsAppRuntime.dll", CallingConvention=System.Runtime.InteropServices.CallingConvention.Winapi, CharSet=System.Runtime.InteropServices.CharSet.Unicode, ExactSpelling=true)]
        internal static extern int WindowsAppRuntime_EnsureIsLoaded();
    }
}
