/*
 * Reads hardware identifiers through WMI and the network adapter list, folds several of them into
 * one machine GUID, and wraps a few Win32 calls for console control handling and for showing or
 * hiding a window by its title. The WMI lookups return an empty string when the requested instance
 * or property is missing, so the combined GUID still forms from partial data.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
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
        [DllImport("kernel32", EntryPoint = "SetConsoleCtrlHandler")]
        public static extern bool SetConsoleCtrlHandler(ControlCtrlDelegate handlerRoutine, bool add = true);

        [DllImport("user32", EntryPoint = "FindWindow")]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32", EntryPoint = "ShowWindow")]
        public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetRegisterGuid()
        {
            // Joins the processor id, the first disk serial, the first non-loopback adapter
            // address and the system volume serial with |; a missing part leaves an empty slot
            // instead of shifting the rest.
            string facts = GetCpuInfo(0) + "|" + GetDiskId(0) + "|" + GetMoAddress(0) + "|" + GetDiskVolumeSerialNumber();
            // The 16-byte MD5 is exactly the size the Guid constructor needs; that constructor
            // reads its first three groups little-endian, so the text is not the digest's plain
            // hex order.
            using (MD5 md5 = MD5.Create())
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(facts))).ToString();
        }

        /// <summary>
        /// 读取第 index 个 WMI 实例的属性值，没有时返回空字符串
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetWmiValue(string className, string propertyName, int index)
        {
            int i = 0;
            // Instances are counted in WMI's enumeration order; index 0 is the first one returned.
            using (ManagementClass mc = new ManagementClass(className))
                foreach (ManagementObject mo in mc.GetInstances())
                    if (i++ == index)
                        return Convert.ToString(mo[propertyName]).Trim();
            return string.Empty;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetCpuInfo(int index)
        {
            return GetWmiValue("Win32_Processor", "ProcessorId", index);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetDiskId(int index)
        {
            return GetWmiValue("Win32_DiskDrive", "SerialNumber", index);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetMoAddress(int index)
        {
            // Loopback is left out so that index 0 means the first real adapter; PhysicalAddress
            // prints hex pairs with no separators.
            NetworkInterface[] adapters = NetworkInterface.GetAllNetworkInterfaces().Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback).ToArray();
            return index < adapters.Length ? adapters[index].GetPhysicalAddress().ToString() : string.Empty;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetDiskVolumeSerialNumber()
        {
            // The system drive letter, such as C:, is compared case-insensitively with each
            // logical disk's DeviceID.
            string systemDrive = GetWmiValue("Win32_OperatingSystem", "SystemDrive", 0);
            using (ManagementClass mc = new ManagementClass("Win32_LogicalDisk"))
                foreach (ManagementObject mo in mc.GetInstances())
                    if (string.Equals(Convert.ToString(mo["DeviceID"]), systemDrive, StringComparison.OrdinalIgnoreCase))
                        return Convert.ToString(mo["VolumeSerialNumber"]).Trim();
            return string.Empty;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetWindowVisibility(bool visible, string title)
        {
            // SW_HIDE 0，SW_SHOW 5
            IntPtr hWnd = FindWindow(null, title);
            if (hWnd != IntPtr.Zero)
                ShowWindow(hWnd, visible ? 5 : 0);
        }
}
}
