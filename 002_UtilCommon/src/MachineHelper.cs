using System;
using System.Management;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace Util.Common
{
    ///<summary>
    /// 帮助获取机器的相关信息
    ///</summary>
    public abstract partial class MachineHelper
    {
        /// <summary>
        /// The runtime keeps no reference to the delegate once it is handed to native code, so the
        /// caller must keep it alive while the handler stays registered.
        /// </summary>
        [DllImport("kernel32", EntryPoint = "SetConsoleCtrlHandler")]
        public static extern bool SetConsoleCtrlHandler(ControlCtrlDelegate handlerRoutine, bool add = true);

        /// <summary>
        /// With no CharSet given, C# marshals strings as ANSI, so titles with characters outside
        /// the ANSI code page may not match. A zero handle means no window was found.
        /// </summary>
        [DllImport("user32", EntryPoint = "FindWindow")]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32", EntryPoint = "ShowWindow")]
        public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetRegisterGuid()
        {

            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetCpuInfo(int index)
        {

            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetDiskId(int index)
        {

            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetMoAddress(int index)
        {

            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetDiskVolumeSerialNumber()
        {

            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetWindowVisibility(bool visible, string title)
        {
        }
}
}
