// Stand-in for the framework's System.Management (WMI), which Mono leaves unimplemented.
// Only the members MachineHelper calls. It answers the WMI classes MachineHelper asks for
// from this machine's own facts: /proc/cpuinfo, /sys/block and /proc/self/mountinfo.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace System.Management
{
    /// <summary>
    /// WMI 类：按类名列出实例
    /// </summary>
    public class ManagementClass : IDisposable
    {
        private readonly string _className;

        public ManagementClass(string path)
        {
            _className = path;
        }

        public ManagementObjectCollection GetInstances()
        {
            switch (_className.ToLowerInvariant())
            {
                case "win32_processor": return new ManagementObjectCollection(Processors());
                case "win32_diskdrive": return new ManagementObjectCollection(DiskDrives());
                case "win32_logicaldisk": return new ManagementObjectCollection(LogicalDisks());
                // SystemDrive is always "/" here, while Windows WMI reports the system drive
                // letter, such as "C:".
                case "win32_operatingsystem": return new ManagementObjectCollection(new[] { new ManagementObject(new Dictionary<string, object> { { "SystemDrive", "/" } }) });
                default: throw new ManagementException("Invalid class " + _className);
            }
        }

        /// <summary>
        /// Does nothing here; the real ManagementClass releases its WMI object on Dispose.
        /// </summary>
        public void Dispose()
        {
        }

        // CPUID leaf 1 EDX bits, named as /proc/cpuinfo names them (null: reserved or unnamed)
        private static readonly string[] EdxFlags = { "fpu", "vme", "de", "pse", "tsc", "msr", "pae", "mce", "cx8", "apic", null, "sep", "mtrr", "pge", "mca", "cmov",
            "pat", "pse36", "pn", "clflush", null, "dts", "acpi", "mmx", "fxsr", "sse", "sse2", "ss", "ht", "tm", "ia64", "pbe" };

        /// <summary>
        /// ProcessorId: CPUID leaf 1 EDX (features) then EAX (signature), as Windows writes it
        /// </summary>
        private static IEnumerable<ManagementObject> Processors()
        {
            foreach (string block in File.ReadAllText("/proc/cpuinfo").Split(new[] { "\n\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                Dictionary<string, string> fields = block.Split('\n').Where(l => l.Contains(':'))
                    .GroupBy(l => l.Substring(0, l.IndexOf(':')).Trim()).ToDictionary(g => g.Key, g => g.First().Substring(g.First().IndexOf(':') + 1).Trim());
                string value;
                int family = fields.TryGetValue("cpu family", out value) ? int.Parse(value) : 0;
                int model = fields.TryGetValue("model", out value) ? int.Parse(value) : 0;
                int stepping = fields.TryGetValue("stepping", out value) ? int.Parse(value) : 0;
                uint eax = (uint)(stepping & 0xF) | (uint)(model & 0xF) << 4 | (uint)Math.Min(family, 0xF) << 8 | (uint)(model >> 4) << 16 | (uint)Math.Max(family - 0xF, 0) << 20;
                string[] flags = fields.TryGetValue("flags", out value) ? value.Split(' ') : new string[0];
                uint edx = 0;
                for (int bit = 0; bit < 32; bit++)
                    if (EdxFlags[bit] != null && flags.Contains(EdxFlags[bit]))
                        edx |= 1u << bit;
                yield return new ManagementObject(new Dictionary<string, object> { { "ProcessorId", edx.ToString("X8") + eax.ToString("X8") } });
            }
        }

        /// <summary>
        /// Block devices backed by a device (loop and zram have none), with their serial numbers
        /// </summary>
        private static IEnumerable<ManagementObject> DiskDrives()
        {
            foreach (string dir in Directory.GetDirectories("/sys/block").OrderBy(d => d))
            {
                if (!Directory.Exists(Path.Combine(dir, "device")))
                    continue;
                string serial = new[] { Path.Combine(dir, "serial"), Path.Combine(dir, "device", "serial") }.Where(File.Exists).Select(p => File.ReadAllText(p).Trim()).FirstOrDefault() ?? "";
                yield return new ManagementObject(new Dictionary<string, object> { { "DeviceID", "/dev/" + Path.GetFileName(dir) }, { "SerialNumber", serial } });
            }
        }

        /// <summary>
        /// Mounted filesystems: DeviceID is the mount point, VolumeSerialNumber the device number in hex
        /// </summary>
        private static IEnumerable<ManagementObject> LogicalDisks()
        {
            foreach (string line in File.ReadAllLines("/proc/self/mountinfo"))
            {
                string[] parts = line.Split(' ');
                string[] device = parts[2].Split(':');
                uint number = uint.Parse(device[0]) << 20 | uint.Parse(device[1]);
                // DeviceID is a mount point here rather than a Windows drive name such as "C:".
                // VolumeSerialNumber is the device's major and minor number packed into hex, not a
                // filesystem serial number.
                yield return new ManagementObject(new Dictionary<string, object> { { "DeviceID", parts[4] }, { "VolumeSerialNumber", number.ToString("X8") } });
            }
        }
    }

    /// <summary>
    /// WMI 实例集合
    /// </summary>
    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementObject> _items;

        internal ManagementObjectCollection(IEnumerable<ManagementObject> items)
        {
            _items = items.ToList();
        }

        public IEnumerator GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// WMI 实例：按属性名取值
    /// </summary>
    public class ManagementObject : IDisposable
    {
        private readonly Dictionary<string, object> _properties;

        internal ManagementObject(Dictionary<string, object> properties)
        {
            _properties = properties;
        }

        public object this[string propertyName]
        {
            get
            {
                object value;
                if (!_properties.TryGetValue(propertyName, out value))
                    throw new ManagementException("Not found " + propertyName);
                return value;
            }
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// WMI 异常
    /// </summary>
    public class ManagementException : SystemException
    {
        public ManagementException(string message) : base(message)
        {
        }
    }
}
