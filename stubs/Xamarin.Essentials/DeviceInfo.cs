// Stand-in for Xamarin.Essentials' device, display and version facts (off a phone the served
// package throws): the facts of this machine and of the running app.
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Xamarin.Essentials
{
    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        readonly string _name;

        DevicePlatform(string name) => _name = name;

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");

        public static DevicePlatform Create(string name) => new DevicePlatform(name);

        public bool Equals(DevicePlatform other) => _name == other._name;

        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);

        public override int GetHashCode() => _name?.GetHashCode() ?? 0;

        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);

        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);

        public override string ToString() => _name;
    }

    public static class DeviceInfo
    {
        /// <summary>
        /// Read from this machine's DMI files, falling back to its name, where the package reports
        /// the phone's model.
        /// </summary>
        public static string Model => ReadMachineFact("product_name") ?? Environment.MachineName;

        public static string Manufacturer => ReadMachineFact("sys_vendor") ?? "unknown";

        public static string VersionString => Environment.OSVersion.VersionString;

        /// <summary>
        /// This gives this machine's PlatformID name, such as Unix or Win32NT, so it never equals
        /// Android or iOS here, unlike the package on a phone.
        /// </summary>
        public static DevicePlatform Platform => DevicePlatform.Create(Environment.OSVersion.Platform.ToString());

        static string ReadMachineFact(string name)
        {
            var path = Path.Combine("/sys/devices/virtual/dmi/id", name);
            return File.Exists(path) ? File.ReadAllText(path).Trim() : null;
        }
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double height, double density)
        {
            Height = height;
            Density = density;
        }

        public double Height { get; }
        public double Density { get; }
    }

    public static class DeviceDisplay
    {
        /// <summary>
        /// This machine has no screen: BELNONO_DISPLAY names one as "WIDTHxHEIGHT@DENSITY" in
        /// pixels (default 1080x1920@1).
        /// </summary>
        public static DisplayInfo MainDisplayInfo
        {
            get
            {
                var parts = (Environment.GetEnvironmentVariable("BELNONO_DISPLAY") ?? "1080x1920@1").Split('x', '@')
                                                                                                   .Select(x => double.Parse(x, System.Globalization.CultureInfo.InvariantCulture))
                                                                                                   .ToArray();
                return new DisplayInfo(parts[1], parts[2]);
            }
        }
    }

    public static class VersionTracking
    {
        static Version Version => (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Version;

        public static string CurrentVersion => Version.ToString(3);

        public static string CurrentBuild => Version.Revision.ToString();
    }
}
