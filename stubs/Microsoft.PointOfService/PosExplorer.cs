// Stand-in for Microsoft POS for .NET's PosExplorer: lists the devices named in the file given by
// the environment variable POS_DEVICES, one a line, Type;ServiceObjectName;HardwarePath.
using System;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.PointOfService
{
    public enum DeviceCompatibilities
    {
        OposAndCompatibilityLevel1
    }

    public class DeviceInfo
    {
        internal string Type;
        public string ServiceObjectName { get; internal set; }
        public string HardwarePath { get; internal set; }
    }

    public class DeviceCollection : List<DeviceInfo>
    {
    }

    public class PosExplorer
    {
        /// <summary>
        /// This stub ignores compatibility and reads devices from a list file instead of installed
        /// service objects.
        /// </summary>
        public DeviceCollection GetDevices(DeviceCompatibilities compatibility)
        {
            var devices = new DeviceCollection();
            var list = Environment.GetEnvironmentVariable("POS_DEVICES");
            if (string.IsNullOrEmpty(list)) return devices;
            var folder = Path.GetDirectoryName(Path.GetFullPath(list));
            foreach (var line in File.ReadAllLines(list))
            {
                var fields = line.Split(';');
                if (fields.Length < 3) continue;
                devices.Add(new DeviceInfo { Type = fields[0].Trim(), ServiceObjectName = fields[1].Trim(), HardwarePath = Path.Combine(folder, fields[2].Trim()) });
            }
            return devices;
        }

        public PosDevice CreateInstance(DeviceInfo device)
        {
            switch (device.Type)
            {
                case "Scale":
                    return new Scale(device.HardwarePath);
                case "CashDrawer":
                    return new CashDrawer(device.HardwarePath);
                case "PosPrinter":
                    return new PosPrinter(device.HardwarePath);
            }
            throw new PosControlException("Unknown device type " + device.Type, ErrorCode.NoService);
        }
    }
}
