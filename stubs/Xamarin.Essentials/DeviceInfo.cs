// Stand-in for Xamarin.Essentials: DeviceInfo, what the stand-in phone says about itself.
using System;

namespace Xamarin.Essentials
{
    public static class DeviceInfo
    {
        public static string Model => "TorriTec stand-in phone";

        public static string Manufacturer => "TorriTec stubs";

        // The name the device owner gave it: here the machine the phone runs on.
        public static string Name => Environment.MachineName;

        public static string VersionString => "13";

        public static DevicePlatform Platform => new DevicePlatform("Android");

        public static DeviceIdiom Idiom => new DeviceIdiom("Phone");

        public static DeviceType DeviceType => DeviceType.Virtual;
    }

    public readonly struct DevicePlatform
    {
        readonly string name;

        internal DevicePlatform(string name) => this.name = name;

        public override string ToString() => name ?? "";
    }

    public readonly struct DeviceIdiom
    {
        readonly string name;

        internal DeviceIdiom(string name) => this.name = name;

        public override string ToString() => name ?? "";
    }

    // Whether the device is real hardware; the stand-in phone is not (the project uses no other value).
    public enum DeviceType
    {
        Virtual
    }
}
